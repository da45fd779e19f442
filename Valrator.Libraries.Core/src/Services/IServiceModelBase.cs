using System.ComponentModel;

namespace Valrator.Libraries.Core.Services
{
    /// <summary>
    /// A service whose properties can be observed (WhenValueChanged / WhenAnyPropertyChanged).
    /// </summary>
    public interface IServiceModelBase : IServiceBase, INotifyPropertyChanged
    {
    }
}
