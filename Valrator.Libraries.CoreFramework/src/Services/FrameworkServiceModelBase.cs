using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Valrator.Libraries.Core.Services;

namespace Valrator.Libraries.CoreFramework.Services
{
    /// <summary>
    /// A <see cref="FrameworkServiceBase"/> whose properties can be observed: SetProperty raises
    /// PropertyChanged when a value changes.
    /// </summary>
    public abstract class FrameworkServiceModelBase : FrameworkServiceBase, IServiceModelBase
    {
        protected FrameworkServiceModelBase(Logger logger)
            : base(logger)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false, raising nothing, when the
        /// value equals the current one.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
