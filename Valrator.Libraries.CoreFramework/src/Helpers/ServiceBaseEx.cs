using System.ServiceProcess;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    /// Hosts a component of type T as a service: start creates and starts the component, stop and
    /// shutdown stop and dispose it. ServiceBootstrapper also drives it in console mode.
    /// </summary>
    public class ServiceBaseEx<T> : ServiceBase
        where T : IValratorComponent, new()
    {
        private T _component;

        public ServiceBaseEx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The running component; null while stopped.
        /// </summary>
        public T Component => _component;

        protected virtual void InitializeComponent()
        {
            CanStop = true;
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            _component = new T();
            _component.Start();
        }

        protected override void OnStop()
        {
            StopComponent();
        }

        protected override void OnShutdown()
        {
            StopComponent();
        }

        internal void StartInConsole(string[] args)
        {
            OnStart(args);
        }

        internal void StopInConsole()
        {
            OnStop();
        }

        private void StopComponent()
        {
            var component = _component;
            _component = default(T);
            if (component == null)
            {
                return;
            }

            component.Stop();
            component.Dispose();
        }
    }
}
