/*
 * Carries one VIC 90 entry: the code, the average figures, the compliant-day and usage-day counts,
 * the period dates and the best 30-day span. It also carries interaction identifiers and times.
 */
using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A VIC 90 compliance code entered for a patient, with the figures it carries.
    /// </summary>
    public class ComplianceVIC90InteractionData
    {
        public int PatientID { get; set; }
        public int InteractionID { get; set; }
        public Guid InteractionGUID { get; set; }
        public string VIC90Code { get; set; }
        public byte AverageCode { get; set; }
        public double AverageTherapyHoursPerDay { get; set; }
        /// <summary>
        /// The compliant-day counts are nullable. ComplianceVIC90Validator rejects values above 90
        /// and 30 but lets null through.
        /// </summary>
        public byte? CompliantDaysIn90DayPeriod { get; set; }
        public byte? CompliantDaysIn30DayPeriod { get; set; }
        public bool NinetyDayRangeAchieved { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public byte? DaysWithUsageIn90DayPeriod { get; set; }
        public DateTime? Best30StartDate { get; set; }
        public DateTime? Best30EndDate { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
}
