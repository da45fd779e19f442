using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Valrator.Libraries.Model
{
    /// <summary>
    /// A management task run on a set of units; each unit's run is one ManageTaskInstance.
    /// </summary>
    [JsonObject]
    public class ManageTask : ICloneable
    {
        [JsonProperty("manageTaskGuid"), JsonRequired]
        public string ManageTaskGuid { get; set; }

        /// <summary>
        /// Id of the ManageTaskType this task runs.
        /// </summary>
        [JsonProperty("manageTaskTypeId"), JsonRequired]
        public long ManageTaskTypeId { get; set; }

        [JsonProperty("name"), JsonRequired]
        public string Name { get; set; }

        [JsonProperty("status"), JsonRequired]
        public ManageTaskStatus Status { get; set; }

        /// <summary>
        /// The task type's parameters as JSON text.
        /// </summary>
        [JsonProperty("parameters")]
        public string Parameters { get; set; }

        [JsonProperty("units")]
        public List<Unit> Units { get; set; }

        [JsonProperty("manageTaskInstances")]
        public List<ManageTaskInstance> ManageTaskInstances { get; set; }

        [JsonProperty("manageTaskFiles")]
        public List<ManageTaskFile> ManageTaskFiles { get; set; }

        public ManageTask()
        {
        }

        /// <summary>
        /// A null source yields a task with default values. The lists are new, but their items
        /// are shared with the source.
        /// </summary>
        public ManageTask(ManageTask other)
        {
            if (other != null)
            {
                ManageTaskGuid = other.ManageTaskGuid;
                ManageTaskTypeId = other.ManageTaskTypeId;
                Name = other.Name;
                Status = other.Status;
                Parameters = other.Parameters;
                Units = other.Units?.ToList();
                ManageTaskInstances = other.ManageTaskInstances?.ToList();
                ManageTaskFiles = other.ManageTaskFiles?.ToList();
            }
        }

        /// <summary>
        /// Virtual so a derived type can return its own copy; goes through the copy constructor.
        /// </summary>
        public virtual ManageTask Clone()
        {
            return new ManageTask(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
