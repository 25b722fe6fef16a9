// Stand-in for the therapy data library: the figures of a decoded 90-day compliance code.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Figures of a decoded 90-day compliance code.</summary>
    public class ComplianceVIC90RawData
    {
        public byte AverageCode { get; set; }

        public double AverageTherapyHours { get; set; }

        public byte NinetyDayDaysGreaterThanFour { get; set; }

        public byte BestThirtyDayDaysGreaterThanFour { get; set; }

        public byte DayCode { get; set; }

        public byte NinetyDayDaysGreaterThanZero { get; set; }

        public byte BestThirtyDayIndex { get; set; }
    }
}
