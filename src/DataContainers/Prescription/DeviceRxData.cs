/*
 * Holds a prescription as a list of setting groups, each a dictionary from setting name to
 * setting. It can tell whether two prescriptions share the same type and current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A patient's device prescription: its type and its groups of settings.
    /// </summary>
    public class DeviceRxData
    {
        public DeviceRxData()
        {
            // The list is created here behind a private setter, so it is never null. Callers add
            // groups to it rather than replace it.
            DeviceRxSettings = new List<Dictionary<string, DeviceRxSetting>>();
        }

        public int PatientID { get; set; }
        public PrescriptionTypes PrescriptionType { get; set; }
        public DateTime InteractionTime { get; set; }
        public Guid InteractionGUID { get; set; }
        public int DownloadInteractionID { get; set; }
        public string Device { get; set; }
        public List<Dictionary<string, DeviceRxSetting>> DeviceRxSettings { get; private set; }

        /// <summary>
        /// Gives 0 when both prescriptions have the same type and settings, and 1 otherwise.
        /// </summary>
        public int CompareTo(DeviceRxData other)
        {
            // Groups are compared by position, so the same groups in a different order give 1.
            if (other == null || other.PrescriptionType != PrescriptionType || other.DeviceRxSettings.Count != DeviceRxSettings.Count)
            {
                return 1;
            }
            for (int i = 0; i < DeviceRxSettings.Count; i++)
            {
                Dictionary<string, DeviceRxSetting> mine = DeviceRxSettings[i];
                Dictionary<string, DeviceRxSetting> theirs = other.DeviceRxSettings[i];
                // Within a group the key sets must match, and only CurrentValue is compared, using
                // object.Equals. For example, {A: 10} against {A: 10} gives 0, while {A: 10}
                // against {A: 12} or against {B: 10} gives 1.
                if (mine.Count != theirs.Count || mine.Any(s => !theirs.ContainsKey(s.Key) || !Equals(s.Value.CurrentValue, theirs[s.Key].CurrentValue)))
                {
                    return 1;
                }
            }
            return 0;
        }
    }
}
