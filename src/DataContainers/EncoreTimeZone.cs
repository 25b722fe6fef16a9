namespace Encore.DataContainers
{
    /// <summary>
    /// A time zone given by its offset from UTC in hours.
    /// </summary>
    public class EncoreTimeZone
    {
        public double TimeZoneOffset { get; set; }
    }
}
