#define CODE_ANALYSIS

namespace Encore.BL.DataParsing
{
    using Encore.DataContainers;
    using Encore.DI;
    using Encore.Exception;
    using Encore.Features;
    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.PSTD;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyParsing.Main;
    using Zentevik.Obtedex.TherapySummarization.Main;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using Encore.DAL.Interface;
    using Encore.DAL.Interface.PatientTherapyData;
    
    public static class SummarizedTherapyDataRetriever
    {
        #region Public Methods

        public static PatientSummarizedTherapyData GetPSTD(int patientID, int interactionID)
        {
            PatientSummarizedTherapyData pstd = null;

            try
            {
                // Read the hex binary blob from the database
                PatientTherapyDeviceDataRaw ptd;
                // The data access implementation is resolved by name from the DI container. An
                // unknown name or wrong type fails at runtime and is wrapped by the catch below.
                IPTDDataAccess ptdDataAccess = (IPTDDataAccess)DIContext.GetObject("PTDDataAccess");
                bool status = ptdDataAccess.LoadByInteractionID(interactionID, out ptd);
                
                if (!status)
                {
                    throw new EncoreNetException("Unable to retrieve Patient Therapy Data for Interaction ID : " + interactionID);
                }

                // Process the raw therapy data byte arrays into native objects
                PatientTherapyDeviceData processedPTD = DataStore.ProcessPatientTherapyDeviceDataRaw(ptd);

                // Now summarize the PTD session data into the PSTD object
                PatientFacade patientInfo = PatientFacade.Factory();
                var timeZone = patientInfo.GetPatientTimeZone(patientID);
                var startOfDayHour = patientInfo.GetPatientStartOfDayHour(patientID);
                // The summary is built from this single interaction's data using the patient's
                // zone and start-of-day hour. A status other than Success throws instead of
                // returning a partial PSTD.
                var summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZone.TimeZoneOffset, startOfDayHour, processedPTD);
                if (summarizationReturnStatus.Status != PTDSummarizationStatus.Success)
                {
                    throw new EncoreNetException("Unable to summarize Patient Therapy Data for Interaction ID : " + interactionID);  
                }

                pstd = summarizationReturnStatus.PSTD;
            }
            catch (System.Exception ex)
            {
                // Every failure is rethrown, wrapped together with the inner exception, including
                // the EncoreNetExceptions thrown above. So callers see two layers for those.
                throw new EncoreNetException("SummarizedTherapyDataRetriever:GetPSTD - System.Exception Caught", ex, MethodBase.GetCurrentMethod().DeclaringType);
            }
            
