// Stand-in for System.Management.Automation (see System.Management.Automation.csproj): the PowerShell pipeline,
// objects, records and streams the project calls. Commands run in ShellHost over the state file.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell() { }

        public static PowerShell Create() { return new PowerShell(); }

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public bool HadErrors { get; private set; }

        public PSCommand Commands { get; } = new PSCommand();

        /// <summary>
        /// Each AddCommand or AddScript replaces the one command here, and arguments and parameters
        /// pile up across calls; PowerShell instead appends a new command to the pipeline and
        /// attaches later arguments to it.
        /// </summary>
        public PowerShell AddCommand(string cmdlet)
        {
            Commands.CommandText = cmdlet;
            Commands.IsScript = false;
            return this;
        }

        public PowerShell AddScript(string script)
        {
            Commands.CommandText = script;
            Commands.IsScript = true;
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            Commands.Arguments.Add(value);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            Commands.Parameters[parameterName] = value;
            return this;
        }

        /// <summary>
        /// The Runspace property and its imported modules are ignored in this stub; PowerShell runs
        /// the pipeline in that runspace.
        /// </summary>
        public IAsyncResult BeginInvoke()
        {
            return Task.Run(() =>
            {
                var output = new PSDataCollection<PSObject>();
                var host = new ShellHost(Streams.Error);
                var results = Commands.IsScript ? host.RunScript(Commands.CommandText) : host.RunCommand(Commands.CommandText, Commands.Arguments, Commands.Parameters);
                foreach (var result in results) { output.Add(result == null ? null : result as PSObject ?? new PSObject(result)); }
                HadErrors = Streams.Error.Count > 0;
                return output;
            });
        }

        /// <summary>Waits for the pipeline; a terminating error (such as an unknown command) is thrown here.</summary>
        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            return ((Task<PSDataCollection<PSObject>>)asyncResult).GetAwaiter().GetResult();
        }

        public void Dispose() { }
    }

    /// <summary>The pipeline's command with the arguments and parameters added to it.</summary>
    public sealed class PSCommand
    {
        internal string CommandText;
        internal bool IsScript;
        internal readonly List<object> Arguments = new List<object>();
        internal readonly Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void Clear()
        {
            CommandText = null;
            IsScript = false;
            Arguments.Clear();
            Parameters.Clear();
        }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<InformationRecord> Information { get; } = new PSDataCollection<InformationRecord>();
        public PSDataCollection<VerboseRecord> Verbose { get; } = new PSDataCollection<VerboseRecord>();
        public PSDataCollection<DebugRecord> Debug { get; } = new PSDataCollection<DebugRecord>();
        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
    }

    public class PSDataCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public event EventHandler<DataAddedEventArgs> DataAdded;

        public int Count { get { lock (items) { return items.Count; } } }

        public T this[int index] { get { lock (items) { return items[index]; } } }

        public void Add(T item)
        {
            int index;
            lock (items)
            {
                items.Add(item);
                index = items.Count - 1;
            }
            DataAdded?.Invoke(this, new DataAddedEventArgs(index));
        }

        /// <summary>Returns and removes every item.</summary>
        public Collection<T> ReadAll()
        {
            lock (items)
            {
                var all = new Collection<T>(items.ToList());
                items.Clear();
                return all;
            }
        }

        public IEnumerator<T> GetEnumerator() { lock (items) { return items.ToList().GetEnumerator(); } }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DataAddedEventArgs : EventArgs
    {
        public DataAddedEventArgs(int index) { Index = index; }

        public int Index { get; }
    }

    public class InformationRecord
    {
        public InformationRecord(object messageData, string source)
        {
            MessageData = messageData;
            Source = source;
        }

        public object MessageData { get; }

        public string Source { get; }

        public override string ToString() { return MessageData?.ToString(); }
    }

    public abstract class InformationalRecord
    {
        protected InformationalRecord(string message) { Message = message; }

        public string Message { get; }

        public override string ToString() { return Message; }
    }

    public class VerboseRecord : InformationalRecord { public VerboseRecord(string message) : base(message) { } }

    public class DebugRecord : InformationalRecord { public DebugRecord(string message) : base(message) { } }

    public class WarningRecord : InformationalRecord { public WarningRecord(string message) : base(message) { } }

    public enum ErrorCategory { NotSpecified = 0, InvalidArgument = 5, ObjectNotFound = 13 }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            Category = errorCategory;
            TargetObject = targetObject;
        }

        public Exception Exception { get; }

        public string FullyQualifiedErrorId { get; }

        public ErrorCategory Category { get; }

        public object TargetObject { get; }

        public override string ToString() { return Exception?.Message ?? FullyQualifiedErrorId; }
    }

    /// <summary>A name that is no cmdlet; thrown for an unknown command, written as an ErrorRecord inside a script.</summary>
    public class CommandNotFoundException : Exception
    {
        public CommandNotFoundException(string message) : base(message) { }
    }

    /// <summary>A pipeline object: a wrapped .NET value, or a custom object (BaseObject null) holding note properties.</summary>
    public class PSObject
    {
        /// <summary>
        /// BaseObject stays null in this stub; in PowerShell a new PSObject wraps a PSCustomObject
        /// instance.
        /// </summary>
        public PSObject() { }

        public PSObject(object obj) { BaseObject = obj; }

        public object BaseObject { get; }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; } = new PSMemberInfoCollection<PSPropertyInfo>();

        public override string ToString()
        {
            return BaseObject?.ToString() ?? "@{" + string.Join("; ", Properties.Select(p => p.Name + "=" + p.Value)) + "}";
        }
    }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }

        public abstract object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo { }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override object Value { get; set; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly List<T> members = new List<T>();

        /// <summary>The member of that name (any case), or null.</summary>
        public T this[string name] => members.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        public void Add(T member) { members.Add(member); }

        public IEnumerator<T> GetEnumerator() { return members.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
