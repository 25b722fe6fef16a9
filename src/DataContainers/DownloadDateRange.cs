using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// The UTC span of the sessions of one stored download.
    /// </summary>
    public class DownloadDateRange
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
