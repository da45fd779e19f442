using System.Collections.Generic;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Manage
{
    /// <summary>
    /// The outcome of running one managed task: the status and output reported back to the sink
    /// API, the files the task produced, and whether the device reboots once the task is reported.
    /// </summary>
    public class TaskExecutionContext
    {
        public ManageTaskStatus Status { get; set; } = ManageTaskStatus.Succeeded;

        public string Output { get; set; }

        public List<ManageTaskFile> OutputFiles { get; } = new List<ManageTaskFile>();

        public bool RebootDevice { get; set; }

        public void Fail(string output)
        {
            Status = ManageTaskStatus.Failed;
            Output = output;
        }

        public override string ToString() => $"[{nameof(TaskExecutionContext)}] {Status}: {Output} ({OutputFiles.Count} files){(RebootDevice ? " reboot" : "")}";
    }
}
