using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DataContainers.Security;
using System.Threading;
using Encore.DataContainers;
using Encore.DAL.Interface;
using Encore.DataContainers.Entity;
using Encore.DI;
using Encore.Exception;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Encore.BL.Infrastructure;
using Encore.BL.Interface;
using System.Diagnostics.CodeAnalysis;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Calculates quick and usage scores.
    /// </summary>
    public class PatientQuickAndUsageScoreCalculation
    {
        private const Int16 SECONDSPERHOUR = 3600;
        private AppConfigFacade appConfigFacade;
        private IPatientTherapyDataDataAccess ptdDataAccess;
        private int _patientId;

        /// <summary>
        /// Should usage time come from blower hours (true) or power switch (false).
        /// </summary>
        private readonly bool useBlowerTime;

        /// <summary>
        /// Constructor for PatientQuickAndUsageScoreCalculation
        /// </summary>
        public PatientQuickAndUsageScoreCalculation()
        {
            // Here the instance for DB calls is instantiated.
            try
            {
                // Instantiate appconfigfacade only once per instance of Patient Quick And  Usage Score Calculation to save time
                appConfigFacade = AppConfigFacade.Factory();

                ptdDataAccess = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess"); 
            }
            catch (System.Exception e)
            {
                // Any failure while creating the config facade or data access is rethrown as a
                // DataAccessException, keeping the original exception as inner.
                throw new DataAccessException("PatientQuickAndUsageScoreCalculation:: Could not connect to database", e);
            }
        }

        /// <summary>
        /// Invokes the stored procedure to calculate the scores after retrieving patient summarized data. This method is used by the UI PatientTherapyDataScreen
        /// </summary>
        /// <param name="patientID">The patient id.</param>
        /// <param name="transportType"></param>
        /// <param name="startOfDayHour">Optional parameter for the patient's start of day hour.  Will be gotten from the DB if not supplied.</param>
        /// <param name="timeZoneOffset">Optional parameter for the time zone offset.  Will be gotten from the DB if not supplied.</param>
        /// <param name="companyID">Optional parameter for company id.  Useful for queries that run under account ids.</param>
        public void CalculatePatientQuickAndUsageScores(int patientID, TransportTypes transportType, int? startOfDayHour = null, double? timeZoneOffset = null, int? companyID = null)
        {
            // Falls back to an empty user name when the current principal is not an
            // EncoreIdentity.
            string userName = (Thread.CurrentPrincipal.Identity as EncoreIdentity)?.Name ?? "";
            CalculatePatientQuickAndUsageScores(patientID, userName, transportType, startOfDayHour, timeZoneOffset, companyID);
        }

        /// <summary>
        /// Invokes the stored procedure to calculate the scores after retrieving patient summarized data.
        /// </summary>
        /// <param name="patientId">The patient id.</param>
        /// <param name="userName">The user Name</param>
        /// <param name="transportType"></param>
        /// <param name="startOfDayHour">Optional parameter for the patient's start of day hour.  Will be gotten from the DB if not supplied.</param>
        /// <param name="timeZoneOffset">Optional parameter for the time zone offset.  Will be gotten from the DB if not supplied.</param>
        /// <param name="companyID">Optional parameter for company id.  Useful for queries that run under account ids.</param>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "transportType")]
        public void CalculatePatientQuickAndUsageScores(int patientId, string userName, TransportTypes transportType, int? startOfDayHour = null, double? timeZoneOffset = null, int? companyID = null)
        {
            int? scorePercentCompliance = default(int?);
            int? scoreQuick = default(int?);
            int? averageDays = default(int?);

            // Stored in a field because the score methods read the patient id from here, so it
            // must be set before they run.
            _patientId = patientId;

            IEntitySettings patientSettings = appConfigFacade.GetEntitySettingsInEffectForPatient(new EntitySettingDefinition.SettingDefinition[] 
                   { EntitySettingDefinitions.MinimumUsageHours, EntitySettingDefinitions.MaximumUsageDays, EntitySettingDefinitions.BaseDaysCompliance, EntitySettingDefinitions.MinHoursPerDay }, patientId);

            int baseDaysCompliance = patientSettings.GetSettingByDefinition(EntitySettingDefinitions.BaseDaysCompliance).GetValue<int>();
            int minHours = patientSettings.GetSettingByDefinition(EntitySettingDefinitions.MinHoursPerDay).GetValue<int>();

            int minimumUsageHours = patientSettings.GetSettingByDefinition(EntitySettingDefinitions.MinimumUsageHours).GetValue<int>();
            int maximumUsageDays = patientSettings.GetSettingByDefinition(EntitySettingDefinitions.MaximumUsageDays).GetValue<int>();

			string un = (userName == null) ? "" : userName;

            // Fetches enough days to cover the larger of the two windows; each score then trims to
            // its own window.
            SortedList<DateTime, float> usageData = SummarizedTherapyDataRetriever.GetUsageForPatient(patientId, (baseDaysCompliance > maximumUsageDays) ? baseDaysCompliance : maximumUsageDays, useBlowerTime);
            // The usage score runs first and sets averageDays through its out parameter; both
            // scores share the same fetched list.
            scorePercentCompliance = this.CalculateUsageScore(minimumUsageHours, maximumUsageDays, out averageDays, usageData, startOfDayHour, timeZoneOffset);
            scoreQuick = this.CalculateQuickScore(minHours, baseDaysCompliance, usageData, startOfDayHour, timeZoneOffset);

            ptdDataAccess.UpdateQuickAndUsageScores(patientId, scorePercentCompliance, averageDays, scoreQuick, un, companyID);
        }

        /// <summary>
        /// Calculates the quick score.
        /// </summary>
        /// <param name="minUsuageHours">The min usuage hours.</param>
        /// <param name="baseDaysCompliance">The base days compliance.</param>
        /// <param name="usageData">The usage data.</param>
        /// <param name="startOfDayHour">Optional parameter for the patient's start of day hour.  Will be gotten from the DB if not supplied.</param>
        /// <param name="timeZoneOffset">Optional parameter for the time zone offset.  Will be gotten from the DB if not supplied.</param>
        /// <returns>The int quick score.</returns>
        private int? CalculateQuickScore(int minUsuageHours, int baseDaysCompliance, SortedList<DateTime, float> usageData, int? startOfDayHour = null, double? timeZoneOffset = null)
        {
            DateTime? firstUsageFileDate = null;
            DateTime? lastUsageFileDate = null;

            // The quick score uses only the last baseDaysCompliance days of the shared usage list.
            SortedList<DateTime, float> usage = this.TrimUsageData(usageData, baseDaysCompliance);
            firstUsageFileDate = ptdDataAccess.GetFirstUsageDateByPatient(_patientId);
            // A missing start hour or time zone offset is looked up per patient, and each score
            // method does this on its own.
            if (!startOfDayHour.HasValue)
            {
                startOfDayHour = PatientFacade.Factory().GetPatientStartOfDayHour(_patientId);
            }

            if (!timeZoneOffset.HasValue)
            {
                timeZoneOffset = OfficeFacade.Factory().GetTzOffsetByPatient(_patientId).TimeZoneOffset;
            }

            if (firstUsageFileDate.HasValue)
            {
                DateTime firstDateLocalTime = Encore.Utilities.Utility.ToLocalTime(firstUsageFileDate.Value, timeZoneOffset.Value);
                // Shifts back by the start-of-day hour before taking the date, so usage before
                // that hour belongs to the previous therapy day. Example: 02:00 local with a start
                // hour of 12 falls on the prior date.
                firstUsageFileDate = firstDateLocalTime.AddHours(-startOfDayHour.Value).Date;
            }
            else
            {
                //assign firt usage date
                firstUsageFileDate = (from u in usage select u.Key).FirstOrDefault();
            }

            if (usage.Count > 0)
            {
                float compliantDays = 0;

                int value;
                value = 0;

                lastUsageFileDate = (from u in usage select u.Key).Last();

                // Only scores once the patient has at least baseDaysCompliance days since first
                // use, counting both ends; a newer patient gets null.
                if ((lastUsageFileDate - firstUsageFileDate).Value.Days + 1 >= baseDaysCompliance)
                {
                    // Walks every calendar day from the first to the last kept key; days with no
                    // record add nothing to the compliant count.
                    for (DateTime date = (from u in usage select u.Key).First(); date <= lastUsageFileDate; date = date.AddDays(1))
                    {
                        if (usage.ContainsKey(date))
                        {
                            float v = usage[date];

                            // Usage values are compared in seconds, so the hour threshold is
                            // scaled by 3600; 4 hours needs at least 14400.
                            if (v >= minUsuageHours * SECONDSPERHOUR) compliantDays++;
                        }
                    }

                    // The denominator is always baseDaysCompliance, not the days seen, so a
                    // missing day counts as non-compliant. Example: 20 compliant days of a 30-day
                    // base gives 20/30*100 = 66.67, rounded to 67.
                    value = (int)Math.Round((compliantDays / baseDaysCompliance) * 100, MidpointRounding.AwayFromZero);

                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Trims the usage data.
        /// </summary>
        /// <param name="usageData">The usage data.</param>
        /// <param name="maximumUsageDays">The max usage days.</param>
        /// <returns></returns>
        private SortedList<DateTime, float> TrimUsageData(SortedList<DateTime, float> usageData, int maximumUsageDays)
        {
            // An empty list is returned as is and not copied.
            if (usageData.Count == 0) return usageData;

            DateTime endDate = (from u in usageData.Keys orderby u descending select u).First();
            // Keeps maximumUsageDays calendar days ending on the latest key, counting both ends.
            // Example: latest key Mar 31 with 30 days keeps Mar 2 to Mar 31.
            DateTime startDate = endDate.AddDays(-(maximumUsageDays - 1));

            SortedList<DateTime, float> result = new SortedList<DateTime, float>(usageData.Where(u => u.Key >= startDate && u.Key <= endDate).ToDictionary(x => x.Key, x => x.Value));

            return result;
        }

        /// <summary>
        /// Calculates the usage score.
        /// </summary>
        /// <param name="minimumUsageHours">The min usage hours.</param>
        /// <param name="maximumUsageDays">The max usage days.</param>
        /// <param name="totalDays">The new usage days (out parameter).</param>
        /// <param name="usageData">The usage data.</param>
        /// <param name="startOfDayHour">Optional parameter for the patient's start of day hour.  Will be gotten from the DB if not supplied.</param>
        /// <param name="timeZoneOffset">Optional parameter for the time zone offset.  Will be gotten from the DB if not supplied.</param>
        /// <returns>The int usage score.</returns>
        private int? CalculateUsageScore(int minimumUsageHours, int maximumUsageDays, out int? totalDays, SortedList<DateTime, float> usageData, int? startOfDayHour = null, double? timeZoneOffset = null)
        {
            DateTime? firstUsageFileDate = null;
            DateTime? lastUsageFileDate = null;

            SortedList<DateTime, float> usage = this.TrimUsageData(usageData, maximumUsageDays);
            firstUsageFileDate = ptdDataAccess.GetFirstUsageDateByPatient(_patientId);
            if (!startOfDayHour.HasValue)
            {
                startOfDayHour = PatientFacade.Factory().GetPatientStartOfDayHour(_patientId);
            }
            if (!timeZoneOffset.HasValue)
            {
                timeZoneOffset = OfficeFacade.Factory().GetTzOffsetByPatient(_patientId).TimeZoneOffset;
            }

            if (firstUsageFileDate.HasValue)
            {
                DateTime firstLocalDateTime = Encore.Utilities.Utility.ToLocalTime(firstUsageFileDate.Value, timeZoneOffset.Value);
                DateTime firstAdjustedTime = firstLocalDateTime.AddHours(-startOfDayHour.Value);
                firstUsageFileDate = firstAdjustedTime.Date;
            }

            if (usage.Count > 0)
            {
                float compliantDays = 0;
                // Starts at zero only when there is usage; the out parameter must be assigned on
                // every path before return.
                totalDays = 0;

                int? value = 0;
                lastUsageFileDate = (from u in usage select u.Key).Last();

                bool wholeWindowCounted = false;

                // When the first usage date differs from the first kept key, older records exist
                // beyond the window, so the denominator becomes the whole window rather than the
                // days actually looped.
                if (firstUsageFileDate != (from u in usage select u.Key).First())
                {
                    // Measures the span of a full window, so this is always maximumUsageDays, e.g.
                    // 30 for a 30-day setting; the day count then stays fixed instead of growing
                    // one per looped day.
                    TimeSpan? tempTotalDays = (lastUsageFileDate - (lastUsageFileDate.Value.AddDays(-maximumUsageDays))).Value;
                    {
                        if (totalDays != null)
                           totalDays += tempTotalDays.Value.Days;
                        wholeWindowCounted = true;
                    }
                }

                for (DateTime date = (from u in usage select u.Key).First(); date <= lastUsageFileDate; date = date.AddDays(1))
                {
                    if (usage.ContainsKey(date))
                    {
                        float v = usage[date];

                        if (v >= minimumUsageHours * SECONDSPERHOUR) compliantDays++;
                    }

                    // With the full-window count set above, the loop must not add to totalDays
                    // again; otherwise each day would be counted twice.
                    if (!wholeWindowCounted)
                    {
                        totalDays++;
                    }
                }

                // Guards against division by zero; with no counted days the score stays 0, not
                // null.
                if (totalDays > 0)
                {
                    // Example: 24 compliant days out of 30 counted gives 80; midpoints round away
                    // from zero, so 12.5 becomes 13.
                    value = (int)Math.Round((double)((compliantDays / (float)totalDays) * 100), MidpointRounding.AwayFromZero);
                }

                return value;
            }

            // Empty usage sets both the out day count and the result to null, so the saved score
            // and day count are both null.
            return totalDays = null;
        }
    }
}
