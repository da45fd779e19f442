/*
 * Turns drive failure-prediction data read through WMI into an overall OK flag and a table of
 * SMART attributes keyed by identifier. The constructor stores the three property lists and runs
 * Initialize at once, so Attributes is complete when construction returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring
{
    public class HDD
    {
        private readonly IList<WmiProperty> failurePredictStatus;
        private readonly IList<WmiProperty> failurePredictData;
        private readonly IList<WmiProperty> failurePredictThresholds;

        public bool IsOK { get; set; }
        public Dictionary<int, SmartAttribute> Attributes { get; set; }

        public HDD(IList<WmiProperty> failurePredictStatus, IList<WmiProperty> failurePredictData, IList<WmiProperty> failurePredictThresholds)
        {
            this.failurePredictStatus = failurePredictStatus;
            this.failurePredictData = failurePredictData;
            this.failurePredictThresholds = failurePredictThresholds;
            Attributes = new Dictionary<int, SmartAttribute>();
            Initialize();
        }

        private void Initialize()
        {
            // First throws when a named property is missing, and these lookups sit outside the
            // per-entry try, so such a failure propagates out of the constructor.
            IsOK = !(bool)failurePredictStatus.First(p => p.Name.Equals("PredictFailure")).Value;
            var data = (byte[])failurePredictData.First(p => p.Name.Equals("VendorSpecific")).Value;
            var thresholds = (byte[])failurePredictThresholds.First(p => p.Name.Equals("VendorSpecific")).Value;
            
            // The table holds 30 entries of 12 bytes after a 2-byte prefix, so entry 1 starts at
            // 1*12+2 = 14. The empty catch skips any entry whose bytes cannot be read, and an
            // identifier of 0 marks an unused slot.
            for (var i = 0; i < 30; i++)
            {
                try
                {
                    var offset = (i * 12) + 2;
                    var identifier = (int)data[offset];
                    if (identifier == 0)
                        continue;

                    // A repeated identifier reuses the same SmartAttribute, so the later entry
                    // overwrites the earlier one's values.
                    if (!Attributes.ContainsKey(identifier))
                        Attributes[identifier] = new SmartAttribute(identifier);

                    // Two flag bytes are combined low-first: 0x01 then 0x02 gives 0x0201.
                    var statusFlags = data[offset + 1] | data[offset + 2] << 8;
                    var preFailureWarranty = (statusFlags & 0x0001) == 1;
                    var attribute = Attributes[identifier];

                    attribute.Flags = (uint)statusFlags;
                    attribute.Current = data[offset + 3];
                    attribute.Worst = data[offset + 4];
                    // Takes the six bytes at offset+5 through offset+10. Skip and Take return
                    // fewer bytes without throwing if the array is shorter.
                    attribute.RawBytes = data.Skip(offset + 5).Take(6).ToArray();
                    attribute.Threshold = thresholds[offset + 1];
                    attribute.IsOK = !preFailureWarranty;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