            return pstd;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "returnSuspects")]
        public static PatientSummarizedTherapyData GetPSTD(int patientID, DateTime start, DateTime end, bool returnSuspects = false)
        {
            PatientFacade facade = PatientFacade.Factory();
            EncoreTimeZone timeZone = facade.GetPatientTimeZone(patientID);
            int startOfDayHour = facade.GetPatientStartOfDayHour(patientID);
            return GetPSTD(patientID, start, end, startOfDayHour, timeZone.TimeZoneOffset);
        }

        /// <summary>
        /// It's possible for the PSTD object to contain way more data than is requested.
        /// This method returns just the data for the requested time span.
        /// </summary>
        public static PatientSummarizedTherapyData GetPSTD(int patientID, DateTime start, DateTime end, int startOfDayHour, double tzOffset)
        {
            PatientSummarizedTherapyData pstd = null;
            IList<DownloadDateRange> downloadRanges = null; 

            try
            {
                IPSTDDataAccess pstdDataAccess = (IPSTDDataAccess)DIContext.GetObject("PSTDDataAccess");
                // Loading yields both the stored summary and the download ranges that touched the
                // period. Both are filled before the checks below use them.
                bool loadSuccess = pstdDataAccess.LoadByDateRange(patientID, start, end, startOfDayHour, tzOffset, ref pstd, ref downloadRanges, false);
                
                if (!loadSuccess)
                {
                    throw new EncoreNetException("Unable to populate PSTD by date range. Patient ID : " + patientID + " Start Date : " + start.ToString() + " End Date : " + end.ToString() );
                }

                bool resummaryRequired = false;

                // A true value of resummaryRequired in this method means the stored summary
                // is not enough and the raw device data must be reloaded and summarized again.
                // Each check below only ever sets it to true and then breaks out of its loops.
                if (pstd.SummarizedDays.Count > 0 && downloadRanges.Count > 0)
                {
                    foreach (DownloadDateRange downloadRange in downloadRanges)
                    {
                        //Check - if a download does not result in summary days for all the days during the download nightly summarization will come in and do a full resummary.
                        DateTime downloadRangeTherapyDayStart = Utility.GetTherapyDay(startOfDayHour, downloadRange.StartDate.ToLocalTime(tzOffset));
                        // Both ends of the download range are turned into therapy days in the
                        // patient's local time, the same units as start, end and the
                        // SummarizedDays keys. The day-by-day walk below relies on matching those
                        // keys exactly.
                        DateTime downloadRangeTherapyDayEnd = Utility.GetTherapyDay(startOfDayHour, downloadRange.EndDate.ToLocalTime(tzOffset));

                        for (DateTime iterationDate = downloadRangeTherapyDayStart; iterationDate <= downloadRangeTherapyDayEnd; iterationDate = iterationDate.AddDays(1))
                        {
                            //is our iteration date within the requested time span (e.g. the one the user is asking for).
                            if (iterationDate >= start && iterationDate <= end)
                            {
                                //if the day from our range is in the summary days - we are good.
                                SummarizedDay day;
                                // A download day inside the requested period that has no
                                // summarized day calls for a re-summary.
                                if (pstd.SummarizedDays.TryGetValue(iterationDate, out day) == false)
                                {
                                    resummaryRequired = true;
                                    break;
                                }
                            }
                        }
                       
                        if (resummaryRequired)
                        {
                            break;
                        }
                    }

                    if (resummaryRequired == false)
                    {
                        foreach (SummarizedDay day in pstd.SummarizedDays.Values)
                        {
                            foreach (DaySessionInfo daySessionInfo in day.IntersectingSessions.Values)
                            {
                                //Check - if every session in the summary day shows up in SummarizedSessions collection - then re-summary isn't required
                                //this little check makes sure suspect data return to the UI
                                if (pstd.SummarizedSessions.Values.FirstOrDefault(s => s.Information.SessionID == daySessionInfo.SessionInfo.SessionID) == null)
                                {
                                    resummaryRequired = true;
                                    break;
                                }

                                //Check - if the session is a type that requires a prescription, make sure we have one.
                                if (daySessionInfo.SessionInfo.Prescription == null || daySessionInfo.SessionInfo.Prescription.Count == 0)
                                {
                                    // Only the therapy-type sources listed here may lack a
                                    // prescription. Any other source with no prescription calls
                                    // for a re-summary. The same list appears again for
                                    // SummarizedSessions below, so both lists must be changed
                                    // together.
                                    switch (daySessionInfo.SessionInfo.DataSource)
                                    {
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Auto:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.BiLevel:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.CPAP:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy_FG:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy_FG_CO2:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Auto_X200:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.CPAP_X200:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.BiLevel_X200:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.EncoreAuto:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.EncoreAuto_X200:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Manual_BiLevel_Ramp:
                                        case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Manual_BiLevel_No_Ramp:
                                            break;
                                        default:
                                            resummaryRequired = true;
                                            break;
                                    }

                                    if (resummaryRequired)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (resummaryRequired)
                            {
                                break;
                            }
                        }
                    }
                }
                //This was added due to cases where low data causes the unit to modify the therapy prescription rather
                //than produce a summarized day - see bug #8992 for more info. A longer term answer requires re-writing
                //the summarization code to not summarize sessions not associated with a summarized day or to just drop
                //those summarized sessions. In either case the normal data retrieval methods would never return that data.
                else if (downloadRanges.Count > 0 && pstd.SummarizedDays.Count == 0)
                {
                    resummaryRequired = true;
                }
                // This runs when the day checks found nothing. It also runs when there are no
                // download ranges, so a PSTD can still be re-summarized because one of its
                // sessions lacks a prescription.
                if (resummaryRequired == false)
                {
                    foreach (SummarizedSession session in pstd.SummarizedSessions.Values)
                    {
                        //Check - if the session is a type that requires a prescription, make sure we have one.
                        if (session.Information.Prescription == null || session.Information.Prescription.Count == 0)
                        {
                            switch (session.Information.DataSource)
                            {
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Auto:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.BiLevel:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.CPAP:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy_FG:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Therapy_FG_CO2:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Auto_X200:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.CPAP_X200:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.BiLevel_X200:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.EncoreAuto:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.EncoreAuto_X200:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Manual_BiLevel_Ramp:
                                case Zentevik.Obtedex.TherapyDataContainers.Base.DeviceDataSource.Manual_BiLevel_No_Ramp:
                                    break;
                                default:
                                    resummaryRequired = true;
                                    break;
                            }
                            
                            if (resummaryRequired)
                            {
                                break;
                            }
                        }
                    }
                }

                // This stays empty unless a re-summary is needed, so the block below is skipped
                // and the loaded pstd is returned as it is, with suspect data still in it.
                IList<PatientTherapyDeviceDataRaw> rawPtds = new List<PatientTherapyDeviceDataRaw>();

                if (resummaryRequired)
                {
                    IPTDDataAccess ptdDataAccess = (IPTDDataAccess)DIContext.GetObject("PTDDataAccess");
                    // The raw load uses the caller's start and end as given, with no therapy-day
                    // or time zone conversion applied here.
                    ptdDataAccess.LoadByTimeSpan(patientID, start, end, ref rawPtds);
                }

                if (rawPtds.Count > 0)
                {
                    var processedPtds = DataStore.ProcessPatientTherapyDeviceDataRaws(rawPtds);

                    if (processedPtds.Count > 0)
                    {
                        //// Now summarize the PTD session data into the PSTD object
                        //This overwrites everything that happened during a load by date range.
                       pstd = new PatientSummarizedTherapyData();

                        // A status other than Success throws, so nothing is trimmed, saved or
                        // returned from a partial summary.
                        var summarizationReturnStatus = TherapyDataSummarization.Summarize(tzOffset, startOfDayHour, processedPtds);
                        if (summarizationReturnStatus.Status != PTDSummarizationStatus.Success)
                        {
                            throw new EncoreNetException("Unable to summarize Patient Therapy Data for patient ID : " + patientID);
                        }
                        pstd = summarizationReturnStatus.PSTD;
                        
                        // Raw data loaded by time span can reach past the request, so days and
                        // sessions outside it are dropped before the save. This keeps stored
                        // summaries outside the request from being overwritten.
                        RemoveDataOutsideRequestPeriod(start, end, startOfDayHour, pstd);

                        //Some days will have been summarized because of sessions in summarized sessions but sessions in previous days now there is no need to re-summarize.
                        SortedList<DateTime, HealthStats> summarizedPeriodHealthStats = new SortedList<DateTime, HealthStats>();

                        // Health stats are built only from the trimmed days, so the save writes
                        // stats for exactly the days being saved.
                        SummarizedTherapyDataMerger.IncorporateHealthStatsFromSummarizedDays(summarizedPeriodHealthStats, pstd.SummarizedDays);

                        // The save happens before suspects are removed, so suspect days and
                        // sessions are stored but not returned to the caller.
                        pstdDataAccess.Save(patientID, pstd, summarizedPeriodHealthStats);

                        // Now that the data is stored in the database, remove the suspects. 
                        RemoveSuspectInteractionData(ref pstd);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new EncoreNetException("SummarizedTherapyDataRetriever:GetPSTD - System.Exception Caught", ex, MethodBase.GetCurrentMethod().DeclaringType);
            }

            return pstd;
        }

        private static void RemoveSuspectInteractionData(ref PatientSummarizedTherapyData existingPSTD)
        {
            // Keys are copied into lists first, because removing items from a dictionary while
            // enumerating it throws.
            var suspectKeysToRemoveSessions = (from pair in existingPSTD.SummarizedSessions where pair.Value.Suspect select pair.Key).ToList();
            var suspectKeysToRemoveDays = (from pair in existingPSTD.SummarizedDays where pair.Value.Suspect select pair.Key).ToList();

            foreach (var suspects in suspectKeysToRemoveSessions)
            {
                existingPSTD.SummarizedSessions.Remove(suspects);
            }

            foreach (var suspects in suspectKeysToRemoveDays)
            {
                existingPSTD.SummarizedDays.Remove(suspects);
            }
        }

        public static PatientSummarizedTherapyData GetPSTDByTimeSpanUTC(int patientID, DateTime start, DateTime end)
        {
            // Sort out this crazy timezone / UTC / local time mess
            DateTime first = start;
            DateTime last = end;

            PatientFacade patientInfo = PatientFacade.Factory();
            var timeZone = patientInfo.GetPatientTimeZone(patientID);
            var startOfDayHour = patientInfo.GetPatientStartOfDayHour(patientID);

            // UTC instants become therapy days in the patient's local time. For example, with a
            // start-of-day hour of 12, a local time of 03:00 on the 5th falls in the therapy day
            // of the 4th.
            first = Utility.GetTherapyDay(startOfDayHour, start.ToLocalTime(timeZone.TimeZoneOffset));
            last = Utility.GetTherapyDay(startOfDayHour, end.ToLocalTime(timeZone.TimeZoneOffset));

            return GetPSTD(patientID, first, last, startOfDayHour, timeZone.TimeZoneOffset);
        }

        public static Best30in90ReturnCode FindBest30in90DaysCompliance(int patientId, DateTime startLookDate,
            DateTime endLookDate, ref Nullable<DateTime> foundRangeStart, ref Nullable<DateTime> foundRangeEnd,
            ref float compliancePercent, bool reportComplianceByBlowerTime)
        {

            Best30in90DaysComplianceDateRange dateRangeObject = new Best30in90DaysComplianceDateRange(patientId, startLookDate, endLookDate, reportComplianceByBlowerTime);

            var returnCode = dateRangeObject.FindBest30in90DaysCompliance(ref foundRangeStart, ref foundRangeEnd, ref compliancePercent);
            return returnCode;
        }

        // used for determining if we need to present HealthStatus information on download
        public static SortedList<DateTime, HealthStats> GetHealthStatsForDownload(int patientID, DateTime downloadStart, DateTime downloadEnd, int additionalDays)
        {
            IPSTDDataAccess healthStatsDataAccess = (IPSTDDataAccess)DIContext.GetObject("PSTDDataAccess");
           
            SortedList<DateTime, HealthStats> dateHealthStats = new SortedList<DateTime, HealthStats>();

            DateTime startDate = DateTime.MinValue;
            DateTime endTime = DateTime.MinValue;
            
            bool useTherapyDay = true;

            // If either download date is MinValue, an empty list is returned without touching the
            // database.
            if (downloadStart != DateTime.MinValue && downloadEnd != DateTime.MinValue)
            {
                // The data access layer widens the download span by additionalDays and returns
                // therapy-day end points. The useTherapyDay flag it returns is not used here.
                healthStatsDataAccess.GetTherapyDayEndPoints(patientID, downloadStart, downloadEnd, additionalDays, out startDate, out endTime, out useTherapyDay);

                // useTherapyDay is unused for now, but would allow us to control whether we need to use the the ChartDatasetTherapyAccess
                // methods or not. If we were to only get therapy days, they would fit right into it since it's boundaries based.

                dateHealthStats = GetHealthStatsForDateRange(patientID, startDate, endTime);
            }

            return dateHealthStats;
        }

        public static SortedList<DateTime, HealthStats> GetHealthStatsForDateRange(int patientID, DateTime startDate, DateTime endDate)
        {
            IPSTDDataAccess healthStatsDataAccess = (IPSTDDataAccess)DIContext.GetObject("PSTDDataAccess");

            SortedList<DateTime, HealthStats> dateHealthStats = new SortedList<DateTime, HealthStats>();
            
            if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
            {
                HashSet<DateTime> datesNeedingRecalc = new HashSet<DateTime>();

                // Stored stats come back as they are. Dates whose stats are stale are reported in
                // datesNeedingRecalc.
                dateHealthStats = healthStatsDataAccess.GetHealthStatsForDateRange(patientID, startDate, endDate, out datesNeedingRecalc);
                    
                if (datesNeedingRecalc.Count > 0)
                {
                    // Start at the opposite extremes so that the first date sets both bounds. One
                    // re-summary covers the whole span from the earliest to the latest stale date,
                    // which may also include dates that were not stale.
                    DateTime firstRecalcDay = DateTime.MaxValue;
                    DateTime lastRecalcDay = DateTime.MinValue;

                    foreach (DateTime recalcDate in datesNeedingRecalc)
                    {
                        if (recalcDate > lastRecalcDay)
                        {
                            lastRecalcDay = recalcDate;
                        }

                        if (recalcDate < firstRecalcDay)
                        {
                            firstRecalcDay = recalcDate;
                        }
                    }

                    // This overload looks up the patient's time zone and start-of-day hour, and
                    // re-summarizes and saves if the stored data is incomplete.
                    PatientSummarizedTherapyData pst = GetPSTD(patientID, firstRecalcDay, lastRecalcDay, false);

                    foreach (SummarizedDay day in pst.SummarizedDays.Values)
                    {
                        // Stats the data layer returned for days that were not stale are kept. Stale
                        // days and days it lacked are filled in from the new summary.
                        if (!dateHealthStats.ContainsKey(day.Day) || datesNeedingRecalc.Contains(day.Day))
                        {
                           HealthStats stats = SummarizedTherapyDataMerger.GetHealthStatsForDay(day);
                           dateHealthStats[day.Day] = stats;
                        }
                    }
                }
            }

            return dateHealthStats;
        }

        public static SortedList<DateTime, float> GetUsageForPatient(int patientId, int maximumUsageDays, bool useBlowerTime)
        {
             var sortedListToFind = new SortedList<DateTime, float>();

             IPSTDDataAccess healthStatsDataAccess = (IPSTDDataAccess)DIContext.GetObject("PSTDDataAccess");

            DateTime lastUsageDate = healthStatsDataAccess.GetLastDayOfUsage(patientId);

            if (lastUsageDate != DateTime.MinValue)
            {
                // The window includes both ends. For example, with maximumUsageDays of 30 and a
                // last usage day of the 30th, the window runs from the 1st to the 30th.
                DateTime earliestDate = lastUsageDate.AddDays(-(maximumUsageDays - 1));
                SortedList<DateTime, HealthStats> dateHealthStats = GetHealthStatsForDateRange(patientId, earliestDate, lastUsageDate);

                foreach (HealthStats stats in dateHealthStats.Values)
                {
                    if (useBlowerTime)
                    {
                        // Blower time and mask-on time are separate statistics. The flag picks one
                        // of them for every day.
                        sortedListToFind.Add(stats.Date, stats.GetStatistic(HealthNotificationStatistics.MaskOnBlowerSessionDuration));
                    }
                    else
                    {
                        sortedListToFind.Add(stats.Date, stats.GetStatistic(HealthNotificationStatistics.MaskOnDuration));
                    }
                }
            }

            return sortedListToFind;
        }

        public static bool FindCMSCompliancePeriod(int patientId, ref Nullable<DateTime> start, ref Nullable<DateTime> end, out bool usage)
        {
            Nullable<DateTime> firstComplianceDate = null;
            Nullable<DateTime> lastComplianceDate = null;
            Nullable<DateTime> earliestUsable = null;
            Nullable<DateTime> latestUsable = null;
            usage = false;
            bool retVal = false;
            start = null;
            end = null;
            
            // The argument order differs from the parameter names. earliestUsable and latestUsable
            // receive the compliance (possession) bounds, while firstComplianceDate and
            // lastComplianceDate receive the usage dates.
            if (FindCompliancePeriod(patientId, ref earliestUsable, ref latestUsable, ref firstComplianceDate, ref lastComplianceDate, out usage))
            {
                start = firstComplianceDate;
                retVal = true;

                //End of compliance period should be the earliest of the following 3 items:
                // 1) 89 days from the start
                // 2) Today
                // 3) Last compliance day from the patient therapy profile data. 

                //This will always be a therapy day since the profile data in ChartDatasetTherapy only has therapy day values.
                PatientFacade patientFacade = PatientFacade.Factory();
                // This method converts the dates to therapy-day local time itself, so "today" must
                // be converted the same way before it is compared with them.
                int startOfDayHour = patientFacade.GetPatientStartOfDayHour(patientId);
                TimeSpan offset = TimeSpan.FromHours(startOfDayHour);
                var timeZone = OfficeFacade.Factory();
                double tzOffset = timeZone.GetTzOffsetByPatient(patientId).TimeZoneOffset;

                // Day 89 after the start, counted inclusively, gives a 90-day compliance window.
                DateTime _89days = (DateTime)(firstComplianceDate + TimeSpan.FromDays(89));
                DateTime todayLocal = DateTime.UtcNow;
                // Current UTC is shifted back by the start-of-day hour and forward by the zone
                // offset. For example, 10:00 UTC with a start hour of 12 and an offset of -5 gives
                // 10 - 12 - 5 = 17:00 on the previous day.
                todayLocal = (todayLocal - offset) + TimeSpan.FromHours(tzOffset);
                
                DateTime da89OrNow = _89days > todayLocal ? todayLocal : _89days;

                // The end is the earliest of day 89, today, and one more bound. When there is
                // usage, that bound is latestUsable, which holds the possession end. Otherwise it
                // is lastComplianceDate, which holds the last usage date.
                DateTime finalDate = usage == true ? (latestUsable.HasValue && da89OrNow > latestUsable.Value ? latestUsable.Value : da89OrNow) : (lastComplianceDate.HasValue && da89OrNow > lastComplianceDate.Value ? lastComplianceDate.Value : da89OrNow);
                
                end = finalDate;
            }

            return retVal;
        }

        public static void UpdateBest30in90DaysCompliance(int patientID, bool reportComplianceByBlowerTime)
        {
            Nullable<DateTime> complianceYearStart = null;
            Nullable<DateTime> complianceYearEnd = null;
            bool usage = false;
            if (FindCMSCompliancePeriod(patientID, ref complianceYearStart, ref complianceYearEnd, out usage))
            {
                Nullable<DateTime> bestStart = null;
                Nullable<DateTime> bestEnd = null;
                float bestCompliancePercent = 0;
                if (usage)
                {
                    FindBest30in90DaysCompliance(patientID, (DateTime)complianceYearStart, (DateTime)complianceYearEnd,
                        ref bestStart, ref bestEnd, ref bestCompliancePercent, reportComplianceByBlowerTime);
                    
                    // Dates before the SQL minimum cannot be stored, so such results, or no result
                    // at all, are not saved.
                    if (bestStart != null && bestStart >= Utility.MinSqlDateTime && bestEnd != null && bestEnd >= Utility.MinSqlDateTime)
                    {
                        IPatientTherapyDataDataAccess ptdDataAccess = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
                        ptdDataAccess.UpdateBest30DayPeriod(patientID, (DateTime)bestStart, (DateTime)bestEnd, bestCompliancePercent);
                    }
                }
            }

            Nullable<DateTime> earliestUsable = null;
            Nullable<DateTime> latestUsable = null;
            Nullable<DateTime> firstComplianceDate = null;
            Nullable<DateTime> lastComplianceDate = null;
            bool cmsUsage = false;
            
            // This runs even when no CMS period was found. In that case complianceYearStart is
            // still null when it is passed to the range check below.
            FindCompliancePeriod(patientID, ref earliestUsable, ref latestUsable, ref firstComplianceDate, ref lastComplianceDate, out cmsUsage);

            //Found a 90 range and it's time to create the CMS notification! (CMS-only notification)
            if ( SummarizedTherapyDataMerger.IsCMSComplianceRangeComplete( complianceYearStart, lastComplianceDate ) )
            {
                var notification = (Encore.BL.Interface.Notification.INotifications)DIContext.GetObject("Notifications");
                notification.SetCMSAchievedNotificationRequiredFlag(patientID);
            }
        }

        public static bool FindCompliancePeriod(int patientId, ref Nullable<DateTime> firstComplianceDate, ref Nullable<DateTime> lastComplianceDate,
            ref Nullable<DateTime> beginPossesionInclusive, ref Nullable<DateTime> endPossesionInclusive, out bool usage)
        {
            bool retVal = false;
            usage = false;
            Nullable<DateTime> firstComplianceDateWithUsage = null;
            Nullable<DateTime> lastComplianceDateWithUsage = null;
            Nullable<DateTime> firstUsageDate = null;
            Nullable<DateTime> lastUsageDate = null;
            Nullable<DateTime> possessionStart = null;
            Nullable<DateTime> possessionEnd = null;
            beginPossesionInclusive = null;
            endPossesionInclusive = null;
            firstComplianceDate = null;
            lastComplianceDate = null;
           
            IPatientTherapyDataDataAccess patientTherapyDataAccess = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
            patientTherapyDataAccess.GetPatientTherapyDataEndPoints(patientId, out firstComplianceDateWithUsage,
                out lastComplianceDateWithUsage, out firstUsageDate, out lastUsageDate);

            // Possession starts at the earlier of first usage and first compliance-with-usage. If
            // first usage is null, it stays null, even when a compliance date exists.
            possessionStart = firstUsageDate;
            if (firstComplianceDateWithUsage != null)
            {
                if (firstUsageDate != null && firstComplianceDateWithUsage < firstUsageDate)
                {
                    {
                        possessionStart = firstComplianceDateWithUsage;
                    }
                }
            }

            // Possession ends at the later of the last compliance date and the last usage. It is
            // only extended when a start was found.
            possessionEnd = lastComplianceDateWithUsage;
            if (possessionStart != null)
            {
                if (lastComplianceDateWithUsage != null)
                {
                    if (lastUsageDate != null && lastUsageDate > lastComplianceDateWithUsage)
                    {
                        possessionEnd = lastUsageDate;
                    }
                }
            }

            // The out dates that carry this name actually hold usage dates, not the compliance
            // dates.
            firstComplianceDate = firstUsageDate;
            lastComplianceDate = lastUsageDate;

            if (firstComplianceDate != null)
            {
                usage = true;
            }

            int startOfDayHour = PatientFacade.Factory().GetPatientStartOfDayHour(patientId);
            TimeSpan offset = TimeSpan.FromHours(startOfDayHour);
            var timeZone = OfficeFacade.Factory();
            double tzOffset = timeZone.GetTzOffsetByPatient(patientId).TimeZoneOffset;

            //This method is always called with an emphasis on switching the dates to local time so for back end logic the dates are always in therapy day, local time
            firstComplianceDate = firstComplianceDate - offset + TimeSpan.FromHours(tzOffset);
            lastComplianceDate = lastComplianceDate - offset + TimeSpan.FromHours(tzOffset);

            // Success needs both possession ends. The usage flag is set independently of that, so
            // usage can be true while the method returns false.
            if (possessionStart != null && possessionEnd != null)
            {
                retVal = true;

                //This is the available from the profile data
                //This is the portion of the result set that should be used for the beginning of the 90-day window.
                beginPossesionInclusive = possessionStart;
                endPossesionInclusive = possessionEnd;

                //This will always be a therapy day since the profile data in ChartDatasetTherapy only has therapy day values.
                beginPossesionInclusive = beginPossesionInclusive - offset + TimeSpan.FromHours(tzOffset);
                endPossesionInclusive = endPossesionInclusive - offset + TimeSpan.FromHours(tzOffset);
            }

            return retVal;
        }

        public static PatientTherapyDeviceData ProcessReferralPatientData(
            byte[] data,
            int startoftheDayHour,
            double tzOffset,
            out PatientSummarizedTherapyData pstd)
        {
            // If the parsed log is not a UDF download, the cast gives null and conversion receives
            // null.
            var udfRawData = TherapyDataParsing.ParseUDFDeviceLog(data) as Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFDownload;
            var deviceData = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(udfRawData).PTD;
            TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(deviceData);

            // Validate the therapy device data.
            var validationResults = TherapyDataValidation.ValidateTherapyDeviceData(deviceData);
            // Results that are not valid but have no Error-tagged entries, for example only
            // warnings, are still summarized. Only an error-level entry stops summarization and
            // sets pstd to null. The device data is returned in both cases.
            if (validationResults.IsValid || validationResults.Count(e => e.Tag == ParserValidationResultSeverity.Error.ToString()) == 0)
            {
                var result = TherapyDataSummarization.Summarize(
                    tzOffset,
                    startoftheDayHour,
                    deviceData);

                pstd = result.PSTD;
            }
            else
            {
                pstd = null;
            }

            return deviceData;
        }

        #endregion

        #region Private Methods

        private static void RemoveDataOutsideRequestPeriod(DateTime start, DateTime end, int startOfDayHour, PatientSummarizedTherapyData pstd)
        {
            // Both loops walk backwards by index, so that removing an item does not shift the
            // entries not yet visited.
            for (int i = pstd.SummarizedDays.Count - 1; i >= 0; i--)
            {
                // Day keys are therapy-day dates, and both ends are inclusive.
                if (pstd.SummarizedDays.Values[i].Day > end || pstd.SummarizedDays.Values[i].Day < start)
                {
                    pstd.RemoveSummarizedDay(pstd.SummarizedDays.Values[i].Day);
                }
            }

            for (int j = pstd.SummarizedSessions.Count - 1; j >= 0; j--)
            {
                // A session is kept if it overlaps the therapy days from start through end, each
                // beginning at the start-of-day hour. For example, with an end of the 5th and a
                // start-of-day hour of 12, a session starting at 02:00 on the 6th is kept, and one
                // starting at 12:00 on the 6th is dropped.
                if (pstd.SummarizedSessions.Values[j].Information.StartTime >= end.Date.AddDays(1).AddHours(startOfDayHour) || pstd.SummarizedSessions.Values[j].Information.EndTime <= start.Date.AddHours(startOfDayHour))
                {
                    pstd.RemoveSummarizedSession(pstd.SummarizedSessions.Values[j].Information.StartTime);
                }
            }
        }

        #endregion
    }
}
