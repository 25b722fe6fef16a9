using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// One stored therapy data interaction of a patient.
    /// </summary>
    public class InteractionsSearchResult
    {
        public int InteractionID { get; set; }
        public Guid InteractionGUID { get; set; }
        public DateTime InteractionTime { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
    }
}
