using System;
using System.Collections.Generic;


namespace Valrator.Libraries.CoreFramework
{
    /// <summary>
    /// Main interface for valrator modules and extensibility
    /// </summary>
    public interface IValratorComponent : IStatusProvider, IDisposable
    {
        /// <summary>
        /// Gets the component identifier.
        /// </summary>
        long ComponentId { get; }

        /// <summary>
        /// Gets the name of the component.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the parent component.
        /// </summary>
        IValratorComponent Parent { get; set; }

        /// <summary>
        /// Gets the child components.
        /// </summary>
        IList<IValratorComponent> Children { get; }

        /// <summary>
        /// Gets the configuration parameters.
        /// </summary>
        ValratorComponentParams Parameters { get; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this instance.
        /// </summary>
        void Stop();
        
        /// <summary>
        /// Reloads this instance.
        /// </summary>
        void Reload();
    }
}
