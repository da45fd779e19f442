/*
 * Provides a base for components arranged in a parent/child tree that move through a shared
 * lifecycle of initialize, start, reload, stop and dispose. Each public lifecycle method sets a
 * status, calls a derived-type hook, makes the same call on each child, calls a second hook and
 * sets the final status, so control flows from parent down to children. Status changes are raised
 * as StatusChanged events, and each parent subscribes to its children so those events bubble up to
 * the root. Settings such as the name and disabled flag live in a ValratorComponentParams
 * instance. Start links a cancellation token from the component's own parameters with the nearest
 * ancestor's token, and StatusChangeEventArgs carries the values for each event.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Valrator.Libraries.CoreFramework
{
    public abstract class ValratorComponent : IValratorComponent, IStatusProvider, IDisposable
    {
        public const string KeyName = "Name";
        public const string KeyCancelToken = "CancelToken";        
        public const string KeyLogLevel = "LogLevel";
        public const string KeyIsDisabled = "IsDisabled";

        /// <summary>
        /// Shared by all instances. Each new instance takes the next value through
        /// Interlocked.Increment, so the first gets 1 and the second 2, even when they are created
        /// on different threads.
        /// </summary>
        private static long currentComponentId;

        /// <summary>
        /// Gets an identifier that uniquely idenfities this component instance.
        /// </summary>
        [DataMember]
        public long ComponentId { get; protected set; } = Interlocked.Increment(ref currentComponentId);

        [DataMember]
        public ValratorComponentParams Parameters
        {
            get { return parameters; }
            // A null value is replaced with an empty parameter set, so members that read
            // parameters do not need a null check.
            protected set { parameters = value ?? new ValratorComponentParams(); }
        }
        private ValratorComponentParams parameters;

        /// <summary>
        /// Initialize fills this with a clone of Parameters, taken before a default name is
        /// assigned. It stays null until Initialize runs.
        /// </summary>
        [DataMember]
        public ValratorComponentParams OriginalParameters
        {
            get { return originalParams; }
            protected set { originalParams = value; }
        }
        private ValratorComponentParams originalParams;

        [DataMember]
        public string Name
        {
            // The name is stored as the KeyName entry of the parameters rather than in a field, so
            // replacing Parameters also changes the name.
            get { return parameters.Get<string>(KeyName); }
            protected set { parameters.WithParameter(KeyName, value); }
        }

        [DataMember]
        public IValratorComponent Parent { get; set; }

        [DataMember]
        public IList<IValratorComponent> Children
        {
            get { return children; }
            private set { children = value; }
        }
        private IList<IValratorComponent> children;

        [DataMember]
        public StatusLevel Status { get; private set; }

        [DataMember]
        public StatusLevel SecondaryStatus { get; private set; }

        [DataMember]
        public string StatusMessage
        {
            get { return statusMessage; }
            private set { statusMessage = value; }
        }
        private string statusMessage;

        /// <summary>
        /// Raised for this component's own status changes and, through child_StatusChanged, for
        /// changes in any descendant added with AddChild.
        /// </summary>
        public event EventHandler<StatusChangeEventArgs> StatusChanged;

        public CancellationToken CancelToken { get { return cancelToken; } }

        protected readonly Logger _logger;
        /// <summary>
        /// Created by InitializeCancelToken on each Start and cancelled by Stop. cancelToken holds
        /// its token and stays default until the first Start.
        /// </summary>
        protected CancellationTokenSource ctsToken;
        protected CancellationToken cancelToken;

        public bool IsDisabled
        {
            // Kept as the KeyIsDisabled parameter. Start returns without starting when it is true.
            get { return parameters.GetBool(KeyIsDisabled); }
            set { parameters[KeyIsDisabled] = value; }
        }

        public bool IsInitializing { get { return Status == StatusLevel.Initializing; } }

        public bool IsStarting { get { return Status == StatusLevel.Starting; } }

        /// <summary>
        /// Reloading and Reloaded count as running. During a reload, Start therefore returns early,
        /// Reload proceeds, and Dispose calls Stop.
        /// </summary>
        public bool IsRunning { get { return Status == StatusLevel.Running || Status == StatusLevel.Reloading || Status == StatusLevel.Reloaded; } }

        public bool IsStopping { get { return Status == StatusLevel.Stopping; } }

        public bool IsReloading { get { return Status == StatusLevel.Reloading; } }

        /// <summary>
        /// An int rather than a bool because Interlocked.CompareExchange in Dispose has no bool
        /// overload. It becomes 1 once, when disposal begins, and is never reset.
        /// </summary>
        public bool IsDisposing { get { return intIsDisposing == 1; } }

        public bool IsDisposed { get { return isDisposed; } }

        #region Construction and disposal

        private bool isDisposed;
        private int intIsDisposing;

        /// <summary>
        /// The shorter constructors all chain to the (ValratorComponentParams, Logger) one. The
        /// name forms put the name into a fresh parameter set under KeyName.
        /// </summary>
        protected ValratorComponent()
            : this((ValratorComponentParams)null, null)
        {
        }

        protected ValratorComponent(Logger logger)
            : this((ValratorComponentParams)null, logger)
        {
        }

        protected ValratorComponent(string name)
            : this(new ValratorComponentParams().WithParameter(KeyName, name), null)
        {
        }

        protected ValratorComponent(string name, Logger logger)
            : this(new ValratorComponentParams().WithParameter(KeyName, name), logger)
        {
        }

        protected ValratorComponent(ValratorComponentParams initParams)
            : this(initParams, null)
        { 
        }

        /// <summary>
        /// Constructs a new <see cref="ValratorComponent"/> with a optional name and NLog logger.
        /// </summary>        
        /// <param name="logger">An optional NLog logger instance.</param>
        protected ValratorComponent(ValratorComponentParams initParams, Logger logger)
        {
            isDisposed = false;
            intIsDisposing = 0;
            Children = new List<IValratorComponent>();
            Status = StatusLevel.Created;
            SecondaryStatus = StatusLevel.Unknown;
            StatusMessage = String.Empty;

            // Without a logger, one is obtained for the runtime type, so derived classes log under
            // their own type.
            _logger = logger ?? Logger.GetLogger(GetType());

            // The caller's instance is not kept; the component works on the result of Clone().
            parameters = initParams != null 
                ? initParams.Clone() 
                : new ValratorComponentParams();
        }

        /// <summary>
        /// Called to initialize the component. This can be overriden to perform actions prior to the component being started. 
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that for composite components all child components are initialized from the top of the tree down, before the
        /// start the the start sequence executes.
        /// </para>
        /// 
        /// </remarks>
        public virtual void Initialize()
        {
            // A second call after a successful initialize does nothing. Any state other than
            // Created (the default CanInitialize rule) then throws, so calling Initialize after
            // Stop raises InvalidOperationException.
            if (Status == StatusLevel.Initialized)
            {
                return;
            }
            ThrowOnInvalidState();
            ThrowIfCannotInitialize();

            //copy the initial parameters, so we know exactly how the object was initialized
            this.originalParams = this.parameters.Clone();

            // The default name is applied after originalParams is captured. An unnamed component
            // therefore reports its type name, while OriginalParameters holds no name entry.
            if (String.IsNullOrEmpty(Name))
            {
                Name = this.GetType().Name;
            }

            _logger.Log(LogLevel.Debug, "Initializing component: {0}", Name);
            OnStatusChange(StatusLevel.Initializing);

            OnInitializing(); // Hook for derived types

            // Children are initialized between the two hooks, so a parent's OnInitializing runs
            // before any child's and its OnInitialized after all of them. A child that is already
            // Initialized returns at once.
            foreach (IValratorComponent c in children)
            {
                c.Initialize();
            }

            OnInitialized(); // Hook for derived types

            OnStatusChange(StatusLevel.Initialized);
            
            _logger.Log(LogLevel.Debug, "Initialized  component: {0}", Name);
        }

        public virtual void Start()
        {
            ThrowOnInvalidState();

            // A disabled or running component only updates its message and returns. Only a Created
            // component (by default) is initialized first. After Stop the status is Stopped, so a
            // later Start skips Initialize and goes straight to Starting.
            if (IsDisabled)
            {
                OnStatusChange(Status, "Component is disabled, not starting.");
                return;
            }
            else if (IsRunning)
            {
                OnStatusChange(Status, "Component is already running.");
                return;
            }
            else if (CanInitialize())
            {
                Initialize();
            }

            _logger.Log(LogLevel.Debug, "Starting component: {0}", Name);            
            OnStatusChange(StatusLevel.Starting);

            // The token is built after the status becomes Starting and before OnStarting and the
            // children start. Children therefore find this component's new token when they walk
            // up. If the linked token is already cancelled, this throws and the status stays
            // Starting.
            InitializeCancelToken();

            OnStarting(); // Hook for derived types

            foreach (IValratorComponent c in children)
            {
                c.Start();
            }

            OnStarted(); // Hook for derived types

            OnStatusChange(StatusLevel.Running);

            _logger.Log(LogLevel.Debug, "Started  component: {0}", Name);
        }

        public virtual void Stop()
        {
            // The only guard is against disposal. Stop runs its full sequence even on a component
            // that is already stopped or was never started.
            ThrowOnInvalidState();

            _logger.Log(LogLevel.Debug, "Stopping component: {0}", Name);
            OnStatusChange(StatusLevel.Stopping);

            // The token is cancelled before OnStopping and before the children stop. Work that
            // watches CancelToken, including descendants whose tokens are linked to it, sees the
            // cancellation first.
            if (this.ctsToken != null)
            {
                this.ctsToken.Cancel();
            }

            OnStopping(); // Hook for derived types

            foreach (IValratorComponent c in children)
            {
                c.Stop();
            }

            OnStopped(); // Hook for derived types

            OnStatusChange(StatusLevel.Stopped);

            _logger.Log(LogLevel.Debug, "Stopped  component: {0}", Name);
        }

        public virtual void Reload()
        {
            ThrowOnInvalidState();

            // Only Running, Reloading or Reloaded components reload. Others are logged as a
            // warning and ignored without throwing.
            if (IsRunning == false)
            {
                _logger.Log(LogLevel.Warn, "Cannot reload a component that is not running: {0} ", Name);
                return;
            }

            _logger.Log(LogLevel.Debug, "Reloading component: {0}", Name);
            OnStatusChange(StatusLevel.Reloading);

            OnReloading(); // Hook for derived types

            foreach (IValratorComponent c in children)
            {
                c.Reload();
            }

            OnReloaded(); // Hook for derived types

            // Reloaded is raised and then immediately replaced by Running, so listeners see both
            // transitions.
            OnStatusChange(StatusLevel.Reloaded);
            
            _logger.Log(LogLevel.Debug, "Reloaded  component: {0}", Name);
            OnStatusChange(StatusLevel.Running);
        }

        public virtual void Restart()
        {
            ThrowOnInvalidState();

            // Start after Stop does not re-initialize, because CanInitialize returns false for
            // Stopped by default. Only the starting hooks run again, and a new token source is
            // created.
            this.Stop();
            this.Start();
        }

        public virtual void Dispose()
        {
            try
            {
                // Only the first caller gets 0 back and runs the body. Later or concurrent calls
                // skip straight to SuppressFinalize. Dispose does not call ThrowOnInvalidState.
                if (Interlocked.CompareExchange(ref this.intIsDisposing, 1, 0) == 0)
                {
                    // Each stage has its own catch. A failure in Stop, in a hook or in a child is
                    // logged, and the remaining stages still run.
                    try
                    {
                        if (this.IsRunning)
                        {
                            this.Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Warn, ex, "Exception when stopping component from Dispose(), logging error and continuing to attempt to dispose component: " + Name); 
                    }

                    try
                    {
                        _logger.Log(LogLevel.Debug, "Disposing component: {0}", Name);                        
                        OnStatusChange(StatusLevel.Disposing);

                        OnDisposing(); // Hook for derived types
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Warn, ex, "Exception caught when calling OnDisposing() from Dispose() for the component, logging error and continuing to attempt to dispose component: " + Name);
                    }

                    // A copy is iterated, so the loop is not affected if the list changes while
                    // children are disposed. Children are disposed after this component's
                    // OnDisposing and are not removed from the list.
                    foreach (IValratorComponent c in children.ToList())
                    {
                        try
                        {
                            c.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.Warn, ex, "Exception caught when disposing child component from Dispose(), logging error and continuing to attempt to dispose component: " + Name);
                        }
                    }
                    
                    try
                    {
                        // isDisposed is set before OnDisposed, so lifecycle and child-management
                        // calls made from that hook throw ObjectDisposedException.
                        this.isDisposed = true;
                        OnDisposed(); // Hook for derived types
                        OnStatusChange(StatusLevel.Disposed);                                              
                        _logger.Log(LogLevel.Debug, "Disposed  component: {0}", Name);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Warn, ex, "Exception caught when calling OnDisposed() from Dispose() for the component, logging error and continuing to attempt to dispose component: " + Name);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warn, ex, "Exception caught when disposing the component: " + Name);
            }

            // Runs on every call, including repeated ones that skipped the body.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Hooks

        protected virtual void OnInitializing()
        {
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void OnStarting()
        {
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnStopping()
        {
        }

        protected virtual void OnStopped()
        {
        }

        protected virtual void OnReloading()
        {
        }

        protected virtual void OnReloaded()
        {
        }

        protected virtual void OnDisposing()
        {
        }

        protected virtual void OnDisposed()
        {
        }

        #endregion
        #region Component child management

        /// <summary>
        /// Adds a child to this component.
        /// </summary>
        /// <param name="child">The child component to add.</param>
        public void AddChild(IValratorComponent child)
        {
            ThrowOnInvalidState();

            // A null child throws NullReferenceException with "child" as its message.
            if (child == null)
            {
                throw new NullReferenceException("child");
            }

            // A child can move to a new parent only after RemoveChild clears its Parent. A child
            // whose Parent is already this component passes the check.
            if (child.Parent != null && child.Parent != this)
            {
                throw new InvalidOperationException("A component cannot have more than one parent.");
            }

            // The list itself is the lock object, shared with RemoveChild and the summary and
            // counting helpers. Subscribing to StatusChanged makes the child's events bubble up
            // through this component. Adding a child does not initialize or start it.
            lock (children)
            {
                child.Parent = this;
                child.StatusChanged += child_StatusChanged;
                children.Add(child);
                _logger.Log(LogLevel.Debug, "Component {0} added as a child of {1}.", child.Name, Name);
            }
        }

        /// <summary>
        /// Removes a child component.
        /// </summary>
        /// <param name="child">The child component to remove.</param>
        public void RemoveChild(IValratorComponent child)
        {
            ThrowOnInvalidState();

            // Unlike AddChild, a null child is silently ignored. A child that belongs to another
            // parent still throws.
            if (child == null)
            {
                return;
            }

            if (child.Parent != this)
            {
                throw new ArgumentException("The specified component is not a child of this component.");
            }

            lock (children)
            {
                // Parent is cleared and the handler removed only if the child is actually in the
                // list.
                if (children.Contains(child))
                {
                    children.Remove(child);
                    child.Parent = null;
                    child.StatusChanged -= child_StatusChanged;
                    _logger.Log(LogLevel.Debug, "Child component {0} removed from {1}.", child.Name, Name);
                }
            }
        }
        
        #endregion
        #region Helpers


        protected void ThrowOnInvalidState()
        {
            // Either flag counts, because Dispose sets isDisposed before Status reaches Disposed.
            if (isDisposed || Status == StatusLevel.Disposed)
            {
                throw new ObjectDisposedException("The component has already been disposed.");
            }
        }

        protected void ThrowIfCannotInitialize()
        {
            if (CanInitialize() == false)
            {
                throw new InvalidOperationException("Cannot initialze component in this state: " + Status.ToString());
            }
        }
        /// <summary>
        /// Derived types can override this to allow more states for Initialize and for the
        /// initialize step inside Start.
        /// </summary>
        protected virtual bool CanInitialize()
        {
            return Status == StatusLevel.Created;
        }

        void child_StatusChanged(object sender, StatusChangeEventArgs e)
        {
            // The sender becomes this component, but e is passed on unchanged, so e.Component
            // still names the component whose status changed.
            if (StatusChanged != null)
            {
                this.StatusChanged(this, e);
            }
        }

        protected virtual void OnStatusChange(StatusLevel status)
        {
            // The one-argument form clears the message but keeps the secondary status. For
            // example, OnStatusChange(Running) after an earlier message leaves StatusMessage
            // empty.
            OnStatusChange(status, String.Empty );
        }        

        protected virtual void OnStatusChange(StatusLevel status, string message)
        {
            OnStatusChange(status, SecondaryStatus, message);
        }

        protected virtual void OnSecondaryStatusChange(StatusLevel secondaryStatus)
        {
            OnStatusChange(Status, secondaryStatus, String.Empty);
        }

        protected virtual void OnSecondaryStatusChange(StatusLevel secondaryStatus, string message)
        {
            OnStatusChange(Status, secondaryStatus, message);            
        }

        protected virtual void OnStatusChange(string message)
        {
            OnStatusChange(Status, SecondaryStatus, message);
        }

        /// <summary>
        /// Every overload ends here. The fields are updated before the event is raised, so handlers
        /// that read Status see the new value. Handlers run synchronously on the calling thread.
        /// </summary>
        protected virtual void OnStatusChange(StatusLevel status, StatusLevel secondaryStatus, string message)
        {
            this.Status = status;
            this.SecondaryStatus = secondaryStatus;
            this.StatusMessage = message;            

            _logger.Log(LogLevel.Debug, "Status changed. {0}", this.GetStatusString());

            if (StatusChanged != null)
            {
                this.StatusChanged(this, new StatusChangeEventArgs(this, status, secondaryStatus, message));
            }
        }

        public override string ToString()
        {
            // CountChildren includes the item itself. With one child that has one child, it
            // returns 3, and All Children shows 2. Only ValratorComponent descendants are counted.
            int intChildStatusCnt = CountChildren((IValratorComponent)this) - 1;

            return string.Format(@"{0} :: {1} :: Children: {2} All Children: {3} :: Secondary Status - Message: {4} - {5}"
                , Name == null ? this.GetType().Name : Name
                , Status
                , children.Count
                , intChildStatusCnt
                , SecondaryStatus
                , StatusMessage );
        }

        protected void InitializeCancelToken()
        {
            // The component's own KeyCancelToken parameter, or None when that parameter is absent.
            CancellationToken lclCancelToken = Parameters.Get<CancellationToken>(KeyCancelToken, CancellationToken.None);
            CancellationToken parentCancelToken = CancellationToken.None;

            IValratorComponent parent = this.Parent;
            // Walks up the ancestors and stops at the first token that is not None. A
            // ValratorComponent ancestor that has started gives its live linked token. One that
            // has not started has a default CancelToken, equal to None, so its KeyCancelToken
            // parameter is checked before moving to the next ancestor up.
            while (parent != null && parentCancelToken == CancellationToken.None)
            {
                if (parent is ValratorComponent)
                {
                    parentCancelToken = ((ValratorComponent)parent).CancelToken;
                }

                if (parentCancelToken == CancellationToken.None)
                {
                    parentCancelToken = parent.Parameters.Get<CancellationToken>(KeyCancelToken, CancellationToken.None);
                }

                parent = parent.Parent;
            }

            // Cancelling either the local token or the ancestor token cancels this one. Stop
            // cancels it directly through ctsToken.
            this.ctsToken = CancellationTokenSource.CreateLinkedTokenSource(lclCancelToken, parentCancelToken);
            this.cancelToken = ctsToken.Token;
			if (this.cancelToken.IsCancellationRequested)
			{
				throw new InvalidOperationException("Cancel token is already cancelled.");
			}
        }

        protected string GetStatusString(bool showEmpty = false)
        {
            string strFormat = "Status: {0}";
            // Each part is added only when it has a value, unless showEmpty is set. Running with
            // secondary Unknown and no message gives "Status: Running". Running with secondary
            // Stopped and message x gives "Status: Running - Secondary status: Stopped - Status
            // message: x".
            if ((SecondaryStatus != StatusLevel.Unknown) || showEmpty)
                strFormat += " - Secondary status: {1}";
            if (!statusMessage.IsNullOrEmpty() || showEmpty)
                strFormat += " - Status message: {2}";

            return string.Format(strFormat, Status, SecondaryStatus, statusMessage);
        }

        public string GetSummaryString(int maxDepth = int.MaxValue)
        {
            StringBuilder sb = new StringBuilder();
            sb = GetSummaryStringWorker(sb, this, 0, maxDepth);
            return sb.ToString();
        }

        private StringBuilder GetSummaryStringWorker(StringBuilder sb, ValratorComponent component, int tabCount = 0, int maxDepth = int.MaxValue)
        {
            if (component == null) return sb;
            for (int i = 0; i < tabCount; i++) sb.Append('\t');
            sb.AppendLine(component.GetSummaryStringImpl());
            tabCount++;

            // After the increment, tabCount equals the depth of the children. With maxDepth 0 only
            // this line is printed; with maxDepth 1 the direct children are added. Each deeper
            // level adds one tab.
            if (tabCount <= maxDepth)
            {
                IList<ValratorComponent> children = null;
                // The copy is taken under the list's lock and the recursion runs outside it. Only
                // ValratorComponent children appear in the summary.
                lock (component.Children)
                {
                    children = component.Children.OfType<ValratorComponent>().ToList();
                }

                foreach (ValratorComponent c in children)
                {
                    this.GetSummaryStringWorker(sb, c, tabCount, maxDepth);
                }
            }
            return sb;
        }

        protected virtual string GetSummaryStringImpl()
        {
            return this.ToString();
        }

        public int CountChildren()
        {
            return CountChildren(this);
        }

        public static int CountChildren(IValratorComponent item)
        {
            // Starts at 1 for the item itself, so a node with two leaf children returns 3.
            // Children that are not ValratorComponent, and their subtrees, are not counted.
            int count = 1;
            IList<ValratorComponent> children = null;
            lock (item.Children)
            {
                children = item.Children.OfType<ValratorComponent>().ToList();
            }

            foreach (IValratorComponent component in children)
            {
                count += CountChildren(component);
            }
            return count;
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// Constructors do not run during data-contract deserialization. This gives the fields the
        /// same starting values the constructor sets, before the serialized members are restored.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            isDisposed = false;
            Children = new List<IValratorComponent>();
            Status = StatusLevel.Created;
            SecondaryStatus = StatusLevel.Unknown;
            StatusMessage = String.Empty;
            parameters = new ValratorComponentParams();
        }

        #endregion
    }

    public class StatusChangeEventArgs : EventArgs
    {
        public IValratorComponent Component { get; set; }

        public StatusLevel Status { get; set; }

        public StatusLevel SecondaryStatus { get; set; }

        public string StatusMessage { get; set; }

        public StatusChangeEventArgs(StatusLevel status)
            : this(status, string.Empty)
        {
        }

        public StatusChangeEventArgs(StatusLevel status, string statusMessage)
            : this(null, status, statusMessage)
        {
        }

        /// <summary>
        /// Chains with a null component and an Unknown secondary status, then sets the component,
        /// status and message itself.
        /// </summary>
        public StatusChangeEventArgs(IValratorComponent component, StatusLevel status, string statusMessage)
            : this(null, status, StatusLevel.Unknown, statusMessage)
        {
            this.Component = component;
            this.Status = status;
            this.StatusMessage = statusMessage;
        }

        public StatusChangeEventArgs(IValratorComponent component, StatusLevel status, StatusLevel secondaryStatus, string statusMessage)
        {
            this.Component = component;
            this.Status = status;
            this.SecondaryStatus = secondaryStatus;
            this.StatusMessage = statusMessage;
        }

        public override string ToString()
        {
            string strNull = "<null>";
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Status changed for component: {0}, Status: {1}, Status2: {2}, Status Message: {3}"
                , this.Component.ValueOrEmpty(strNull), Status, this.SecondaryStatus, this.StatusMessage));
            return sb.ToString();
        }
    }
}
