using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;
using PSTD = Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Slides a 30-day window across startLook..endLook, one day at a time, and keeps the window
    /// with the most days that reach the per-day usage threshold.
    /// </summary>
    class Best30in90DaysComplianceDateRange
    {
        private const int periodInDays = 30;

        /// <summary>
        /// 70% of 30 days
        /// </summary>
        private const float minimumCompliancePercentage = 0.7f;

        /// <summary>
        /// 70% of 30 days using <see cref="minimumCompliancePercentage"/>
        /// </summary>
        private const int minimumDays = 21;

        private const int minimumHoursPerDay = 4;
        /// <summary>
        /// 4 * 60 * 60 = 14400 seconds. A day counts only when its usage value is at least this.
        /// </summary>
        private const int minimumSecondsPerDay = minimumHoursPerDay*60*60;

        //start and end of date range to look for the best 30 days within
        private DateTime startLook;
        private DateTime endLook;

        private int patientId;

        private bool reportComplianceByBlowerTime;

        private SortedList<DateTime, PSTD.HealthStats> healthStats;



        public Best30in90DaysComplianceDateRange(int patientId, DateTime startLookDate,DateTime endLookDate,bool reportComplianceByBlowerTime)
        {
            this.patientId = patientId;
            // Both ends are cut to midnight so that the day-by-day walk below lands on whole
            // dates.
            this.startLook = startLookDate.Date;
            this.endLook = endLookDate.Date;
            this.reportComplianceByBlowerTime = reportComplianceByBlowerTime;
            this.initialize();
        }

        private void initialize()
        {
            // A null result is reported as NoHealthStatsData, and an empty list as NoData.
            healthStats = SummarizedTherapyDataRetriever.GetHealthStatsForDateRange(patientId, startLook, endLook);


        }

        /// <summary>
        /// finds the 30 day window (from start look to end look) with the most days having
        /// at least 4 hours of data; returns Ok if at least 21 days meet the criteria,
        /// otherwise a code describing why not
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public Best30in90ReturnCode FindBest30in90DaysCompliance(ref DateTime? startDate, ref DateTime? endDate,ref float compliancePercent)
        {
            if (healthStats == null)
            {
                return Best30in90ReturnCode.NoHealthStatsData;
            }

            if (checkValidDateRange(startLook, endLook) == false)
            {
                return Best30in90ReturnCode.LookBackInvalidRange;
            }

            Best30in90ReturnCode retVal = Best30in90ReturnCode.NoHealthStatsData;

            if (healthStats.Count > 0)
            {
                //the healthstats sorted list is sorted ascending, so the 
                //first entry is less then the last, and so it spans just the 
                //the startLook..endLook range
                DateTime minDay = healthStats[healthStats.Keys[0]].Date.Date;
                // The list is sorted by key, so the first and last entries give the earliest and
                // latest stored days.
                DateTime maxDay = healthStats[healthStats.Keys[healthStats.Count - 1]].Date.Date;

                bool result;
                // The stored days must span at least 21 calendar days, first to last inclusive.
                // For example, Mar 1..Mar 20 is 20 days, which returns NotEnoughDays together with
                // that span.
                if (IsThereEnoughDays(out result, minDay, maxDay) == false)
                {
                    startDate = minDay;
                    endDate = maxDay;
                    retVal = result
                        ? Best30in90ReturnCode.NoData
                        : Best30in90ReturnCode.NotEnoughDays;
                    return retVal;
                }

                
                // Returns the count of qualifying days in the best window and sets that window's
                // bounds.
                float minDaysMeetTheCriteria = FindBest30daysComplianceInTSpan2(out startDate, out endDate);

                //if it's less than 30 days, extend to the right side as much as possible
                TimeSpan difference = endDate.Value - startDate.Value + TimeSpan.FromDays(1);
                int totalDaysFound = difference.Days;
                if (totalDaysFound < periodInDays)
                {
                    // When the look range is under 30 days, the window is padded on the right to a
                    // full 30 days. For example, Jan 1..Jan 20 gives 20 days, so endDate becomes
                    // Jan 30.
                    endDate = endDate + TimeSpan.FromDays(periodInDays - totalDaysFound);
                }
              
                // Always divided by 30, even when the look range is shorter. For example, 21 days
                // gives 70%.
                compliancePercent = (minDaysMeetTheCriteria / periodInDays)*100;
                
                // 21 of 30 days is the pass mark.
                if (minDaysMeetTheCriteria >= minimumDays)
                {
                    retVal = Best30in90ReturnCode.Ok;
                }
                else
                {
                    retVal = Best30in90ReturnCode.InsufficientHours;
                }
            }
            else
            {
                retVal = Best30in90ReturnCode.NoData;
            }


            return retVal;
        }

        /// <summary>
        /// create a dictionary of pairs: day=> connect time duration
        /// this for cases when no data for specific day is there, 
        /// for other cases it is much easier to find a 30 day period using a dictionary
        /// </summary>
        /// <returns></returns>
        private IDictionary<DateTime, float> GetDayConnectTimeDurationPairs()
        {
            IDictionary<DateTime, float> retVal = new Dictionary<DateTime, float>();

            // Entries that lack the chosen statistic are skipped, so those days count as not
            // meeting the threshold.
            foreach (PSTD.HealthStats stats in healthStats.Values)
            {
                // The flag picks blower-on time or connect time as the measure of a day's usage.
                if (reportComplianceByBlowerTime)
                {
                    if (((HealthStatsV3) stats).Stats
                        .ContainsKey(PSTD.HealthNotificationStatistics.BlowerOnDurationInSeconds))
                    {
                        // The stored Date is used as the key without taking .Date. The window
                        // looks up midnight dates, so an entry with a time part would not be
                        // matched. Dictionary.Add throws if two entries share the same Date.
                        retVal.Add(stats.Date, ((HealthStatsV3)stats).Stats[PSTD.HealthNotificationStatistics.BlowerOnDurationInSeconds]);
                    }
                }
                else
                {
                    if (((HealthStatsV3) stats).Stats.ContainsKey(PSTD.HealthNotificationStatistics.ConnectTimeDurationInSeconds))
                    {
                        retVal.Add(stats.Date, ((HealthStatsV3)stats).Stats[PSTD.HealthNotificationStatistics.ConnectTimeDurationInSeconds]);
                    }
                }
                
            }
            return retVal;
        }

        /// <summary>
        /// find the max number of days between start that meet the criteria for 
        /// compliance and return the start an dend dates of that period
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        private float FindBest30daysComplianceInTSpan2(out DateTime? startDate, out DateTime? endDate)
        {

            #region find initial values

            startDate = null;
            endDate = null;

            IDictionary<DateTime,float> dayConnectTimeDurationPairs = GetDayConnectTimeDurationPairs();

            DateTime leftIndex = startLook;
            // The first window is startLook..startLook+29, cut short at endLook when the range is
            // shorter.
            DateTime rightIndex = leftIndex + TimeSpan.FromDays(periodInDays - 1);

            if (rightIndex > endLook)
            {
                rightIndex = endLook;
            }

            int countDaysMeetCriteria = 0;

            for (DateTime date = leftIndex; date <= rightIndex; date = date.AddDays(1))
            {
                if (dayConnectTimeDurationPairs.ContainsKey(date))
                {
                    float value = dayConnectTimeDurationPairs[date];
                    countDaysMeetCriteria += value >= minimumSecondsPerDay ? 1 : 0;

                }
            }

            int max = countDaysMeetCriteria;
            DateTime? maxLeftest = leftIndex;
            DateTime? maxRightest = rightIndex;

            #endregion

            //moving on from the rightest pointer to rightest possible value
            DateTime moveLeftRight = leftIndex;
            // moveLeftRight trails one day behind the new left edge. It is the day that drops out
            // as the window steps right.
            rightIndex = rightIndex.AddDays(1);
            leftIndex = leftIndex.AddDays(1);

            // Each step removes the outgoing day and adds the incoming one, so the count stays
            // exact without rescanning all 30 days.
            while (rightIndex <= endLook)
            {
                if (dayConnectTimeDurationPairs.ContainsKey(moveLeftRight))
                {
                    float value = dayConnectTimeDurationPairs[moveLeftRight];
                    countDaysMeetCriteria -= value >= minimumSecondsPerDay ? 1 : 0;
                }

                if (dayConnectTimeDurationPairs.ContainsKey(rightIndex))
                {
                    float value = dayConnectTimeDurationPairs[rightIndex];
                    countDaysMeetCriteria += value >= minimumSecondsPerDay ? 1 : 0;
                }

                // The strict comparison keeps the earliest window when two windows tie.
                if (countDaysMeetCriteria > max)
                {
                    max = countDaysMeetCriteria;
                    maxLeftest = leftIndex;
                    maxRightest = rightIndex;
                }

                moveLeftRight = leftIndex;
                rightIndex = rightIndex.AddDays(1);
                    
                leftIndex = leftIndex.AddDays(1);
            }

            startDate = maxLeftest;
            endDate = maxRightest;
            return max;
        }



        private bool IsThereEnoughDays(out bool noData, DateTime minDay, DateTime maxDay)
        {
            bool result = false;

            noData = healthStats.Count <= 0;

            if (noData == false)
            {
                // One day is added so that both end days are counted. For example, Jan 1..Jan 1
                // counts as 1 day.
                TimeSpan difference = maxDay - minDay + TimeSpan.FromDays(1);
                int daysCount = difference.Days;

                result = daysCount >= minimumDays;

            }


            return result;
        }


        private bool checkValidDateRange(DateTime startDate, DateTime endDate)
        {
            // Equal dates are valid and form a one-day range.
            if (startDate > endDate)
            {
                return false;
            }

            return true;
        }
    }
}
