using System.ComponentModel;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Core.Services
{
    /// <summary>
    /// Holds the application's start-up state. Each change raises PropertyChanged("AppState"), so
    /// subscribers of WhenValueChanged(s => s.AppState) see every state that is set.
    /// </summary>
    public class AppStateService : IAppStateService
    {
        private readonly object _sync = new object();
        private AppState _appState;

        public event PropertyChangedEventHandler PropertyChanged;

        public AppState AppState
        {
            get { lock (_sync) { return _appState; } }
        }

        public bool IsDisposed { get; private set; }

        public void SetAppState(AppState appState)
        {
            lock (_sync)
            {
                if (_appState == appState)
                {
                    return;
                }

                _appState = appState;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AppState)));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
