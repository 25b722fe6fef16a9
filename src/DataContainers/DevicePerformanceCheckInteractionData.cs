/*
 * Holds one performance check interaction: the patient, the company, who created it and when, an
 * optional download source and the raw check codes.
 */
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Encore.DataContainers
{
    /// <summary>
    /// A device performance check interaction with its raw codes.
    /// </summary>
    public class DevicePerformanceCheckInteractionData
    {
        public int InteractionID { get; set; }
        /// <summary>
        /// There is no initializer, so this list stays null until a caller sets it.
        /// </summary>
        public List<PerformanceCheckCodeRaw> PerformanceCodes { get; set; }
        public int PatientID { get; set; }
        public int InteractionCompanyID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int CreatedByPersonID { get; set; }
        public DalTransportTypes? DownloadSource { get; set; }
    }
}
