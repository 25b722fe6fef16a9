using System;
using System.Xml;

namespace Encore.Utilities
{
    /// <summary>
    /// Date, enum and XML helpers shared across the business logic.
    /// </summary>
    public static class Utility
    {
        public static DateTime MinSqlDateTime
        {
            get { return new DateTime(1753, 1, 1); }
        }

        public static DateTime GetTherapyDay(int startOfDayHour, DateTime localTime)
        {
            return localTime.AddHours(-startOfDayHour).Date;
        }

        public static DateTime ToLocalTime(this DateTime value, double tzOffset)
        {
            return value.AddHours(tzOffset);
        }

        public static DateTime ToUTCTime(this DateTime value, double tzOffset)
        {
            return value.AddHours(-tzOffset);
        }

        public static bool AreDatesEqual(DateTime a, DateTime b)
        {
            return a.Date == b.Date;
        }

        public static string ConvertEnumToString(Enum value)
        {
            return value.ToString();
        }

        public static XmlNode GetChildNode(XmlNode parent, string childName)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The day code a device puts in a VIC 90 code: the day of the month.
        /// </summary>
        public static byte GenerateVIC90DayCode(DateTime date)
        {
            return (byte)date.Day;
        }
    }
}
