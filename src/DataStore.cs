using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

using Encore.Logger;
using Encore.DAL.Interface;
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using Encore.SqlServer.Contract;
using Encore.DI;
using Encore.BL.PrescriptionConversion;

using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyParsing.Main;
using PTD = Zentevik.Obtedex.TherapyDataContainers.PTD;

using Zentevik.Obtedex.TherapySummarization.Main;
using PSTD = Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.Exception;

using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.DAL.Publisher;
using Encore.DAL.Publisher.Events;
using Encore.Features;
using Encore.DataContainers.Prescription;
using Encore.BL.Validation.Interface;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Communications;
using Encore.DataContainers.People;
using Encore.PatientDeviceMessage.Contract;
using Encore.BL.Interface.Notification;
using Encore.BL.Interface.Prescription;
using Encore.BL.Infrastructure;

namespace Encore.BL.DataParsing
{
    using Exception = System.Exception;
    using MediaController = Encore.MediaController.Common;

    /// <summary>
    /// Contains business logic that deals with storing and retrieving therapy data
    /// from the database
    /// Note that __PTD__ stands for "patient therapy device" data
    /// </summary>
    public static class DataStore
    {
        /// <summary>
        /// Resolved from the DI container once, when the class is first initialized, and shared by
        /// every caller; only PublishTherapyDataReceived uses it, to turn a patient id into the
        /// patient's GUID. Because this is a static field initializer, a failure here surfaces as a
        /// TypeInitializationException on the first use of DataStore rather than as a
        /// DataAccessException.
        /// </summary>
        static IPatientDataAccess _patientDataAccess = (IPatientDataAccess)(DIContext.GetObject("PatientDataAccess"));

        /// <summary>
        /// One publisher instance shared by all calls; PublishTherapyDataReceived sends a
        /// TherapyDataReceivedEvent through it after InsertTherapyDeviceData has stored a download.
        /// </summary>
        static IEventPublisher _publisher = new FrameworkEventPublisher();

        /// <summary>
        /// Gets the timezone offset and start of day hour.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="patientStartOfDayHour">The patient start of day hour.</param>
        /// <param name="timeZoneOffset">The time zone offset.</param>
        /// <exception cref="Encore.Exception.DataAccessException">
        /// Unable to get patient start of day hour and timezoneoffset for patient
        /// </exception>
        private static void GetTimeZoneOffsetAndSODHForPatient(int patientID, out int patientStartOfDayHour, out double timeZoneOffset)
        {
            // Every path that summarizes therapy data calls this first, because Summarize needs
            // both values. If either facade call fails for any reason, the exception is replaced
            // by a DataAccessException naming the patient; the original exception is not attached,
            // so the log shows only this message. The out values are assigned only when both calls
            // succeed, which is why the method throws instead of returning a flag.
            try
            {
                // The patient's start-of-day hour; it is passed unchanged to every Summarize call
                // and to the quick and usage score calculation.
                patientStartOfDayHour = PatientFacade.Factory().GetPatientStartOfDayHour(patientID);
                // The offset comes from the office record tied to the patient, not from the
                // device; InsertTherapyDeviceData also uses it to turn the last session time into
                // UTC before comparing it with the stored prescription.
                timeZoneOffset = OfficeFacade.Factory().GetTzOffsetByPatient(patientID).TimeZoneOffset;
            }
            catch (Exception)
            {
                throw new Encore.Exception.DataAccessException("Unable to get patient start of day hour and timezoneoffset for patient: " + patientID);
            }
        }

        /// <summary>
        /// Cached instance behind TherapyDeviceDataAccess; null until the first property read, then
        /// kept for the life of the process and shared by all callers.
        /// </summary>
        static ITherapyDeviceDataAccess _therapyDataDataAccess = null;
        private static ITherapyDeviceDataAccess TherapyDeviceDataAccess
        {
            get
            {
                try
                {
                    // Resolved from the DI container only on the first read, and later reads
                    // return the same instance. A failed resolution or cast leaves the field null,
                    // so the next read tries again.
                    if (_therapyDataDataAccess == null)
                    {
                        _therapyDataDataAccess = (ITherapyDeviceDataAccess)DIContext.GetObject("TherapyDeviceDataAccess");
                    }
                    return _therapyDataDataAccess;
                }
                catch (Exception ex)
                {
                    // Any failure, including an invalid cast of the resolved object, is reported
                    // as a DataAccessException that keeps the original as its inner exception.
                    throw new Encore.Exception.DataAccessException("DataStore:: could not connect to database", ex);
                }
            }
        }   


        /// <summary>
        /// Cached instance behind PTDDataAccess, resolved lazily in the same way as the
        /// therapy-device data access above and shared by all callers.
        /// </summary>
        static IPTDDataAccess _ptdDataAccess = null;
        private static IPTDDataAccess PTDDataAccess
        {
            get
            {
                try
                {
                    if (_ptdDataAccess == null)
                    {
                        _ptdDataAccess = (IPTDDataAccess)DIContext.GetObject("PTDDataAccess");
                    }
                    return _ptdDataAccess;
                }
                catch (Exception ex)
                {
                    throw new Encore.Exception.DataAccessException("DataStore:: could not connect to database", ex);
                }
            }
        }   

        /// <summary>
        /// Unlike the two cached properties above, the getter below assigns this field on every
        /// read, so the field only holds the instance from the latest resolution.
        /// </summary>
        static IPatientTherapyDataDataAccess _patientTherapyDataDataAccess = null;
        private static IPatientTherapyDataDataAccess PatientTherapyDataDataAccess
        {
            get
            {
                try
                {
                    // Asks the DI container on each access; whether that yields a new object or a
                    // shared one depends on how the container registers the name.
                    _patientTherapyDataDataAccess = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
                }
                catch (Exception ex)
                {
                    throw new Encore.Exception.DataAccessException("DataStore:; could not connect to database", ex);
                }
                // Reached only when resolution succeeded; a failure has already been turned into a
                // DataAccessException.
                return _patientTherapyDataDataAccess;
            }
        }

        /// <summary>
        /// Resolved on every read exactly like PatientTherapyDataDataAccess; RecalculatePTDs reads
        /// this property several times in one run, each time going through the container.
        /// </summary>
        static IPSTDDataAccess _pstdDataAccess = null;
        private static IPSTDDataAccess PSTDDataAccess
        {
            get
            {
                try
                {
                    _pstdDataAccess = (IPSTDDataAccess)DIContext.GetObject("PSTDDataAccess");
                }
                catch (Exception ex)
                {
                    throw new Encore.Exception.DataAccessException("DataStore:; could not connect to database", ex);
                }
                return _pstdDataAccess;
            }
        }

        #region Methods

        /// <summary>
        /// Gets the company ID of a patient.
        /// </summary>
        /// <param name="pid">The pid.</param>
        /// <returns></returns>
        public static int GetCompanyIDWithPatientId(int pid)
        {
            // Returns -1 when the lookup throws a SystemException, which is logged and swallowed;
            // exceptions not derived from SystemException are not caught and reach the caller.
            // Callers pass the result on as the company id, so a -1 flows into their later
            // data-access calls.
            int companyId = -1;
            try
            {
                companyId = TherapyDeviceDataAccess.GetCompanyIDWithPatientId(pid);
            }
            catch (SystemException ex)
            {
                Log.LogError("DataStore:GetCompanyIDWithPatientId - SystemException Caught", ex, typeof(DataStore));
            }
            return companyId;
        }


        /// <summary>
        /// Reads the interaction record for the id, whose key is the interaction GUID and whose
        /// value is the patient id, converts the patient id to the patient's GUID and publishes
        /// both in one TherapyDataReceivedEvent. InsertTherapyDeviceData calls it only after its
        /// insert has succeeded; no exception is caught here.
        /// </summary>
        public static void PublishTherapyDataReceived(int existingInteractionId)
        {
           KeyValuePair<Guid, int> result = PTDDataAccess.GetInteractionById( existingInteractionId );
           var interactionGuid = result.Key;
            var patientGuid = _patientDataAccess.GetPatientGUIDByID(result.Value);
            TherapyDataReceivedEvent toPublish = new TherapyDataReceivedEvent(interactionGuid, patientGuid);
            _publisher.Publish( toPublish );
        }


        /// <summary>
        /// Inserts a the therapy device data into a database as defined by the passed in
        /// DownloadInfo container.
        /// </summary>
        /// <param name="companyID">The Company ID.</param>
        /// <param name="dl">Data container that holds the therapy device
        /// data to be inserted into the database.</param>
        /// <returns>True if it successfully inserted the therapy device data. If
        /// there is an error then this method returns false.</returns>
        public static bool InsertEDITherapyDeviceData(int companyID, DownloadInfo dl, out bool insertTimeOut)
        {
            // Overload for EDI imports that carry no raw bytes: the stored type is
            // plainTherapyData, which ProcessPatientTherapyDeviceDataRaw later reads back from the
            // stored PTD object instead of reconverting bytes.
            return InsertEDITherapyDeviceData(companyID, dl, out insertTimeOut, null, StoredTherapyDataTypes.plainTherapyData);
        }

        
        /// <summary>
        /// EDI variant of the insert: it summarizes and stores in one data-access call, with no DAL
        /// transaction and no questionnaires, diagnostics, notifications or prescription handling.
        /// insertTimeOut is true when summarization reports FailedTimeout or when the data-access
        /// insert sets it; every other failure returns false with insertTimeOut false. Exceptions
        /// from the time-zone lookup, Summarize and the insert are not caught here.
        /// </summary>
        public static bool InsertEDITherapyDeviceData(int companyID, DownloadInfo dl, out bool insertTimeOut, byte[] rawTherapyData, StoredTherapyDataTypes dataType) 
        {
            bool success = false;
            // A download with no PTD or no session collection stores nothing and returns false,
            // whereas the first InsertXMLTherapyDeviceData overload reports the same situation as
            // success.
            if (dl != null && dl.PTD != null && dl.PTD.Sessions != null)
            {
                PSTD.PatientSummarizedTherapyData pstd = null;
                int patientStartOfDayHour;
                double timeZoneOffset;
                // Throws DataAccessException when the patient's offset or start-of-day hour cannot
                // be read; the exception goes straight to the caller.
                GetTimeZoneOffsetAndSODHForPatient(dl.PatientId, out patientStartOfDayHour, out timeZoneOffset);

                IList<PatientTherapyDeviceData> ptds = new List<PatientTherapyDeviceData>();
                // Loads the patient's stored downloads for the new download's StartRange to
                // EndRange; if that load fails, the new data is neither summarized nor stored and
                // the method returns false without a timeout.
                if (GetPTDsForPatientByDateRange(dl.PatientId, dl.PTD.StartRange, dl.PTD.EndRange, out ptds))
                {
                    // The new download goes in as its own one-item list and the stored downloads
                    // as the second list, so Summarize receives the incoming data separately from
                    // what is already in the database for that range.
                    PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, new List<PatientTherapyDeviceData>() { dl.PTD }, ptds);

                    if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success)
                    {
                        pstd = summarizationReturnStatus.PSTD;
                        // Health statistics are taken from the new summary and handed to the
                        // insert with it, so both are written by the same data-access call.
                        SortedList<DateTime, PSTD.HealthStats> healthStatsHistory = SummarizedTherapyDataMerger.GetHealthStatsFromPSTD(pstd);
                        // The data-access layer sets insertTimeOut here, and success is its return
                        // value.
                        success = TherapyDeviceDataAccess.InsertEDITherapyDeviceData(companyID, dl, pstd, out insertTimeOut, rawTherapyData, dataType, healthStatsHistory);
                    }
                    else
                    {
                        // A summarization timeout is reported through insertTimeOut so the caller
                        // can tell it from a plain failure; both return false and store nothing.
                        if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.FailedTimeout)
                        {
                            insertTimeOut = true;
                            return false;
                        }
                        insertTimeOut = false;
                        return false;
                    }
                }
                else
                {
                    insertTimeOut = false;
                    return false;
                }
            }
            else
            {
                insertTimeOut = false;
            }
            return success;
        }

        /// <summary>
        /// Shared write path for smart-card and device-log uploads. In one DAL transaction it
        /// summarizes the new PTD against the stored PTD of its range, inserts the download and
        /// summary, updates suspect data, recalculates quick and usage scores, raises a
        /// data-received notification for new non-duplicate data, inserts questionnaires and, when
        /// asked, device diagnostics; it commits only if all three insert flags stay true. After
        /// success it publishes a TherapyDataReceivedEvent, handles a newly detected device clear
        /// and, for manual transport with the feature enabled, may save a prescription converted
        /// from the downloaded settings; setDeviceReset reports whether the clear handling ran.
        /// </summary>
        public static bool InsertTherapyDeviceData(int companyID, DownloadInfo dl, bool newDataInsert, bool storeErrorDataAndDeviceDiagnostics, byte[] rawTherapyData, StoredTherapyDataTypes dataType, out bool setDeviceReset)
        {

            // The method's result; it starts true and turns false only when the transaction is
            // rolled back or an exception is caught inside the transactional block.
            bool success = true;
            // Stays true when the download has no PTD or an empty session collection, so a
            // download holding only questionnaires or diagnostics can still commit.
            bool success_pstdInsert = true;
            bool success_questionnairesInsert = true;

            // Resolved only when a data-received notification is generated; the prescription block
            // below reuses this instance, or resolves one itself if it is still null.
            INotifications notifications = null;
            

            // Start at zero so they hold a value even when the lookup throws; in that case the
            // catch below sets success false and the prescription block that reads timeZoneOffset
            // is skipped.
            int patientStartOfDayHour = 0;
            double timeZoneOffset = 0d;
            bool detectedClear = false;
            DateTime? deviceClear = null;
            // Assigned here so every return path sets the out parameter; only the device-clear
            // branch after a successful insert turns it true.
            setDeviceReset = false;

            PSTD.PatientSummarizedTherapyData pstd = null;

            if (dl != null)
            {
                // Validate and convert ids for pt signatures
                dl.CreatedByGuid = GetCurrentUserGuid();

                // Everything between BeginTransaction and the commit decision below shares this
                // transaction; the work after the region marker runs only once that decision has
                // been made and success is still true.
                IDALTransaction dalTransaction = (IDALTransaction)DIContext.GetObject("DALTransaction");
                try
                {
                    // Looked up before BeginTransaction; if it throws, the catch below still calls
                    // RollbackTransaction and the method returns false with nothing written.
                    GetTimeZoneOffsetAndSODHForPatient(dl.PatientId, out patientStartOfDayHour, out timeZoneOffset);

                    // From here on, the PTD insert, suspect-data update, score calculation,
                    // questionnaires and diagnostics all run before the single commit or rollback
                    // decision.
                    dalTransaction.BeginTransaction();
                    // Summarize the therapy data
                    if (dl.PTD != null && dl.PTD.Sessions.Count > 0)
                    {
                        IList<PatientTherapyDeviceData> ptds = new List<PatientTherapyDeviceData>();
                        // Stored downloads for the new download's StartRange to EndRange; a failed
                        // load sets success_pstdInsert false, which forces a rollback below.
                        if (GetPTDsForPatientByDateRange(dl.PatientId, dl.PTD.StartRange, dl.PTD.EndRange, out ptds))
                        {
                            // Same summarization call as the EDI path: the new PTD as a one-item
                            // list and the stored PTD of its range as the second argument. Any
                            // status other than Success, timeout included, only sets
                            // success_pstdInsert false here.
                            PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, new List<PatientTherapyDeviceData>() { dl.PTD }, ptds);

                            if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success)
                            {
                                pstd = summarizationReturnStatus.PSTD;
                                SortedList<DateTime, PSTD.HealthStats> healthStatsHistory = SummarizedTherapyDataMerger.GetHealthStatsFromPSTD(pstd);
                                // Writes the download, its raw bytes with their stored type, the
                                // new summary and the health statistics; false here skips suspect
                                // data, scores and the notification and leads to a rollback.
                                if (TherapyDeviceDataAccess.InsertTherapyDeviceData(companyID, dl, pstd, rawTherapyData, dataType, healthStatsHistory))
                                {
                                    // Records the suspect data that Summarize reported, tied to
                                    // dl.InteractionId; the recalculation path makes the same call
                                    // with a null interaction id.
                                    PSTDDataAccess.UpdateSuspectData(dl.InteractionId, dl.PatientId, companyID, summarizationReturnStatus.SuspectData, pstd);

                                    // Quick and usage scores are recalculated inside the open
                                    // transaction, with the download's transport source and the
                                    // company id; RecalculatePTDs makes the same kind of call only
                                    // after its commit and without the company id.
                                    PatientQuickAndUsageScoreCalculation patientQuickAndUsageScoreCalculation = new PatientQuickAndUsageScoreCalculation();
                                    patientQuickAndUsageScoreCalculation.CalculatePatientQuickAndUsageScores(dl.PatientId, dl.PTD.TransportSource, patientStartOfDayHour, timeZoneOffset, companyID);
                                    // Duplicate data, and calls with newDataInsert false, are
                                    // stored without a data-received notification.
                                    if (!dl.PTD.IsDuplicateData)
                                    {
                                        // Notification of new data on the creation of new therapy data
                                        if (newDataInsert)
              
                                        {
                                            // Resolved here and kept in the outer variable so the
                                            // prescription-modified notification further down can
                                            // reuse the same instance.
                                            notifications = (INotifications)(DIContext.GetObject("Notifications"));                                            
                                            //pass dates
                                            DateTime? deviceDataFirstDate = null;
                                            DateTime? deviceDataLastDate = null;
                                            // The first and last keys of the sorted summarized
                                            // days give the date range passed to the notification.
                                            if (pstd != null && pstd.SummarizedDays != null && pstd.SummarizedDays.Count > 0)
                                            {
                                                deviceDataFirstDate = pstd.SummarizedDays.Keys[0];
                                                deviceDataLastDate = pstd.SummarizedDays.Keys[pstd.SummarizedDays.Keys.Count - 1];
                                            }
                                            // Raised inside the transaction with the DataReceived
                                            // event, an empty text and the transport source; when
                                            // the summary has no summarized days both dates are
                                            // passed as null.
                                            notifications.GenerateNotifications(companyID, dl.PatientId, Encore.DataContainers.NotificationEvent.DataReceived, string.Empty, deviceDataFirstDate, deviceDataLastDate, dl.PTD.TransportSource);
                                        }
                                    }
                                }
                                else
                                {
                                    // The insert returned false: this flag forces
                                    // RollbackTransaction below, so neither the download nor
                                    // anything else written in this transaction is committed.
                                    success_pstdInsert = false;
                                }
                            }
                            else
                            {
                                // Summarization did not return Success; nothing was inserted for
                                // the PTD and the transaction will be rolled back.
                                success_pstdInsert = false;
                            }	
                        }
                        else
                        {
                            // The stored PTD for the range could not be loaded, so the new
                            // download is not summarized or inserted.
                            success_pstdInsert = false;
                        }
                    }

                    // Handle questionnaires
                    if (success_pstdInsert || dl.PatientQuestionnaires != null)
                    {
                        // Runs when the PTD part succeeded or when questionnaires are present, so
                        // after a failed PTD insert questionnaires are still written inside the
                        // transaction, but the run still ends in RollbackTransaction because
                        // success_pstdInsert is false. An unmapped questionnaire type throws and
                        // is handled by the catch below.
                        success_questionnairesInsert = HandleInsertQuestionnaires(dl, companyID);
                    }

                    // Diagnostics are stored only when the caller asks for them and the download
                    // has at least one; otherwise this flag stays true and does not block the
                    // commit.
                    bool success_deviceDiagnosticsInsert = true;
                    if (storeErrorDataAndDeviceDiagnostics && dl.DeviceDiagnostics != null && dl.DeviceDiagnostics.Count > 0)
                    {
                        // Latest timestamp of the device-clear diagnostic in this download, or
                        // null when the download has none.
                        deviceClear = GetDeviceClearedFromDownload(dl);
                        if (deviceClear.HasValue && dl.PTD != null)
                        {
                            // The last clear already recorded for this serial number. A clear
                            // counts as new when none is recorded or the downloaded one is later:
                            // recorded 1 March and downloaded 5 March gives detectedClear true,
                            // while a downloaded 1 March or anything earlier leaves it false.
                            DateTime? lastCleared = TherapyDeviceDataAccess.GetDeviceMessagesClearedBySerial(dl.PTD.SerialNumber);
                            if (!lastCleared.HasValue || deviceClear.Value > lastCleared.Value)
                            {
                                detectedClear = true;
                            }
                        }
                        // Diagnostics are inserted whether or not a new clear was found;
                        // detectedClear is acted on only after the commit.
                        success_deviceDiagnosticsInsert = TherapyDeviceDataAccess.InsertDeviceDiagnostics(dl);
                    }

                    // All three parts must succeed to commit; any one false rolls back everything
                    // written in this transaction and makes the method return false.
                    if (success_pstdInsert && success_questionnairesInsert != false && success_deviceDiagnosticsInsert != false)
                    {
                        dalTransaction.CommitTransaction();
                    }
                    else
                    {
                        dalTransaction.RollbackTransaction();
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the transactional block, including one from the
                    // time-zone lookup before BeginTransaction, lands here: the transaction is
                    // rolled back, the error logged and false returned instead of rethrown.
                    dalTransaction.RollbackTransaction();
                    success = false;
                    Log.LogError("Could not insert therapy data", ex, typeof(DataStore));
                }
            }

            #region  //  Handle downloaded Rx Changes

            // Post-commit work, run only while success is still true; it cannot undo the stored
            // data. PublishTherapyDataReceived and HandleClearMessages sit outside the try below,
            // so an exception from them reaches the caller even though the data has been
            // committed, while prescription errors are only logged.
            if (success)
            {
                bool validatorInternalMessage = false;
                bool validatorUserMessage = false;

                PublishTherapyDataReceived( dl.InteractionId );

                // Handle AR settings clear because of recover alarm
                if (detectedClear && deviceClear != null && dl.PTD != null)
                {
                    // Only a clear later than the last recorded one reaches this call;
                    // HandleClearMessages compares it again with the delivery time of the
                    // patient's current messages before changing anything.
                    HandleClearMessages(dl.PatientId, deviceClear.Value, dl.PTD.SerialNumber, companyID);
                    // Reported back even if HandleClearMessages decided that no messages needed
                    // updating; InsertUDFDeviceLog uses it to pick SuccessfulWithNoData or
                    // ErrorClearedAndAllDataCorrupted for downloads without sessions.
                    setDeviceReset = true;
                }

                // Prescription handling needs the DownloadRxFromTherapyData feature for the
                // company and a Manual transport source. dl.PTD is read without a null check in
                // that condition, so a download without PTD throws and is logged by this try's
                // catch; the insert result is unaffected.
                try
                {
                    // Append Rx with new settings
                    if (Feature.IsEnabled("DownloadRxFromTherapyData", companyID) && dl.PTD.TransportSource == Zentevik.Obtedex.TherapyDataContainers.Base.TransportTypes.Manual)
                    {
                        // The same business object is used through two views: IDeviceRxBO for
                        // loading and saving, and BusinessLogicObject<DeviceRxData> for reading
                        // and replacing its Data.
                        IDeviceRxBO deviceRxBO = (IDeviceRxBO)DIContext.GetObject("DeviceRxBO");
                        BusinessLogicObject<DeviceRxData> deviceRxObject = (BusinessLogicObject<DeviceRxData>)deviceRxBO;
                        // Loads the patient's current prescription into deviceRxObject.Data;
                        // patientRx keeps that loaded object after Data is replaced below, so the
                        // comparison runs the old prescription against the new one.
                        deviceRxBO.LoadByPatientID(dl.PatientId);
                        DeviceRxData patientRx = deviceRxObject.Data;

                        // If the current Rx is not Auto like, and the downloaded settings are valid then convert to an Encore Rx
                        if (patientRx != null && patientRx.PrescriptionType != PrescriptionTypes.APAP && patientRx.PrescriptionType != PrescriptionTypes.APAPTrial)
                        {
                            // LastOrDefault takes the final entry in the session collection's
                            // enumeration order; with no sessions it gives a default pair whose
                            // key is DateTime.MinValue.
                            KeyValuePair<DateTime, TherapySession> tsDateTime = dl.PTD.Sessions.Sessions.LastOrDefault();
                            // Converted with the patient's office offset through ToUTCTime so it
                            // can be compared with the stored prescription's InteractionTime.
                            DateTime ptdLastSessionTime = tsDateTime.Key.ToUTCTime(timeZoneOffset);
                            // A downloaded prescription is taken only when the stored prescription
                            // is not newer than the last downloaded session. Example: a stored Rx
                            // at 08:00 UTC and a last session key that converts to 07:00 UTC leave
                            // the stored Rx untouched.
                            if (patientRx.InteractionTime <= ptdLastSessionTime)
                            {

                                // Builds a new prescription from the downloaded device settings
                                // for this patient, given the current patientRx and the offset; a
                                // null result means there is nothing to save.
                                deviceRxObject.Data = PrescriptionConverter.ConvertUDFRxToEncoreRx(dl.PatientId, dl.PTD, patientRx, timeZoneOffset);

                                if (deviceRxObject.Data != null)
                                {
                                    // Ties the new prescription to the download it came from.
                                    deviceRxObject.Data.DownloadInteractionID = dl.InteractionId;
                                    // CompareTo returning 0 means the converted prescription
                                    // matches the stored one and nothing is saved; any other value
                                    // leads to a save.
                                    int compareResult = deviceRxObject.Data.CompareTo(patientRx);
                                    if (compareResult != 0)
                                    {
                                        try
                                        {
                                            // Save validates before storing and returns the
                                            // results. Invalid results are only logged, with the
                                            // converted and downloaded settings; a valid result
                                            // whose CompareTo value was exactly 1, and whose
                                            // previous prescription has a non-empty
                                            // InteractionGUID, goes on to the notification check,
                                            // while other non-zero values are saved without one.
                                            ValidationResults results = deviceRxBO.Save(ref validatorInternalMessage, ref validatorUserMessage);
                                            if (!results.IsValid)
                                            {
                                                // Concatenates every validation message followed by
                                                // a space, so two results "A" and "B" give "A B ".
                                                string errMsg = string.Empty;
                                                foreach (ValidationResult result in results)
                                                {
                                                    errMsg = string.Format("{0}{1} ", errMsg, result.Message);
                                                }

                                                // Both setting strings exist only for the log entry;
                                                // building them is wrapped separately so a failure
                                                // here still lets the main validation message be
                                                // logged.
                                                string deviceSettings = string.Empty;
                                                string ptdSettings = string.Empty;
                                                try
                                                {
                                                    // Only the first entry of DeviceRxSettings is
                                                    // listed, as Key:CurrentValue pairs.
                                                    foreach (var setting in deviceRxObject.Data.DeviceRxSettings[0])
                                                    {
                                                        deviceSettings = string.Format("{0}{1}:{2} ", deviceSettings, setting.Key, setting.Value.CurrentValue);
                                                    }
                                                    // The downloaded side comes from the prescription of
                                                    // the last session, in the same enumeration order as
                                                    // tsDateTime above; with no sessions session.Value
                                                    // is null and the resulting exception is caught just
                                                    // below.
                                                    KeyValuePair<DateTime, TherapySession> session = dl.PTD.Sessions.Sessions.LastOrDefault();
                                                    foreach (var s in session.Value.Prescription)
                                                    {
                                                        ptdSettings = string.Format("{0}{1}:{2} ", ptdSettings, s.Key, s.Value);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.LogError(ex.Message, ex, typeof(DataStore));
                                                }
                                                // Logged at error level, not thrown, so an invalid
                                                // converted prescription does not change the insert
                                                // result.
                                                Log.LogError(string.Format("Converting an Rx from the download did not produce a valid Rx. Device: {0} Validation Results: {1} Converted Device Settings: {2} PTD Device Settings: {3}",
                                                    deviceRxObject.Data.Device, errMsg, deviceSettings, ptdSettings), typeof(DataStore));

                                            }
                                            else if (compareResult == 1 && results.IsValid && patientRx.InteractionGUID != Guid.Empty)
                                            {
                                                // Check company config for user notification
                                                AppConfigFacade f = AppConfigFacade.Factory();
                                                // The notification flag is read from the entity
                                                // settings in effect for this patient; a
                                                // PrescriptionModified notification is inserted only
                                                // when it is true.
                                                IEntitySettings settings = f.GetEntitySettingsInEffectForPatient(
                                                    EntitySettingDefinitions.OneAsMany(EntitySettingDefinitions.NotificationFlagDownloadRxChange),
                                                    dl.PatientId);
                                                bool notificationFlagDownloadRxSetting = settings.GetSettingByDefinition(EntitySettingDefinitions.NotificationFlagDownloadRxChange)
                                                    .GetValue<bool>();
                                                if (notificationFlagDownloadRxSetting)
                                                {
                                                    // Notification content: Rx category,
                                                    // PatientRxModified reason, PrescriptionModified
                                                    // type and a fixed note text from the project
                                                    // resources.
                                                    PatientNotification pn = new PatientNotification();
                                                    pn.Patient.AssociatedPerson.Id = dl.PatientId;
                                                    pn.Category = NotificationCategory.Rx;
                                                    pn.Reason = NotificationEvent.PatientRxModified;
                                                    pn.Type = NotificationType.PrescriptionModified;
                                                    pn.Data = global::Encore.BL.DataParsing.Properties.Resources.PrescriptionModifiedNote;
                                                    // Reuses the instance resolved for the data-received
                                                    // notification when that ran; otherwise resolves one
                                                    // here.
                                                    if (notifications == null)
                                                    {
                                                        notifications = (INotifications)(DIContext.GetObject("Notifications"));
                                                    }
                                                    notifications.InsertNotfication(pn);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure during save or notification is logged and
                                            // swallowed; the insert still returns true.
                                            Log.LogError("Error saving Rx from download.", ex, typeof(DataStore));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers the feature check, loading and conversion; as above, errors are only
                    // logged.
                    Log.LogError("Error saving Rx from download ID: " + dl.InteractionId, ex, typeof(DataStore));
                }
            }

            #endregion
            return success;
        }

        /// <summary>
        /// Since a patient can have a given date worth of data recalculated, this method will
        /// recalculate the therapy data for a given time span associated with a particular
        /// patient.
        /// </summary>
        /// <param name="patientId">The patient ID.</param>
        /// <param name="amountOfDataToRecalc">The amount of data to recalc.</param>
        /// <returns>True if all of the data is recalculated successfully. If
        /// there was a problem with recalculating the data, this method will
        /// return a false.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "recalcType")]
        public static bool RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalcType, TimeSpan amountOfDataToRecalc, out RecalculationErrorStatus recalcStatus)
        {
            // Recalculates only a window of data that ends at the patient's last compliance date
            // and reaches back amountOfDataToRecalc. It returns false with UnexpectedInternalError
            // when loading fails, true with NoDataToRecalculate when the window holds no PTD, and
            // otherwise the result of RecalculatePTDs, which also commits or rolls back the
            // transaction opened here.
            bool success = false;

            recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;

            IList<Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceData> ptds = null;
            IList<DownloadDateRange> downloadDateRanges;
            // Example: a last compliance date of 30 June and a span of 30 days loads downloads
            // from 31 May through 30 June; with no last compliance date nothing is loaded and the
            // call still succeeds.
            success = GetPTDsForTimeSpan(patientId, amountOfDataToRecalc, out ptds, out downloadDateRanges);

            if (!success)
            {
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                return false;
            }
            // No PTD in the window, which includes a patient with no compliance date, is reported
            // as success with NoDataToRecalculate, and no transaction is opened.
            if (ptds.Count == 0)
            {
                recalcStatus = RecalculationErrorStatus.NoDataToRecalculate;
                return true;
            }
            // The suspect reset below uses the earliest StartDate and latest EndDate of the loaded
            // downloads. Min and Max throw on an empty sequence, so this relies on LoadByTimeSpan
            // filling downloadDateRanges whenever it returns PTD; these lines sit outside the try.
            DateTime startDateOfDownloads = downloadDateRanges.Min(t => t.StartDate);
            DateTime endDateOfDownloads = downloadDateRanges.Max(t => t.EndDate);
            success = true;
            // This path gets its transaction from SqlFactory rather than from the DI container
            // used by the insert path.
            IDALTransaction dalTransaction = SqlFactory.GetObject<IDALTransaction>();
            dalTransaction.BeginTransaction();
            // Fetched after BeginTransaction; a failed lookup gives -1, which is passed on to
            // UpdateSuspectData.
            int companyID = GetCompanyIDWithPatientId(patientId);
            try
            {
                // Suspect flags for the date range are reset first, and RecalculatePTDs writes new
                // suspect data from the fresh summary, so both happen in the same transaction.
                PatientTherapyDataDataAccess.ResetSuspectsByDateRange(patientId, startDateOfDownloads, endDateOfDownloads);
                

                // RecalculatePTDs commits or rolls back by itself and sets recalcStatus; this
                // method only rolls back when an exception escapes.
                success = RecalculatePTDs(patientId, ref recalcStatus, ptds, dalTransaction, companyID);
            }
            catch (Exception ex)
            {
                success = false;
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                Log.LogError("Error recalculating therapy data for patient, PatientID: " + patientId, ex, typeof(DataStore));
                dalTransaction.RollbackTransaction();
            }
            return success;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "recalcType")]
        public static bool RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalcType, int? companyID, out RecalculationErrorStatus recalcStatus)
        {
            // Full recalculation over every stored download of the patient. A missing companyID is
            // looked up, giving -1 when that lookup fails. Unlike the time-span overload there is
            // no empty check, so a patient without PTD still goes through the suspect reset and
            // RecalculatePTDs with an empty list.
            bool success = false;

            recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;

            if (!companyID.HasValue)
            {
                companyID = GetCompanyIDWithPatientId(patientId);
            }
            
            IList<Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceData> ptds = null;
            // Loads and reprocesses every stored download; a record whose processing throws makes
            // this false, and the recalculation stops with UnexpectedInternalError before any
            // transaction is opened.
            success = GetPTDsForPatientID(patientId, out ptds);

            if (!success)
            {
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                return false;
            }
            
            success = true;
            IDALTransaction dalTransaction = SqlFactory.GetObject<IDALTransaction>();
            dalTransaction.BeginTransaction();
            try
            {
                // Resets suspect flags for all of the patient's data, matching the all-downloads
                // scope of this overload.
                PatientTherapyDataDataAccess.ResetSuspects(patientId);

                success = RecalculatePTDs(patientId, ref recalcStatus, ptds, dalTransaction, companyID.Value);
            }
            catch (Exception ex)
            {
                success = false;
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                Log.LogError("Error recalculating therapy data for patient, PatientID: " + patientId, ex, typeof(DataStore));
                dalTransaction.RollbackTransaction();
            }
            return success;
        }


        /// <summary>
        /// Rebuilds the patient's summarized data from the given PTD and owns the end of the
        /// caller's transaction: it deletes stored PSTD for the patient, summarizes the list, saves
        /// the summary, records suspect data, inserts health statistics and then commits or rolls
        /// back. On success it sets recalcStatus to None and recalculates quick and usage scores
        /// after the commit. Exceptions are not caught here; both callers roll back and report
        /// UnexpectedInternalError.
        /// </summary>
        private static bool RecalculatePTDs(int patientId, ref RecalculationErrorStatus recalcStatus, IList<PatientTherapyDeviceData> ptds, IDALTransaction dalTransaction, int companyID)
        {
            bool success = true;
            
            // Deleted before summarizing and inside the caller's transaction; any failure after
            // this point ends in RollbackTransaction, called either here or by the caller.
            PSTDDataAccess.DeletePSTDByPatient(patientId);
            PSTD.PatientSummarizedTherapyData pstd;

            int patientStartOfDayHour;
            double timeZoneOffset;
            // Read inside the transaction; a DataAccessException from it escapes to the caller's
            // catch, which calls RollbackTransaction.
            GetTimeZoneOffsetAndSODHForPatient(patientId, out patientStartOfDayHour, out timeZoneOffset);

            // Two-argument form of Summarize: all PTD go in one list, with no separate new
            // download as on the insert paths.
            PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, ptds);
            if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success)
            {
                pstd = summarizationReturnStatus.PSTD;
                // The health statistics history is built here from the summarized days into an
                // empty list sorted by date; the insert paths use GetHealthStatsFromPSTD instead.
                SortedList<DateTime, PSTD.HealthStats> historyHealthStats = new SortedList<DateTime, PSTD.HealthStats>();
                Zentevik.Obtedex.TherapySummarization.Main.SummarizedTherapyDataMerger.IncorporateHealthStatsFromSummarizedDays(historyHealthStats, pstd.SummarizedDays);

                // A failed save skips suspect data and health statistics and leads to a rollback.
                if (!PSTDDataAccess.Save(patientId, pstd))
                {
                    success = false;
                }
                else
                {
                    // Suspect data is recorded with a null interaction id, as this summary is
                    // built from all the downloads passed in rather than from one download.
                    PSTDDataAccess.UpdateSuspectData(null, patientId, companyID, summarizationReturnStatus.SuspectData, pstd);
                }
                if (success && !PSTDDataAccess.InsertHealthStats(patientId, historyHealthStats))
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }

            if (success)
            {
                dalTransaction.CommitTransaction();
                recalcStatus = RecalculationErrorStatus.None;
                // Scores are calculated after the commit, so they are not part of the committed
                // transaction; the transport source is taken from the last PTD in list order, or
                // Unknown for an empty list.
                PatientQuickAndUsageScoreCalculation patientQuickAndUsageScoreCalculation = new PatientQuickAndUsageScoreCalculation();
                patientQuickAndUsageScoreCalculation.CalculatePatientQuickAndUsageScores(patientId,
                    ptds.Count > 0 ? ptds[ptds.Count - 1].TransportSource : Zentevik.Obtedex.TherapyDataContainers.Base.TransportTypes.Unknown
                    , patientStartOfDayHour, timeZoneOffset);
            }
            else
            {
                // A transaction SQL error code of 1205 is reported as Deadlock, which lets callers
                // tell it from other failures; every other failure is UnexpectedInternalError.
                if (dalTransaction.SqlErrorCode == 1205)
                {
                    recalcStatus = RecalculationErrorStatus.Deadlock;
                }
                else
                {
                    recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                }
                dalTransaction.RollbackTransaction();
            }
            return success;
        }

        /// <summary>
        /// Recalculates the aggregate data.
        /// 
        /// A stored procedure and trigger already exist to update the aggregate data when
        /// therapy data is uploaded, but the stored procedure only aggregates new data
        /// going forward based on the previously aggregated data (ignoring changes to
        /// PTD), so the aggregation cannot be corrected without an explicit recalculation
        /// over the existing PTD.
        /// 
        /// This method should only need to be called if there is a situation where the
        /// existing aggregation is inaccurate or incomplete. This should never actually
        /// happen, and if it does, the context surrounding the problem should be
        /// investigated first to understand why aggregation was flawed. This method, and
        /// all of the other PTD recalculation methods should be seen as last resort.
        /// </summary>
        /// <param name="patientId">The patient ID.</param>
        /// <returns></returns>
        public static bool RecalculateAggregateDataByPatient(int patientId, out RecalculationErrorStatus recalcStatus)
        {
            // Rebuilds only the aggregate data: it deletes the patient's aggregate data,
            // summarizes every stored download and writes aggregates from the summarized days, all
            // in one transaction. A load failure returns UnexpectedInternalError; failures after
            // that give UnexpectedInternalAggregationError, or Deadlock for SQL error code 1205.
            bool success = false;

            recalcStatus = RecalculationErrorStatus.UnexpectedInternalAggregationError;

            IList<PatientTherapyDeviceData> ptds = null;
            // Same full-patient load as the recalculation overload; a record whose processing
            // throws aborts the run before any transaction is opened.
            success = GetPTDsForPatientID(patientId, out ptds);

            if (!success)
            {
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalError;
                return false;
            }
            success = true;
            IDALTransaction dalTransaction = SqlFactory.GetObject<IDALTransaction>();
            dalTransaction.BeginTransaction();
            try
            {
                // The aggregate data is deleted first, so the aggregation is rebuilt only from the
                // full set of downloads; the delete is undone if the transaction rolls back.
                PSTDDataAccess.DeleteAggregateDastaByPatient(patientId);

                int patientStartOfDayHour;
                double timeZoneOffset;
                // Looked up inside the try, so a failure here is caught, rolled back and reported
                // as UnexpectedInternalAggregationError.
                GetTimeZoneOffsetAndSODHForPatient(patientId, out patientStartOfDayHour, out timeZoneOffset);
               
                // All stored PTD are summarized together with the two-argument form of Summarize,
                // as in RecalculatePTDs.
                Zentevik.Obtedex.TherapyDataContainers.PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, ptds);
                if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success)
                {
                    Zentevik.Obtedex.TherapyDataContainers.PSTD.PatientSummarizedTherapyData pstd = summarizationReturnStatus.PSTD;
                    // Only the aggregate data is written from the new summary; the stored
                    // summaries are left as they are.
                    if (!PSTDDataAccess.UpdateAggregateData(patientId, pstd.SummarizedDays))
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }

                // Unlike RecalculatePTDs, a successful aggregate rebuild does not recalculate
                // quick and usage scores.
                if (success)
                {
                    dalTransaction.CommitTransaction();
                    recalcStatus = RecalculationErrorStatus.None;
                }
                else
                {
                    // Error code 1205 maps to Deadlock here as well; the rollback follows the
                    // status assignment.
                    if (dalTransaction.SqlErrorCode == 1205)
                    {
                        recalcStatus = RecalculationErrorStatus.Deadlock;
                    }
                    else
                    {
                        recalcStatus = RecalculationErrorStatus.UnexpectedInternalAggregationError;
                    }
                    dalTransaction.RollbackTransaction();
                }
            }
            catch (Exception ex)
            {
                success = false;
                recalcStatus = RecalculationErrorStatus.UnexpectedInternalAggregationError;
                Log.LogError("Error recalculating aggregate data for patient, PatientID: " + patientId, ex, typeof(DataStore));
                dalTransaction.RollbackTransaction();
            }
            return success;
        }

        /// <summary>
        /// Maps from Zentevik.Obtedex.TherapyDataContainers.QuestionnairesData to Encore.DataContainers.QuestionnairesData.
        /// </summary>
        /// <param name="qDatas">The questionaires data.</param>
        /// <returns></returns>
        private static QuestionnairesData MapQuestionairesData(Zentevik.Obtedex.TherapyDataContainers.QuestionnairesData qDatas)
        {
            // Builds a new container and maps each questionnaire in order; a questionnaire of a
            // type outside the four handled by MapQuestionaireData throws and nothing is returned.
            // qDatas must not be null; HandleInsertQuestionnaires checks that before calling.
            QuestionnairesData q = new QuestionnairesData();

            foreach (Zentevik.Obtedex.TherapyDataContainers.QuestionnaireData original in qDatas.Questionnaires)
            {
                q.Questionnaires.Add(MapQuestionaireData(original));
            }

            return q;
        }

        /// <summary>
        /// Maps from Zentevik.Obtedex.TherapyDataContainers.QuestionnaireData to Encore.DataContainers.QuestionnaireData.
        /// </summary>
        /// <param name="qData">The questionaire data.</param>
        /// <returns></returns>
        private static QuestionnaireData MapQuestionaireData(Zentevik.Obtedex.TherapyDataContainers.QuestionnaireData qData)
        {
            QuestionnaireData q;

            // The concrete subtype is chosen from the source type, each built with the interaction
            // time, and any other type throws. HandleInsertQuestionnaires later casts to these
            // subtypes to read scores, so this switch and those casts must stay in step.
            switch (qData.QuestionnaireType)
            {
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.ESS:
                    q = new ESSData(qData.InteractionTime);
                    break;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.FOSQ:
                    q = new FOSQData(qData.InteractionTime);
                    break;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.FollowUp:
                    q = new FollowUpFormData(qData.InteractionTime);
                    break;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.ShortFOSQ:
                    q = new ShortFOSQData(qData.InteractionTime);
                    break;
                default:
                    throw new Encore.Exception.EncoreNetException("Unexpected Questionnaire type");
            }
            
            // The interaction, creator, entity, name and patient fields are copied as they are
            // from the source questionnaire.
            q.CreatedByPersonGuid = qData.CreatedByPersonGuid;
            q.CreatedByPersonID = qData.CreatedByPersonID;
            q.EntityId = qData.EntityId;
            q.InteractionCompanyID = qData.InteractionCompanyID;
            q.InteractionGUID = qData.InteractionGUID;
            q.InteractionID = qData.InteractionID;
            q.InteractionTime = qData.InteractionTime;
            q.Name = qData.Name;
            q.PatientID = qData.PatientID;
            // The type enum is translated separately because the two enums use different member
            // names for the follow-up form.
            q.QuestionnaireType = MapQuestionaireType(qData.QuestionnaireType);
                        
            // Each question keeps its number, answer and text answer; the order follows the source
            // list.
            foreach (Zentevik.Obtedex.TherapyDataContainers.Question question in qData.Questions)
            {
                Encore.DataContainers.Question newQuestion = new Encore.DataContainers.Question();
                newQuestion.QuestionNumber = question.QuestionNumber;
                newQuestion.Answer = question.Answer;
                newQuestion.TextAnswer = question.TextAnswer;
                q.Questions.Add(newQuestion);
            }

            return q;
        }

        /// <summary>
        /// Maps from the Zentevik.Obtedex.TherapyDataContainers enum to the Encore.DataContainers enum.
        /// </summary>
        /// <param name="qType">Type of the q.</param>
        /// <returns></returns>
        private static QuestionnaireTypes MapQuestionaireType(Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes qType)
        {
            // Name-for-name translation of the four questionnaire types; only FollowUp changes its
            // name, to FollowUpForm. Any other value throws, which stops the whole questionnaire
            // mapping.
            switch (qType)
            {
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.ESS:
                    return Encore.DataContainers.QuestionnaireTypes.ESS;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.FollowUp:
                    return Encore.DataContainers.QuestionnaireTypes.FollowUpForm;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.FOSQ:
                    return Encore.DataContainers.QuestionnaireTypes.FOSQ;
                case Zentevik.Obtedex.TherapyDataContainers.QuestionnaireTypes.ShortFOSQ:
                    return Encore.DataContainers.QuestionnaireTypes.ShortFOSQ;
                default:
                    throw new Encore.Exception.EncoreNetException("Unexpected Questionnaire type");
            }
        }

        /// <summary>
        /// Maps a device state from a dictionary of Zentevik.Obtedex.TherapyDataContainers.Base.DevicePropertyNames to Encore.MediaController.Common.MCDevicePropertyNames, to another dictionary of enums of the respective types.
        /// </summary>
        /// <param name="deviceState">State of the device.</param>
        /// <returns></returns>
        private static IDictionary<MediaController.MCDevicePropertyNames, string> MapDeviceStates(IDictionary<DevicePropertyNames, string> deviceState)
        {
            // Builds a new dictionary with each key translated by MapDevicePropertyNames and each
            // string value kept. An unmapped property throws, and because the second
            // InsertDeviceProperties overload calls this outside any try, that exception reaches
            // its caller.
            IDictionary<MediaController.MCDevicePropertyNames, string> retVal = new Dictionary<MediaController.MCDevicePropertyNames, string>();
            foreach (DevicePropertyNames prop in deviceState.Keys)
            {
                retVal.Add(MapDevicePropertyNames(prop), deviceState[prop]);
            }
            return retVal;
        }

        /// <summary>
        /// Maps the prop name from Zentevik.Obtedex.TherapyDataContainers.Base.DevicePropertyNames to Encore.MediaController.Common.MCDevicePropertyNames
        /// </summary>
        /// <param name="devicePropertyNames">The device property names.</param>
        /// <returns></returns>
        private static Encore.MediaController.Common.MCDevicePropertyNames MapDevicePropertyNames(DevicePropertyNames devicePropertyNames)
        {
            // Maps each listed property to the MCDevicePropertyNames member of the same name; a
            // value not listed throws instead of being dropped.
            switch (devicePropertyNames)
            {
                case DevicePropertyNames.AutoBiLevelTrialCapable:
                    return MediaController.MCDevicePropertyNames.AutoBiLevelTrialCapable;
                case DevicePropertyNames.CPAPCheckCapable:
                    return MediaController.MCDevicePropertyNames.CPAPCheckCapable;
                case DevicePropertyNames.AutoTrialCapable:
                    return MediaController.MCDevicePropertyNames.AutoTrialCapable;
                case DevicePropertyNames.AutoTrialRxDaysIssued:
                    return MediaController.MCDevicePropertyNames.AutoTrialRxDaysIssued;
                case DevicePropertyNames.AutoTrialRxDaysUsed:
                    return MediaController.MCDevicePropertyNames.AutoTrialRxDaysUsed;
                case DevicePropertyNames.BiLevelTrialCapable:
                    return MediaController.MCDevicePropertyNames.BiLevelTrialCapable;
                case DevicePropertyNames.BiLevelTrialExpiration:
                    return MediaController.MCDevicePropertyNames.BiLevelTrialExpiration;
                case DevicePropertyNames.CPAP:
                    return MediaController.MCDevicePropertyNames.CPAP;
                case DevicePropertyNames.ContinuousTherapyHoursAchieved:
                    return MediaController.MCDevicePropertyNames.ContinuousTherapyHoursAchieved;
                case DevicePropertyNames.DisableReason:
                    return MediaController.MCDevicePropertyNames.DisableReason;
                case DevicePropertyNames.DisplayDevice:
                    return MediaController.MCDevicePropertyNames.DisplayDevice;
                case DevicePropertyNames.DisplayMode:
                    return MediaController.MCDevicePropertyNames.DisplayMode;
                case DevicePropertyNames.DisplaySystem:
                    return MediaController.MCDevicePropertyNames.DisplaySystem;
                case DevicePropertyNames.ExtendedDiagnosticsEnabled:
                    return MediaController.MCDevicePropertyNames.ExtendedDiagnosticsEnabled;
                case DevicePropertyNames.FlexLevel:
                    return MediaController.MCDevicePropertyNames.FlexLevel;
                case DevicePropertyNames.Humidifier:
                    return MediaController.MCDevicePropertyNames.Humidifier;
                case DevicePropertyNames.IsInCPAPCheckMode:
                    return MediaController.MCDevicePropertyNames.IsInCPAPCheckMode;
                case DevicePropertyNames.IsInAutoTrialMode:
                    return MediaController.MCDevicePropertyNames.IsInAutoTrialMode;
                case DevicePropertyNames.MediaType:
                    return MediaController.MCDevicePropertyNames.MediaType;
                case DevicePropertyNames.MinimumTherapyHoursAchieved:
                    return MediaController.MCDevicePropertyNames.MinimumTherapyHoursAchieved;
                case DevicePropertyNames.PrescriptionDeviceType:
                    return MediaController.MCDevicePropertyNames.PrescriptionDeviceType;
                case DevicePropertyNames.PressureReliefSetting:
                    return MediaController.MCDevicePropertyNames.PressureReliefSetting;
                case DevicePropertyNames.RampStartPressure:
                    return MediaController.MCDevicePropertyNames.RampStartPressure;
                case DevicePropertyNames.RampTimer:
                    return MediaController.MCDevicePropertyNames.RampTimer;
                case DevicePropertyNames.TherapyMode:
                    return MediaController.MCDevicePropertyNames.TherapyMode;
                case DevicePropertyNames.TiSetting:
                    return MediaController.MCDevicePropertyNames.TiSetting;
                case DevicePropertyNames.TotalAutoTrialDays:
                    return MediaController.MCDevicePropertyNames.TotalAutoTrialDays;
                case DevicePropertyNames.TroubleOption:
                    return MediaController.MCDevicePropertyNames.TroubleOption;
                case DevicePropertyNames.GPAPCapable:
                    return MediaController.MCDevicePropertyNames.GPAPCapable;
                default:
                    throw new Encore.Exception.EncoreNetException("Error mapping device property name");
            }
        }

        /// <summary>
        /// Handles the insert of questionnaires.
        /// </summary>
        /// <param name="dl">The dl.</param>
        /// <param name="companyID">The company ID.</param>
        /// <returns></returns>
        private static bool HandleInsertQuestionnaires(DownloadInfo dl, int companyID)
        {
            // For each mapped questionnaire it inserts an interaction tied to the download's
            // InteractionGuid, then the questionnaire under that new interaction id and, for FOSQ,
            // ShortFOSQ and ESS, the score; FOSQ and ShortFOSQ then raise a questionnaire
            // notification. The method returns true whenever it returns at all: failures surface
            // only as exceptions, which InsertTherapyDeviceData catches and turns into a rollback.
            bool success = true;
            QuestionnairesData q = null;
            // No questionnaires in the download leaves q null, and the method returns true without
            // writing anything.
            if (dl.PatientQuestionnaires != null)
            {
                q = MapQuestionairesData(dl.PatientQuestionnaires);               
            }

            if (q != null && q.Questionnaires.Count > 0)
            {
                foreach (QuestionnaireData questionnaireData in q.Questionnaires)
                {
                    // Returns the id of the interaction just inserted, which links the
                    // questionnaire and its score rows.
                    int questionairesInteractionId = TherapyDeviceDataAccess.InsertQuestionnairesInteraction(companyID, questionnaireData.InteractionType, dl.PatientId, dl.InteractionGuid, questionnaireData.InteractionTime);
                    TherapyDeviceDataAccess.insertQuestionnaire(dl.PatientId, questionnaireData, questionairesInteractionId);

                    // PatientID is set after the inserts above, which take the patient id from dl
                    // directly; the notification below reads it from the questionnaire.
                    questionnaireData.PatientID = dl.PatientId;
                    // Scores are inserted only for the three scored types, so FollowUpForm gets
                    // none. Each cast matches the subtype MapQuestionaireData creates for that
                    // type.
                    switch (questionnaireData.QuestionnaireType)
                    {
                        case Encore.DataContainers.QuestionnaireTypes.FOSQ:
                            TherapyDeviceDataAccess.InsertFosqScore(dl.PatientId, questionairesInteractionId, ((FOSQData)questionnaireData).Score);
                            break;
                        case Encore.DataContainers.QuestionnaireTypes.ShortFOSQ:
                            TherapyDeviceDataAccess.InsertShortFosqScore(dl.PatientId, questionairesInteractionId, ((ShortFOSQData)questionnaireData).Score);
                            break;
                        case Encore.DataContainers.QuestionnaireTypes.ESS:
                            TherapyDeviceDataAccess.InsertEssScore(dl.PatientId, questionairesInteractionId, ((ESSData)questionnaireData).Score);
                            break;
                    }

                    PatientNotification pn = new PatientNotification();
                    // Questionnaire notifications use the Rx category, with a type chosen from the
                    // questionnaire type below.
                    pn.Category = NotificationCategory.Rx;
                    pn.Patient.AssociatedPerson.Id = questionnaireData.PatientID;
                    if (questionnaireData.QuestionnaireType == QuestionnaireTypes.FOSQ)
                    {
                        pn.Type = NotificationType.FosqModified;
                    }
                    else if (questionnaireData.QuestionnaireType == QuestionnaireTypes.ShortFOSQ)
                    {
                        pn.Type = NotificationType.ShortFosqModified;
                    }
                    else if (questionnaireData.QuestionnaireType == QuestionnaireTypes.ESS || questionnaireData.QuestionnaireType == QuestionnaireTypes.FollowUpForm)
                    {
                        // These have no notification type; they are stored without one.
                        continue;
                    }
                    else
                    {
                        throw new Encore.Exception.EncoreNetException("Unknown questionnaire type");
                    }
                    
                    // Resolved anew for every questionnaire that raises a notification.
                    INotifications notifications = (INotifications)(DIContext.GetObject("Notifications"));
                    notifications.GenerateQuestionnaireNotification(pn);
                }
            }
            return success;
        }

        /// <summary>
        /// If any properties are missing from the device state, the values will be zero. Although zeros are values, we care about that, because it's a trial mode 
        /// announcement message.
        /// </summary>
        /// <param name="deviceState">State of the device.</param>
        /// <returns></returns>
        private static bool isAutoTrialPropertiesExists(IDictionary<MediaController.MCDevicePropertyNames, string> deviceState)
        {
            // True when any one of the twelve trial-announcement properties is present.
            // ExtractDeviceProperties uses it to decide whether to require all twelve: a
            // dictionary with only RampTimer and GPAPCapable skips the trial block entirely, while
            // one holding just TotalAutoTrialDays enters it and then fails on the absent
            // AutoTrialRxDaysIssued.
            return deviceState.ContainsKey(MediaController.MCDevicePropertyNames.TotalAutoTrialDays) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.AutoTrialRxDaysIssued) ||
                deviceState.ContainsKey(MediaController.MCDevicePropertyNames.AutoTrialRxDaysUsed) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.IsInCPAPCheckMode) ||
                deviceState.ContainsKey(MediaController.MCDevicePropertyNames.IsInAutoTrialMode) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.ContinuousTherapyHoursAchieved) ||
                deviceState.ContainsKey(MediaController.MCDevicePropertyNames.MinimumTherapyHoursAchieved) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.AutoBiLevelTrialCapable) ||
                deviceState.ContainsKey(MediaController.MCDevicePropertyNames.BiLevelTrialCapable) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.AutoTrialCapable) ||
                deviceState.ContainsKey(MediaController.MCDevicePropertyNames.CPAPCheckCapable) || deviceState.ContainsKey(MediaController.MCDevicePropertyNames.BiLevelTrialExpiration);
        }

        /// <summary>
        /// Inserts the smart card data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="interactionID">The interaction ID.</param>
        /// <returns>DeviceDataUploadStatus.</returns>
        public static DeviceDataUploadStatus InsertSmartCardData(byte[] data, int patientId, out int interactionID)
        {
         
            // Processes one smart-card image: parse, validate, convert, store through
            // InsertTherapyDeviceData with notifications and diagnostics enabled, then turn the
            // outcome into an upload status. The image itself is stored as the raw data with type
            // smartCardCDB. Whatever happens, the finally block computes statistics and stores
            // them with the image unless the status is SuccessfulWithTherapyData; only the image
            // length goes to this debug log.
            Log.LogDebug("Entering InsertSmartCardData. data: " + (data == null ? "null" : data.Length.ToString()) + " patient ID: " + patientId, null);
            // Start as Error with reason NULL; the branches below replace them, and an exception
            // keeps whatever values were set before it was thrown.
            DeviceDataUploadStatus uploadStatus = DeviceDataUploadStatus.Error;
            Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.NULL;
            IDeviceDataFormat iDeviceDataFormat = null;
            // Stays 0 unless the insert is reached; the statistics row written in finally uses
            // this value.
            interactionID = 0;
            string modelNumber = string.Empty;
            string serialNumber = string.Empty;
            PatientTherapyDeviceData tdd = null;
           
            try
            {
                // Step 1: Parse data
                iDeviceDataFormat = TherapyDataParsing.ParseSmartCardData(data);
                // Step 2: Unpack the device data and convert it.
                Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardTypeZero typeZero = iDeviceDataFormat as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardTypeZero;
                // Only a SmartCardTypeZero with a CDB block is processed; anything else throws the
                // format exception with UndefinedParsingError, which the first catch turns into
                // Error.
                if ((typeZero != null) && (typeZero.CDB != null))
                {
                    // Validation runs on the parsed format before conversion. When the user-id
                    // block is the V2 form it supplies the serial and model numbers recorded in
                    // the statistics, even if later steps fail.
                    ValidationResults parseResults = TherapyDataValidation.ValidateIDeviceDataFormat(iDeviceDataFormat);
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks.UserIDBlockV2 user = typeZero.UIDB as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks.UserIDBlockV2;
                    if (user != null)
                    {
                        serialNumber = user.SerialNumber;
                        modelNumber = user.ModelNumber;
                    }
                    // Step 3: Validate.
                    if (!TherapyDataValidation.HasFatalParsingErrors(parseResults))
                    {
                        // Conversion happens only when validation found no fatal parsing errors;
                        // the converted PTD is marked as SmartCard transport and gets its waveform
                        // data merged into its sessions before storage.
                        DownloadInfo dl = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(iDeviceDataFormat);
                        tdd = dl.PTD;
                        tdd.TransportSource = Zentevik.Obtedex.TherapyDataContainers.Base.TransportTypes.SmartCard;
                        TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(tdd);
                        TherapyDataValidation.ValidateTherapyDeviceData(tdd);
                        dl.PatientId = patientId;
                        // Step 4: Store.
                        int companyId = GetCompanyIDWithPatientId(patientId);
                        bool detectedMachineClear = false;
                        // newDataInsert and storeErrorDataAndDeviceDiagnostics are both true, so a
                        // data-received notification can be raised and diagnostics stored; the
                        // original card bytes are kept as the raw data.
                        bool inserted = DataStore.InsertTherapyDeviceData(companyId, dl, true, true, data, StoredTherapyDataTypes.smartCardCDB, out detectedMachineClear);
                        // Read from the PTD after the insert, whether or not the insert succeeded.
                        interactionID = tdd.DownloadInteractionID;
                        // A false insert is reported as ErrorCantMatchPatient with reason NULL.
                        if (!inserted)
                        {
                            uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
                            failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.NULL;
                        }
                        else if (typeZero.CDB.InvalidSessionCount > 0 || tdd.Sessions.Count != typeZero.CDB.TrendSessions.Count)
                        {
                            // Reached when the card reported invalid sessions or the converted PTD
                            // has a different session count from the CDB's trend sessions.
                            // Example: 10 trend sessions with 2 invalid and 8 converted give
                            // ErrorSomeAreCorruptedOrMissingData with PartialDataCorrupted; 0
                            // converted give Error with AllDataCorrupted.
                            if (tdd.Sessions.Count > 0)
                            {
                                uploadStatus = DeviceDataUploadStatus.ErrorSomeAreCorruptedOrMissingData;
                                failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.PartialDataCorrupted;
                            }
                            else
                            {
                                uploadStatus = DeviceDataUploadStatus.Error;
                                failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AllDataCorrupted;
                            }
                        }
                        else if (tdd.Sessions.Count == 0 && dl.PatientQuestionnaires.Questionnaires.Count == 0)
                        {
                            // No sessions and no questionnaires after a clean parse is reported as
                            // Successful with reason AttemptedToLoadOldData. PatientQuestionnaires
                            // is read without a null check, only when there are no sessions; a
                            // null container throws and ends in the general catch as Error.
                            uploadStatus = DeviceDataUploadStatus.Successful;
                            failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AttemptedToLoadOldData;
                        }
                        else
                        {
                            uploadStatus = DeviceDataUploadStatus.SuccessfulWithTherapyData;
                        }
                    }
                    else
                    {
                        // Fatal parse errors: the reason comes from the first validation result
                        // that has a key. Only AttemptedToLoadOldData turns the status to
                        // Successful; every other reason leaves Error, and nothing is inserted.
                        failureReason = DetermineDownloadFailureReason(parseResults);
                        if (failureReason == Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AttemptedToLoadOldData)
                        {
                            uploadStatus = DeviceDataUploadStatus.Successful;
                        }
                    }
                }
                else
                {
                    throw new Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException("Undefined parsing error", Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.UndefinedParsingError);
                }
            }
            catch (Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException ex)
            {
                // Format exceptions carry their own reason; AttemptedToLoadOldData still counts as
                // Successful and any other reason as Error.
                Log.LogError("Exception in InsertSmartCardData. Error parsing smartcard " + ex.Message, ex, typeof(DataStore));
                failureReason = ex.Reason;
                switch (failureReason)
                {
                    case Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AttemptedToLoadOldData:
                        uploadStatus = DeviceDataUploadStatus.Successful;
                        break;
                    default:
                        uploadStatus = DeviceDataUploadStatus.Error;
                        break;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // A SqlException reaching this level is reported as ErrorCantMatchPatient rather
                // than Error.
                Log.LogError("Exception in InsertSmartCardData. DB error " + ex.Message, ex, typeof(DataStore));
                uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
            }
            catch (Exception ex)
            {
                // Any other exception, including one from Enum.Parse in
                // DetermineDownloadFailureReason, gives Error; failureReason keeps its last value.
                Log.LogError("Exception in InsertSmartCardData. General system error " + ex.Message, ex, typeof(DataStore));
                uploadStatus = DeviceDataUploadStatus.Error;
            }

            finally
            {
                int discardedRawSessionCountBadChecksum;
                int discardedRawSessionCountDuplicateTimestamp;
                int profileSessionCount;
                int trendSessionCount;
                int goodTherapySessionCount;
                int discardedTherapySessionCount;

                // Statistics are computed in finally so they exist for every outcome; after a
                // parse failure iDeviceDataFormat or tdd may be null and the matching counts stay
                // 0.
                GenerateSmartCardStatistics(iDeviceDataFormat,
                    tdd,
                    out discardedRawSessionCountBadChecksum,
                    out discardedRawSessionCountDuplicateTimestamp,
                    out profileSessionCount,
                    out trendSessionCount,
                    out goodTherapySessionCount,
                    out discardedTherapySessionCount);
                // Fully successful uploads with therapy data are not recorded here; every other
                // status, including Successful for old data, stores the counts, serial and model
                // numbers, the image and failureReason. InsertSmartCardDownloadStatistics swallows
                // its own exceptions, so it cannot replace the status being returned.
                if (uploadStatus != DeviceDataUploadStatus.SuccessfulWithTherapyData)
                {
                    InsertSmartCardDownloadStatistics(interactionID,
                        patientId,
                        modelNumber,
                        serialNumber,
                        data,
                        discardedRawSessionCountBadChecksum,
                        discardedRawSessionCountDuplicateTimestamp,
                        profileSessionCount,
                        trendSessionCount,
                        goodTherapySessionCount,
                        discardedTherapySessionCount,
                        failureReason);
                }
            }

            return uploadStatus;
        }

        /// <summary>
        /// Looks into the parser validation results.  It looks at the first FetalError decoding the error type to return the DownloadFailureReasons
        /// </summary>
        /// <param name="validationResults"></param>
        /// <returns></returns>
        private static Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons DetermineDownloadFailureReason(ValidationResults validationResults)
        {
            // Returns the reason named by the first validation result whose Key is not null, or
            // NULL when no result has a key. The key must be the exact, case-sensitive name of a
            // SmartCardDownloadFailureReasons member; anything else makes Enum.Parse throw
            // ArgumentException, which InsertSmartCardData's general catch reports as Error.
            Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons reason = Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.NULL;
            foreach (ValidationResult result in validationResults)
            {
                if (result.Key != null)
                {
                    reason = (Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons)Enum.Parse(reason.GetType(), result.Key, false);
                    break;
                }
            }

            return reason;
        }

        /// <summary>
        /// Generates the SmartCard Statistics
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="tdd"></param>
        /// <param name="discardedRawSessionsBadChecksumCount"></param>
        /// <param name="discardedRawSessionsDuplicateTimestampCount"></param>
        /// <param name="profileSessionsCount"></param>
        /// <param name="trendSessionsCount"></param>
        /// <param name="goodTherapySessionsCount"></param>
        /// <param name="discardedTherapySessionsCount"></param>
        private static void GenerateSmartCardStatistics(IDeviceDataFormat sc,
            PatientTherapyDeviceData tdd,
            out int discardedRawSessionsBadChecksumCount,
            out int discardedRawSessionsDuplicateTimestampCount,
            out int profileSessionsCount,
            out int trendSessionsCount,
            out int goodTherapySessionsCount,
            out int discardedTherapySessionsCount)
        {
            // All six counts start at 0 so the caller gets numbers even for an unparsed card.
            // Three CDB kinds are recognized; any other kind leaves the profile, trend and
            // raw-discard counts at 0, while for a SmartCardTypeZero the good and discarded
            // therapy counts below still come from the PTD.
            discardedRawSessionsBadChecksumCount = discardedRawSessionsDuplicateTimestampCount = profileSessionsCount = trendSessionsCount = goodTherapySessionsCount = discardedTherapySessionsCount = 0;
            Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardTypeZero sc0 = sc as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardTypeZero;
            if (sc0 != null)
            {
                if (sc0.CDB is Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB.VentilatorCDB)
                {
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB.VentilatorCDB vcdb = sc0.CDB as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB.VentilatorCDB;
                    profileSessionsCount = vcdb.ProfileSessions.Count;
                    trendSessionsCount = vcdb.TrendSessions.Count;
                    CalculateDiscardedRawSessionCounts(out discardedRawSessionsBadChecksumCount, out discardedRawSessionsDuplicateTimestampCount, vcdb.InvalidProfileSessions, vcdb.InvalidTrendSessions);
                }
                else if (sc0.CDB is Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB.SimpleComplianceEventCDB)
                {
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB.SimpleComplianceEventCDB sceCDB = sc0.CDB as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB.SimpleComplianceEventCDB;
                    // This CDB kind has no profile sessions, so only its invalid sessions are
                    // passed, in the trend position.
                    profileSessionsCount = 0;
                    trendSessionsCount = sceCDB.TrendSessions.Count;
                    CalculateDiscardedRawSessionCounts(out discardedRawSessionsBadChecksumCount, out discardedRawSessionsDuplicateTimestampCount, null, sceCDB.InvalidSessions);
                }
                else if (sc0.CDB is Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SleepDeviceCDB)
                {
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SleepDeviceCDB sdcdb = sc0.CDB as Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance.SleepDeviceCDB;
                    profileSessionsCount = sdcdb.ProfileSessions.Count;
                    trendSessionsCount = sdcdb.TrendSessions.Count;
                    CalculateDiscardedRawSessionCounts(out discardedRawSessionsBadChecksumCount, out discardedRawSessionsDuplicateTimestampCount, sdcdb.InvalidProfileSessions, sdcdb.InvalidTrendSessions);
                }
                // Example: 12 trend sessions and 9 converted sessions give 9 good and 3 discarded.
                // Without a converted PTD both counts stay 0.
                if ((tdd != null) && (tdd.Sessions != null))
                {
                    goodTherapySessionsCount = tdd.Sessions.Count;
                    discardedTherapySessionsCount = trendSessionsCount - goodTherapySessionsCount;
                }
            }
        }

        /// <summary>
        /// Computes the statistic concerning sessions which were discarded due to checksum and timestamp duplicates
        /// </summary>
        /// <param name="discardedRawSessionsBadChecksumCount"></param>
        /// <param name="discardedRawSessionsDuplicateTimestampCount"></param>
        /// <param name="invalidProfileRawSessions"></param>
        /// <param name="invalidTrendRawSessions"></param>
        private static void CalculateDiscardedRawSessionCounts(out int discardedRawSessionsBadChecksumCount, out int discardedRawSessionsDuplicateTimestampCount, Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.RawSessions invalidProfileRawSessions, Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.RawSessions invalidTrendRawSessions)
        {
            // Counts checksum mismatches and duplicate timestamps across the invalid profile and
            // trend sessions together; other error statuses are not counted and a null list adds
            // nothing. Example: 1 checksum error in the profile list and 2 checksum errors plus 1
            // duplicate in the trend list give 3 and 1.
            discardedRawSessionsBadChecksumCount = discardedRawSessionsDuplicateTimestampCount = 0;
            if (invalidProfileRawSessions != null)
            {
                foreach (Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.RawSession invalidRawSession in invalidProfileRawSessions)
                {
                    if (invalidRawSession.ErrorStatus == Zentevik.Obtedex.TherapyDataContainers.SessionErrorStatus.ChecksumMismatch)
                    {
                        discardedRawSessionsBadChecksumCount++;
                    }
                    else if (invalidRawSession.ErrorStatus == Zentevik.Obtedex.TherapyDataContainers.SessionErrorStatus.DuplicateTimestamp)
                    {
                        discardedRawSessionsDuplicateTimestampCount++;
                    }
                }
            }
            if (invalidTrendRawSessions != null)
            {
                foreach (Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.RawSession invalidRawSession in invalidTrendRawSessions)
                {
                    if (invalidRawSession.ErrorStatus == Zentevik.Obtedex.TherapyDataContainers.SessionErrorStatus.ChecksumMismatch)
                    {
                        discardedRawSessionsBadChecksumCount++;
                    }
                    else if (invalidRawSession.ErrorStatus == Zentevik.Obtedex.TherapyDataContainers.SessionErrorStatus.DuplicateTimestamp)
                    {
                        discardedRawSessionsDuplicateTimestampCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the SmartCardDownload Statistics
        /// </summary>
        /// <param name="interactionID"></param>
        /// <param name="patientID"></param>
        /// <param name="deviceModelNumber"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="smartCardImage"></param>
        /// <param name="discardedRawBadChecksumCount"></param>
        /// <param name="discardedRawDuplicateTimeStampCount"></param>
        /// <param name="profileSessionsCount"></param>
        /// <param name="trendSessionsCount"></param>
        /// <param name="goodTherapySessionsCount"></param>
        /// <param name="discardedTherapySessionsCount"></param>
        /// <param name="failureReason"></param>
        /// <returns></returns>
        public static bool InsertSmartCardDownloadStatistics(int interactionID,
            int patientID,
            string deviceModelNumber,
            string deviceSerialNumber,
            byte[] smartCardImage,
            int discardedRawBadChecksumCount,
            int discardedRawDuplicateTimeStampCount,
            int profileSessionsCount,
            int trendSessionsCount,
            int goodTherapySessionsCount,
            int discardedTherapySessionsCount,
            Zentevik.Obtedex.TherapyDataContainers.Exception.InvalidSmartcardFormatException.SmartCardDownloadFailureReasons failureReason)

        {
            // Returns false when the data-access call throws; the exception is dropped without
            // logging, so a failed statistics insert does not change the caller's upload status.
            bool success = false;

            try
            {
                success = TherapyDeviceDataAccess.InsertSmartCardDownloadStatistics(interactionID,
                    patientID,
                    deviceModelNumber,
                    deviceSerialNumber,
                    smartCardImage,
                    discardedRawBadChecksumCount,
                    discardedRawDuplicateTimeStampCount,
                    profileSessionsCount,
                    trendSessionsCount,
                    goodTherapySessionsCount,
                    discardedTherapySessionsCount,
                    failureReason);
            }
            catch (Exception)
            {
                //Dismiss an exception
            }
            return success;
        }

        /// <summary>
        /// Determines whether [contains corrupted data] [the specified UDF download].
        /// </summary>
        /// <param name="udfDownload">The UDF download.</param>
        /// <returns>
        ///   <c>true</c> if [contains corrupted data] [the specified UDF download]; otherwise, <c>false</c>.
        /// </returns>
        private static bool ContainsCorruptedData(Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFDownload udfDownload)
        {
            // True when any diagnostic is in the NvramError category with code 1; the first match
            // ends the loop, and a download without diagnostics gives false. InsertUDFDeviceLog
            // treats a true result like invalid packets when choosing the status.
            bool containsCorruptedData = false;

            if (udfDownload.DeviceDiagnostics != null)
            {
                foreach (Zentevik.Obtedex.TherapyDataContainers.DeviceDiagnostic deviceDiagnostic in udfDownload.DeviceDiagnostics)
                {
                    if (
                        deviceDiagnostic.Category == Zentevik.Obtedex.TherapyDataContainers.DeviceDiagnosticCategory.NvramError
                        &&
                        deviceDiagnostic.Code == 1)
                    {
                        containsCorruptedData = true;
                        break;
                    }
                }
            }

            return containsCorruptedData;
        }

        /// <summary>
        /// Inserts the UDF device log.
        /// </summary>
        /// <param name="transportType">Type of the transport.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="modelNumber">The model number.</param>
        /// <param name="deviceFirmwareVersion">The device firmware version.</param>
        /// <param name="logData">The log data.</param>
        /// <param name="interactionID">The interaction ID.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Boolean.TryParse(System.String,System.Boolean@)")]
        public static DeviceDataUploadStatus InsertUDFDeviceLog(Zentevik.Obtedex.TherapyDataContainers.Base.TransportTypes transportType, int patientId, string serialNumber, string modelNumber, string deviceFirmwareVersion, byte[] logData, bool storeErrorDataAndDeviceDiagnostics, ref int interactionID, string modemEncoreID = null)
        {
            // Processes one device log: parse, validate, convert, store through
            // InsertTherapyDeviceData and choose an upload status. Early checks return
            // ErrorCantMatchPatient for patient 0 or company 0, and Successful for an empty log,
            // before interactionID is touched. When storeErrorDataAndDeviceDiagnostics is set and
            // the LogInvalidUDFData setting is true, any outcome other than Successful or
            // SuccessfulWithTherapyData stores the full log and its validation reasons as an
            // invalid download.
            DeviceDataUploadStatus uploadStatus = DeviceDataUploadStatus.Error;
            // Default reason for every failure branch that does not set its own.
            Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;

            if (patientId == 0)
            {
                return DeviceDataUploadStatus.ErrorCantMatchPatient;
            }   

            int companyId = GetCompanyIDWithPatientId(patientId);
            if (companyId == 0)
            {
                return DeviceDataUploadStatus.ErrorCantMatchPatient;
            }
            
            // A null or empty log is not an error; nothing is parsed or stored and interactionID
            // keeps the caller's value.
            if (logData == null || logData.Length == 0)
            {
                return DeviceDataUploadStatus.Successful;
            }

            Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFDownload udfDownload = null;
            ValidationResults udfToTherapyDataObjectValidation = null;
            ValidationResults therapyDataObjectsValidationResults = null;
            // From here on, interactionID is -1 unless the insert succeeds and the download's
            // interaction id is taken from the PTD.
            interactionID = -1;
            try
            {
                // Step 1: Parse the log data
                udfDownload = TherapyDataParsing.ParseUDFDeviceLog(logData) as Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFDownload;
                // A parser result that is not a UDFDownload gets one synthetic result with Fatal
                // severity and reason ParserExceptionOccurred; the status stays Error whichever
                // branch follows, since the null check below also gives Error, and the
                // invalid-download log can record that reason.
                if (udfDownload == null)
                {
                    udfToTherapyDataObjectValidation = new ValidationResults();
                    udfToTherapyDataObjectValidation.AddResult(
                        new ValidationResult(Utility.ConvertEnumToString(Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType.ParserExceptionOccurred),
                            null,
                            Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType.ParserExceptionOccurred.ToString(),
                            Zentevik.Obtedex.TherapyDataContainers.ParserValidationResultSeverity.Fatal.ToString(),
                            null));

                    uploadStatus = DeviceDataUploadStatus.Error;
                    failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;                    
                }
                else
                {
                    // Step 2: Validate the raw udf blocks
                    udfToTherapyDataObjectValidation = TherapyDataValidation.ValidateIDeviceDataFormat(udfDownload);
                }
                // With fatal errors nothing is converted or stored; uploadStatus stays Error and
                // the finally block may still record the log.
                if (!TherapyDataValidation.HasFatalParsingErrors(udfToTherapyDataObjectValidation))
                {
                    // Step 3: Check to see if we have any fatal errors
                    if (udfDownload == null)
                    {
                        uploadStatus = DeviceDataUploadStatus.Error;
                        failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;
                    }
                    else if (udfDownload.ValidPackets.Count == 0)
                    {
                        // No valid packets at all: a log that also has no invalid packets and no
                        // corrupted-data diagnostic is Successful with nothing stored; otherwise
                        // it is Error.
                        if (udfDownload.InvalidPackets.Count == 0
                            && !ContainsCorruptedData(udfDownload))
                        {
                            uploadStatus = DeviceDataUploadStatus.Successful;
                            failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.NULL;
                        }
                        else
                        {
                            uploadStatus = DeviceDataUploadStatus.Error;
                            failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;
                        }
                    }
                    else
                    {
                        // Step 4: Convert to the therapy data objects
                        DownloadInfo dl = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(udfDownload);
                        // Device identity and transport come from the caller's arguments and
                        // overwrite whatever the conversion produced.
                        PTD.PatientTherapyDeviceData tdd = dl.PTD;
                        tdd.SerialNumber = serialNumber;
                        tdd.ModelNumber = modelNumber;
                        tdd.DeviceFirmwareVersion = deviceFirmwareVersion;
                        tdd.ModemEncoreID = modemEncoreID;
                        tdd.TransportSource = transportType;

                        // Waveform data is merged into the sessions before validation, and the
                        // validation results are kept for the status checks and the
                        // invalid-download reasons.
                        TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(tdd);
                        therapyDataObjectsValidationResults = TherapyDataValidation.ValidateTherapyDeviceData(tdd);

                        // Step 5: Insert therapy data routine setup
                        dl.PatientId = patientId;
                        // The creator is the user named by the current thread principal;
                        // InsertTherapyDeviceData sets the same value again.
                        dl.CreatedByGuid = GetCurrentUserGuid();
                        // The stored raw data is a filtered copy holding the essential therapy
                        // data, not the full log; in this method the full log is written only to
                        // the invalid-download table.
                        List<byte> filteredImage = TherapyDataParsing.FilterUDFDownToEssentialTherapyData(udfDownload);
                        // Filled by InsertTherapyDeviceData with whether a newly detected device
                        // clear was handled; it only changes the status when the download has no
                        // sessions.
                        bool detectedMachineClear = false;

                        // Step 6: Insert therapy data
                        if (!InsertTherapyDeviceData(companyId, dl, true, storeErrorDataAndDeviceDiagnostics, filteredImage.ToArray(), StoredTherapyDataTypes.udfSessionSettings, out detectedMachineClear))
                        {
                            // A failed insert is reported as ErrorCantMatchPatient with reason
                            // DataProcessingError, and interactionID stays -1.
                            uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
                            failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.DataProcessingError;
                        }
                        else
                        {
                            interactionID = tdd.DownloadInteractionID;

                            // Step 7: Determine if the detected a machine clear
                            if (tdd.Sessions != null && tdd.Sessions.Count > 0)
                            {
                                // With sessions, clean means no invalid packets, valid therapy
                                // data and no corrupted-data diagnostic. Clean gives
                                // SuccessfulWithTherapyData; anything else keeps the stored data
                                // but reports ErrorSomeAreCorruptedOrMissingData with reason
                                // GaugeTestInformationPresent.
                                if (udfDownload.InvalidPackets.Count == 0 && therapyDataObjectsValidationResults.IsValid && !ContainsCorruptedData(udfDownload))
                                {
                                    uploadStatus = DeviceDataUploadStatus.SuccessfulWithTherapyData;
                                }
                                else
                                {
                                    uploadStatus = DeviceDataUploadStatus.ErrorSomeAreCorruptedOrMissingData;
                                    failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GaugeTestInformationPresent;
                                }
                            }
                            else
                            {
                                // Without sessions the status depends on cleanliness and on a
                                // handled device clear: clean gives SuccessfulWithNoData after a
                                // clear and Successful otherwise; unclean gives
                                // ErrorClearedAndAllDataCorrupted after a clear and Error
                                // otherwise.
                                if (udfDownload.InvalidPackets.Count == 0 && therapyDataObjectsValidationResults.IsValid && !ContainsCorruptedData(udfDownload))
                                {
                                    if (detectedMachineClear)
                                    {
                                        uploadStatus = DeviceDataUploadStatus.SuccessfulWithNoData;
                                        failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.NULL;
                                    }
                                    else
                                    {
                                        uploadStatus = DeviceDataUploadStatus.Successful;
                                        failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.NULL;
                                    }
                                }
                                else
                                {
                                    if (detectedMachineClear)
                                    {
                                        uploadStatus = DeviceDataUploadStatus.ErrorClearedAndAllDataCorrupted;
                                        failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;
                                    }
                                    else
                                    {
                                        uploadStatus = DeviceDataUploadStatus.Error;
                                        failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.GeneralDataMisalignment;
                                    }
                                }
                            }
                        }
                    }
                }
                    
            }
            catch (Exception ex)
            {
                // The log message names the stage by exception type, but the reason is
                // DataProcessingError for all of them, and uploadStatus keeps the value it had
                // when the exception was thrown. Only the message text is logged, not the
                // exception object.
                string errMsg = string.Empty;
                if (ex is Zentevik.Obtedex.TherapyDataContainers.Exception.UdfException)
                {
                    errMsg = string.Format("Failure decoding udf data: exception ({0})", ex.Message);
                }
                else if (ex is Zentevik.Obtedex.TherapyDataContainers.Exception.TherapyDeviceDataException)
                {
                    errMsg = string.Format("Failure converting udf data to TherapyDeviceData: exception ({0})", ex.Message);
                }
                else
                {
                    errMsg = string.Format("General Failure decoding/storing udf data: exception ({0})", ex.Message);
                }
                Log.LogError(errMsg, typeof(DataStore));
                failureReason = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFDownloadFailureReasons.DataProcessingError;
            }
            finally
            {
                if (storeErrorDataAndDeviceDiagnostics)
                { 
                    // Make invalid udf logging enabled via config file
                    bool enableInvalidUDFLog = false;
                    // The setting is read on every call; a missing, empty or non-boolean value
                    // leaves invalid-log recording off, while bool.TryParse accepts values such as
                    // "true" or "True".
                    string enableInvalidUDFLogSetting = ConfigurationManager.AppSettings.Get("LogInvalidUDFData");
                    if (!string.IsNullOrEmpty(enableInvalidUDFLogSetting))
                    {
                        bool.TryParse(enableInvalidUDFLogSetting, out enableInvalidUDFLog);
                    }
                    
                    // Save udf to invalid udf database
                    if (enableInvalidUDFLog == true && uploadStatus != DeviceDataUploadStatus.SuccessfulWithTherapyData && uploadStatus != DeviceDataUploadStatus.Successful)
                    {
                        // Writes the full log with the failure reason and the parsed session
                        // count, 0 when parsing failed; any exception is dropped so that recording
                        // cannot change the returned status.
                        try
                        {
                            int invalidUDFDownloadID = -1;
                            bool success = TherapyDeviceDataAccess.InsertInvalidUDFDownload(patientId, interactionID, modelNumber, serialNumber, deviceFirmwareVersion, logData, failureReason, udfDownload == null ? 0 : udfDownload.UDFSessionCount, ref invalidUDFDownloadID, modemEncoreID);
                            if (success)
                            {
                                // Reasons are recorded only when the invalid-download row was
                                // inserted, from both the parse validation and the therapy-data
                                // validation; either set may be null.
                                LogInvalidUDFReasons(invalidUDFDownloadID, udfToTherapyDataObjectValidation);
                                LogInvalidUDFReasons(invalidUDFDownloadID, therapyDataObjectsValidationResults);
                            }
                        }
                        catch (Exception)
                        {
                            //do not allow exception to interfere with rest of processing
                        }
                    }
                }

            }
            return uploadStatus;
        }

        /// <summary>
        /// Gets the current user's guid.
        /// </summary>
        /// <returns></returns>
        private static Guid GetCurrentUserGuid()
        {
            // Looks up the user whose name is on the current thread principal and returns the GUID
            // of that user's person, so it depends on a principal being set for the calling
            // thread.
            Encore.BL.Security.UserManagement usrMan = new Encore.BL.Security.UserManagement();
            DataContainers.People.Person person = usrMan.GetUserByName(Thread.CurrentPrincipal.Identity.Name).WhoAmI;
            return person.GUID;    
        }

        /// <summary>
        /// Logs the invalid UD f reasons.
        /// </summary>
        /// <param name="invalidUDFDownloadID">The invalid UD fdownload ID.</param>
        /// <param name="results">The results.</param>
        private static void LogInvalidUDFReasons(int invalidUDFDownloadID, ValidationResults results)
        {
            // Each result key is parsed, case-sensitively, as a UDFParserErrorType; an empty key
            // or one that does not parse falls back to GeneralDataMisalignment. That value doubles
            // as the skip marker, so a result whose key really is GeneralDataMisalignment is not
            // recorded either; null results record nothing.
            if (results != null)
            {
                Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType udfError;
                foreach (ValidationResult vr in results)
                {
                    udfError = Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType.GeneralDataMisalignment;
                    if (!string.IsNullOrEmpty(vr.Key))
                    {
                        try
                        {
                            udfError = (Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType)Enum.Parse(udfError.GetType(), vr.Key, false);
                                
                        }
                        catch { }
                    }
                    if (udfError != Zentevik.Obtedex.TherapyDataContainers.Exception.UDFParserErrorType.GeneralDataMisalignment)
                    {
                        TherapyDeviceDataAccess.InsertInvalidUDFReason(invalidUDFDownloadID, udfError);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the XML therapy device data.
        /// </summary>
        /// <param name="companyID">The company ID.</param>
        /// <param name="download">The download.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="interactionID">The interaction ID.</param>
        /// <param name="entityID">The entity ID.</param>
        /// <returns></returns>
        /// <exception cref="Encore.Exception.DataAccessException">
        /// Error inserting xml compliance.
        /// </exception>
        public static bool InsertXMLTherapyDeviceData(int companyID, XmlDocument download, int patientID, out int interactionID, out string entityID,out bool insertTimeOut)
        {
            // Imports one compliance XML document for an existing bulk-import interaction. The
            // interaction GUID from the EDI_Import/Interaction node names the import entity, and
            // data is converted only when that entity has an interaction id above 0 and its import
            // is not complete. It then summarizes with the stored PTD of the range and stores
            // through the EDI insert with the XML text as raw data. Any exception is wrapped in
            // DataAccessException and thrown, unlike the other overload, which logs and returns a
            // status.
            bool success = false;
            interactionID = 0;
            entityID = string.Empty;
            if (download != null)
            {
                try
                {
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload deviceData = (Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload)TherapyDataParsing.ParseComplianceXML(download);
                    Zentevik.Obtedex.TherapyDataContainers.InteractionTypes interactionType = Zentevik.Obtedex.TherapyDataContainers.InteractionTypes.EDIImput;
                    Guid interactionGUID = Guid.Empty;
                    XmlNode interactionNode = null;

                    // Check to see if the interaction has been done already
                    XmlNode ediImportNode = Utility.GetChildNode(download, "EDI_Import");
                    // A missing InteractionGUID attribute makes the .Value read below throw, and
                    // that exception ends up wrapped in the DataAccessException further down.
                    interactionNode = Utility.GetChildNode(ediImportNode, "Interaction");
                    // A blank attribute leaves interactionGUID as Guid.Empty; otherwise the text
                    // must be a valid GUID or the constructor throws.
                    if (interactionNode.Attributes["InteractionGUID"].Value.Trim().Length > 0)
                    {
                        interactionGUID = new Guid(interactionNode.Attributes["InteractionGUID"].Value);
                    }

                    DownloadInfo dl = null;
                    entityID = interactionGUID.ToString();
                    Encore.DAL.Interface.BulkImport.IBulkImportDataAccess bulkImportDataAccess = (Encore.DAL.Interface.BulkImport.IBulkImportDataAccess)DIContext.GetObject("BulkImportDataAccess");
                    // Reads the interaction id recorded for this compliance entity; the conversion
                    // below needs it to be above 0.
                    interactionID = bulkImportDataAccess.GetImportEntityEncoreAnywhereID(companyID, Encore.EDI.DataContainers.EntityType.Compliance, entityID);
                    // Completed imports, documents that did not parse to device data and entities
                    // without an interaction id are skipped, leaving dl null.
                    if (deviceData != null && !bulkImportDataAccess.IsImportComplianceInteractionComplete(companyID, entityID) && interactionID > 0)
                    {
                        dl = ConvertXMLDeviceDataDownloadToDownloadInfo(deviceData, interactionType, patientID, interactionID);
                    }

                    if (dl != null && dl.PTD != null && dl.PTD.Sessions != null)
                    {
                        PSTD.PatientSummarizedTherapyData pstd = null;
                        int patientStartOfDayHour;
                        double timeZoneOffset;
                        GetTimeZoneOffsetAndSODHForPatient(dl.PatientId, out patientStartOfDayHour, out timeZoneOffset);

                        IList<PatientTherapyDeviceData> ptds = new List<PatientTherapyDeviceData>();
                        if (GetPTDsForPatientByDateRange(dl.PatientId, dl.PTD.StartRange, dl.PTD.EndRange, out ptds))
                        {
                            // Same summarization as the EDI insert: the new PTD alone, and the
                            // stored PTD of its range as the second list.
                            PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, new List<PatientTherapyDeviceData>() { dl.PTD }, ptds);
                            if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success) 
                            {
                                pstd = summarizationReturnStatus.PSTD;
                                SortedList<DateTime, PSTD.HealthStats> healthStatsHistory = SummarizedTherapyDataMerger.GetHealthStatsFromPSTD(pstd);
                                // The XML text is stored as ASCII bytes with type xmlCompliance,
                                // and the data-access layer sets insertTimeOut.
                                success = TherapyDeviceDataAccess.InsertEDITherapyDeviceData(companyID, dl, pstd, out insertTimeOut, System.Text.Encoding.ASCII.GetBytes(download.OuterXml), StoredTherapyDataTypes.xmlCompliance, healthStatsHistory);
                            }
                            else
                            {
                                // Distinguish a summarization timeout from other summarization failures.
                                if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.FailedTimeout)
                                {
                                    insertTimeOut = true;
                                    return false;
                                }
                                insertTimeOut = false;
                                return false;
                            }   
                        }
                        else
                        {
                            // A failed load of the stored PTD returns false without a timeout.
                            success = false;
                            insertTimeOut = false;
                        }
                    }
                    else
                    {
                        // Nothing to insert, whether skipped above or lacking sessions, is
                        // reported as success with no timeout.
                        success = true;
                        insertTimeOut = false;
                    }
                }
                catch (Exception ex)
                {
                    throw new Encore.Exception.DataAccessException("Error inserting xml compliance.", ex);
                }
            }
            else
            {
                insertTimeOut = false;
            }
            return success;
        }
        
        /// <summary>
        /// Inserts the XML therapy device data.
        /// </summary>
        /// <param name="download">The download.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="interactionID">The interaction ID.</param>
        /// <returns></returns>
        public static DeviceDataUploadStatus InsertXMLTherapyDeviceData(XmlDocument download, int patientID, out int interactionID)
        {
            // Imports a compliance XML document for a patient without the bulk-import bookkeeping
            // of the other overload. The status starts as SuccessfulWithTherapyData and stays so
            // when the document is null or yields no PTD with sessions; failures after conversion
            // give ErrorCantMatchPatient and exceptions give Error. The insert goes straight to
            // the data-access layer, without the transaction, questionnaires or notifications of
            // InsertTherapyDeviceData.
            DeviceDataUploadStatus uploadStatus = DeviceDataUploadStatus.SuccessfulWithTherapyData;
            interactionID = 0;
            // Looked up before the null check; -1 when the lookup fails.
            int companyID = GetCompanyIDWithPatientId(patientID);
            if (download != null)
            {
                try
                {
                    Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload deviceData = (Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload)TherapyDataParsing.ParseComplianceXML(download);
                   
                    // placeholder interaction type
                    Zentevik.Obtedex.TherapyDataContainers.InteractionTypes interactionType = Zentevik.Obtedex.TherapyDataContainers.InteractionTypes.EDIImput;

                    DownloadInfo dl = null;
                    if (deviceData != null)
                    {
                        // interactionID is still 0 here, so the DownloadInfo starts without an
                        // interaction id, and the value returned is read back from dl after the
                        // insert.
                        dl = ConvertXMLDeviceDataDownloadToDownloadInfo(deviceData, interactionType, patientID, interactionID);
                    }
                    if (dl != null && dl.PTD != null && dl.PTD.Sessions != null)
                    {
                        // Set the creator of the download.
                        dl.CreatedByGuid = GetCurrentUser().GUID;

                        // Summarize the therapy data
                        PSTD.PatientSummarizedTherapyData pstd = null;
                        int patientStartOfDayHour;
                        double timeZoneOffset;
                        GetTimeZoneOffsetAndSODHForPatient(dl.PatientId, out patientStartOfDayHour, out timeZoneOffset);

                        IList<PatientTherapyDeviceData> ptds = new List<PatientTherapyDeviceData>();
                        if (GetPTDsForPatientByDateRange(dl.PatientId, dl.PTD.StartRange, dl.PTD.EndRange, out ptds))
                        {
                            PSTD.SummarizationReturnStatus summarizationReturnStatus = TherapyDataSummarization.Summarize(timeZoneOffset, patientStartOfDayHour, new List<PatientTherapyDeviceData>() { dl.PTD }, ptds); 
                            if (summarizationReturnStatus.Status == PSTD.PTDSummarizationStatus.Success) 
                            {
                                pstd = summarizationReturnStatus.PSTD;
                                SortedList<DateTime, PSTD.HealthStats> healthStatsHistory = SummarizedTherapyDataMerger.GetHealthStatsFromPSTD(pstd);
                                // Stores the download, the XML as ASCII bytes of type
                                // xmlCompliance, the summary and the health statistics in one
                                // data-access call.
                                bool pstdInsert = TherapyDeviceDataAccess.InsertTherapyDeviceData(companyID, dl, pstd, System.Text.Encoding.ASCII.GetBytes(download.OuterXml), StoredTherapyDataTypes.xmlCompliance, healthStatsHistory);
                                if (!pstdInsert)
                                {
                                    uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
                                }
                                // Assigned even when the insert returned false.
                                interactionID = dl.InteractionId;
                            }
                            else
                            {
                                uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
                            }
                        }
                        else
                        {
                            uploadStatus = DeviceDataUploadStatus.ErrorCantMatchPatient;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError("Error inserting xml compliance.", ex, typeof(DataStore));
                    // Any exception, including a failed cast of the parse result or a failed
                    // time-zone lookup, is logged and reported as Error.
                    uploadStatus = DeviceDataUploadStatus.Error; 
                }
            }
            return uploadStatus;
        }

        /// <summary>
        /// Converts the XML device data download to a download info.
        /// </summary>
        /// <param name="deviceData">The device data.</param>
        /// <param name="interactionType">Type of the interaction.</param>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="interactionID">The interaction ID.</param>
        /// <returns></returns>
        private static DownloadInfo ConvertXMLDeviceDataDownloadToDownloadInfo(Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload deviceData, Zentevik.Obtedex.TherapyDataContainers.InteractionTypes interactionType, int patientID, int interactionID)
        {
            // Converts parsed XML device data into a DownloadInfo: sets the interaction type,
            // merges waveform data into sessions, validates, copies the model and serial numbers
            // only when the XML supplied them, takes the transport source from
            // XMLDeviceDataDownload's static TransportSource, and stamps the given patient and
            // interaction ids.
            DownloadInfo downloadInfo = null;
            downloadInfo = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(deviceData);
            downloadInfo.PTD.InteractionType = interactionType;
            TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(downloadInfo.PTD);
            TherapyDataValidation.ValidateTherapyDeviceData(downloadInfo.PTD);

            if (deviceData.ModelNumber != null)
            {
                downloadInfo.PTD.ModelNumber = deviceData.ModelNumber;
            }
            if (deviceData.SerialNumber != null)
            {
                downloadInfo.PTD.SerialNumber = deviceData.SerialNumber;
            }
            downloadInfo.PTD.TransportSource = global::Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload.TransportSource;
            downloadInfo.PatientId = patientID;
            downloadInfo.InteractionId = interactionID;
            return downloadInfo;
        }

        /// <summary>
        /// Inserts the device properties.
        /// </summary>
        /// <param name="deviceProperties">The device properties.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="deviceSN">The device SN.</param>
        /// <returns></returns>
        public static bool InsertDeviceProperties(IDictionary<MediaController.MCDevicePropertyNames, string> deviceProperties, int patientId, string deviceSN, string modelNumber, string deviceFirwareVersion)
        {
            // Extracts a device status from the property dictionary and, when that succeeds,
            // stores it in one transaction together with a bilevel trial expiration when one was
            // read. An extraction failure or exception gives false before any transaction is
            // opened; a failed insert or an exception during it rolls back and returns false.
            bool success = false;
            DeviceStatusDataContainer deviceStatus = null;
            DateTime biLevelExpiration = DateTime.MinValue;
            try
            {
                success = ExtractDeviceProperties(deviceProperties, deviceSN, modelNumber, deviceFirwareVersion, out deviceStatus, out biLevelExpiration);
            }
            catch(Exception ex)
            {
                Log.LogError("Exception while extracting device properties", ex, typeof(DataStore));
                success = false;
            }
            if (success)
            {
                IDALTransaction dalTransaction = (IDALTransaction)DIContext.GetObject("DALTransaction");
                try
                {
                    dalTransaction.BeginTransaction();
                    success = TherapyDeviceDataAccess.InsertDeviceStatus(deviceStatus);
                    
                    // Used to check if deviceStatus doesn't have any data
                    DateTime dtSessionCheck = new DateTime(1970, 1, 1);
					// An expiration whose date equals DateTime.MinValue's date, which is what
					// ExtractDeviceProperties leaves when no trial properties were read, or 1
					// January 1970 is not stored, and the status alone is committed.
					if (success && !Utility.AreDatesEqual(biLevelExpiration.Date, DateTime.MinValue.Date) &&
                        !Utility.AreDatesEqual(biLevelExpiration.Date, dtSessionCheck.Date)
                        )
                    {
                        success = TherapyDeviceDataAccess.InsertBiLevelTrialExpiration(patientId, biLevelExpiration);
                    }
                    
                    if (success)
                    {
                        dalTransaction.CommitTransaction();
                    }
                    else
                    {
                        dalTransaction.RollbackTransaction();
                    }
                }
                catch (Exception ex)
                {
                    dalTransaction.RollbackTransaction();
                    success = false;
                    Log.LogError("Exception while inserting device properties", ex, typeof(DataStore));
                }
            }
            return success;
        }

        /// <summary>
        /// Inserts the device properties.
        /// </summary>
        /// <param name="deviceState">State of the device.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="deviceSN">The device Serial Number.</param>
        /// <returns></returns>
        public static bool InsertDeviceProperties(IDictionary<DevicePropertyNames, string> deviceState, int patientId, string deviceSN, string modelNumber, string deviceFirwareVersion)
        {
            // Translates the property names to MCDevicePropertyNames keys first; an unmapped name
            // throws before the other overload enters its try blocks.
            return InsertDeviceProperties(MapDeviceStates(deviceState), patientId, deviceSN, modelNumber, deviceFirwareVersion);
        }

        /// <summary>
        /// Extracts the device properties from the --Dictionary of Mapped Values-- and 
        /// converts them to the conventions correct DotNet type and places them in the correct outbound
        /// DotNet type
        /// </summary>
        /// <param name="deviceProperties">Dictionary of mapped values </param>
        /// <param name="deviceSN">serial number for the device in question</param>
        /// <param name="modelNumber">model number for the device in question</param>
        /// <param name="deviceFirwareVersion">device firmware version for the device in question</param>
        /// <param name="deviceStatus">strongly typed container for the input data filled</param>
        /// <param name="biLevelExpiration">bilevel expiration date time object</param>
        /// <returns></returns>
        public static bool ExtractDeviceProperties(IDictionary<MediaController.MCDevicePropertyNames, string> deviceProperties, string deviceSN, string modelNumber, string deviceFirwareVersion, out DeviceStatusDataContainer deviceStatus, out DateTime biLevelExpiration)
        {
            // deviceStatus is always created with the serial number, model number and firmware
            // version, even when the method returns false, and a null or empty dictionary returns
            // false. If none of the twelve trial properties is present the trial block is skipped
            // and success stays true; if any one is present all twelve must be present and parse,
            // and the first that does not logs an error and stops the chain with false, leaving
            // the fields set so far in place.
            bool success = true;
            string value = null;
            int iValue = 0;
            uint uValue = 0;
            deviceStatus = new DeviceStatusDataContainer(deviceSN, modelNumber, deviceFirwareVersion);
            biLevelExpiration = DateTime.MinValue;
            try
            {
                if (deviceProperties != null && deviceProperties.Count > 0)
                {
                    // This checks to make sure at least 1 of the properties from the trial mode announcement message are there. There is a possibility that one of the properties wasn't there, 
                    // and thus is set to "false". 
                    if (isAutoTrialPropertiesExists(deviceProperties))
                    {
                        // Each step repeats one pattern, TryGetValue then Int32.TryParse, and both
                        // must succeed. Counts are stored as ints and flags become true for any
                        // non-zero number, so "1" and "2" give true and "0" gives false, while
                        // text such as "true" does not parse and fails.
                        success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.TotalAutoTrialDays, out value) && Int32.TryParse(value, out iValue);
                        if (success)
                        {
                            deviceStatus.TotalAutoIQTrialDays = iValue;
                        }
                        else
                        {
                            Log.LogError("Could not find TotalAutoTrialDays", typeof(DataStore));
                            success = false;
                        }
                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.AutoTrialRxDaysIssued, out value) && Int32.TryParse(value, out iValue);
                            if (success)
                            {
                                deviceStatus.AutoTrialRxDaysIssued = iValue;
                            }
                            else
                            {
                                Log.LogError("Could not find AutoTrialRxDaysIssued", typeof(DataStore));
                                success = false;
                            }
                        }
                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.AutoTrialRxDaysUsed, out value) && Int32.TryParse(value, out iValue);
                            if (success)
                            {
                                deviceStatus.AutoTrialRxDaysUsed = iValue;
                            }
                            else
                            {
                                Log.LogError("Could not find AutoTrialRxDaysUsed", typeof(DataStore));
                                success = false;
                            }
                        }
                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.IsInCPAPCheckMode, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.IsInCPAPCheckMode = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find IsInAutoCheckMode", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.IsInAutoTrialMode, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.IsInAutoTrialMode = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find IsInAutoTrialMode", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.ContinuousTherapyHoursAchieved, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.ContinuousTherapyHoursAchieved = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find ContinuousTherapyHoursAchieved", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.MinimumTherapyHoursAchieved, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.MinimumTherapyHoursAchieved = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find MinimumTherapyHoursAchieved", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.AutoBiLevelTrialCapable, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.AutoBiLevelTrialCapable = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find AutoBiLevelTrialCapable", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.BiLevelTrialCapable, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.BiLevelTrialCapable = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find BiLevelTrialCapable", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.AutoTrialCapable, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.AutoTrialCapable = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find AutoTrialCapable", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.CPAPCheckCapable, out value) && Int32.TryParse(value, out iValue);

                            if (success)
                            {
                                deviceStatus.CPAPCheckCapable = (iValue != 0);
                            }
                            else
                            {
                                Log.LogError("Could not find AutoCheckCapable", typeof(DataStore));
                                success = false;
                            }
                        }

                        if (success)
                        {
                            // The expiration is parsed as an unsigned 32-bit value and turned into
                            // a DateTime by Conversions.CtimeStructureToDateTime; a value outside
                            // the unsigned range fails the parse.
                            success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.BiLevelTrialExpiration, out value) && UInt32.TryParse(value, out uValue);

                            if (success)
                            {
                                biLevelExpiration = Conversions.CtimeStructureToDateTime(uValue);
                            }
                            else
                            {
                                Log.LogError("Could not find BiLevelTrialExpiration", typeof(DataStore));
                                success = false;
                            }
                        }
                    }

                    // GPAPCapable is optional and read only when present and everything before it
                    // succeeded; present but unparsable returns false without a log entry.
                    if (success && deviceProperties.ContainsKey(MediaController.MCDevicePropertyNames.GPAPCapable))
                    {
                        success = deviceProperties.TryGetValue(MediaController.MCDevicePropertyNames.GPAPCapable, out value) && Int32.TryParse(value, out iValue);

                        if (success)
                        {
                            deviceStatus.GPAPCapable = (iValue != 0);
                        }
                    }
                }
                else
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while extracting device properties", ex, typeof(DataStore));
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Inserts the COMPLIANCE VIC90.
        /// </summary>
        /// <param name="complianceVIC">The compliance VIC.</param>
        /// <param name="validationResults">The validation results.</param>
        /// <returns></returns>
        public static VIC90UploadStatus InsertComplianceVIC90(ComplianceVIC90InteractionData complianceVIC, out ValidationResults validationResults)
        {
            // Validates and stores a VIC90 record. Returns DeviceBLLError when the container is
            // null or its PatientID is not positive, ValidationError when the validator returns
            // any result at all, Success after the insert, and DataLayerError when anything
            // throws.
            VIC90UploadStatus status = VIC90UploadStatus.DeviceBLLError;
            validationResults = new ValidationResults();
            try
            {
                if (complianceVIC != null && complianceVIC.PatientID > 0)
                { 
                    // validate the VIC90 to be storedto the database
                    IComplianceVIC90Validator complianceVIC90Validator = new Encore.BL.Validation.ComplianceVIC90Validator();
                    validationResults.AddAllResults(complianceVIC90Validator.Validate(complianceVIC));
                    // Any returned validation result blocks the save.
                    if (validationResults.Count > 0)
                    {
                        status = VIC90UploadStatus.ValidationError;
                    }
                    else
                    {
                        // Resolved directly from the DI container here rather than through the
                        // PatientTherapyDataDataAccess property.
                        IPatientTherapyDataDataAccess pTDataAccess = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");

                        // save the VIC
                        pTDataAccess.InsertComplianceVIC90Data(complianceVIC);

                        status = VIC90UploadStatus.Success;
                    }
                }
                else
                {
                    Log.LogError("InsertComplianceVIC90 : VIC 90 container passed in was null or missing patient id. Cannot save VIC90.", typeof(DataStore));
                }
               
            }
            catch (Exception ex)
            {
                status = VIC90UploadStatus.DataLayerError;  
                Log.LogError("InsertComplianceVIC90 : Exception encountered while inserting VIC 90. The patient ID was : " + complianceVIC.PatientID + ". VIC 90 code was : "+complianceVIC.VIC90Code, ex, typeof(DataStore));
            }
            return status;
        }

        /// <summary>
        /// Validates the and populate compliance VIC interaction from raw.
        /// </summary>
        /// <param name="complianceVICCode">The compliance VIC code.</param>
        /// <param name="rawVIC90Data">The raw VIC90 data.</param>
        /// <param name="vic90InteractionData">The vic90 interaction data.</param>
        /// <returns></returns>
        private static ValidationResults ValidateAndPopulateComplianceVICInteractionFromRaw(string complianceVICCode, Zentevik.Obtedex.TherapyDataContainers.ComplianceVIC90RawData rawVIC90Data, out ComplianceVIC90InteractionData vic90InteractionData)
        {
            // Fills a ComplianceVIC90InteractionData from a raw VIC90 decode and validates it. The
            // VIC's day code must match the code generated for yesterday, today or tomorrow in
            // UTC; without a match a validation error is added, the date fields stay unset and the
            // validator is not run. The returned results are empty only when the day code matched
            // and the validator added nothing.
            ValidationResults validationResults = new ValidationResults();
            vic90InteractionData = new ComplianceVIC90InteractionData();
            
            // populate the data for the VIC code to be saved.
            vic90InteractionData.VIC90Code = complianceVICCode;
            vic90InteractionData.AverageCode = rawVIC90Data.AverageCode;
            vic90InteractionData.AverageTherapyHoursPerDay = rawVIC90Data.AverageTherapyHours;
            // A raw ninety-day count of 91 and a best-thirty-day count of 31 are stored as null
            // rather than as numbers, and 91 also marks the ninety-day range as not achieved.
            // Example: a ninety-day count of 60 is stored as 60 with the range achieved.
            vic90InteractionData.CompliantDaysIn90DayPeriod = rawVIC90Data.NinetyDayDaysGreaterThanFour == 91? (byte?)null: rawVIC90Data.NinetyDayDaysGreaterThanFour;
            vic90InteractionData.CompliantDaysIn30DayPeriod = rawVIC90Data.BestThirtyDayDaysGreaterThanFour == 31? (byte?)null : rawVIC90Data.BestThirtyDayDaysGreaterThanFour;
            vic90InteractionData.NinetyDayRangeAchieved = rawVIC90Data.NinetyDayDaysGreaterThanFour == 91? false : true;
            
            // Generate the EndDate starting from yesterday to tomorrow. This is how we identify a VIC generation date.
            TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0, 0);
            // Dates are UTC calendar days. Example: on 10 May UTC the loop checks 9, 10 and 11 May
            // in that order and takes the first whose generated day code equals the raw one.
            DateTime runningDateTime = DateTime.UtcNow.Date.Subtract(timeSpan); // indicates the yesterday's date.
            DateTime? vicGenerationDate = null;
            for (int i = 0; i < 3; i++)
            {
                byte vic90DayCode = Utility.GenerateVIC90DayCode(runningDateTime);
                if (vic90DayCode == rawVIC90Data.DayCode)
                {
                    vicGenerationDate = runningDateTime;
                    break;
                }
                runningDateTime = runningDateTime.Add(timeSpan);
            }

            if (!vicGenerationDate.HasValue)
            {
                validationResults.AddResult(new ValidationResult("Invalid day code. The VIC code is out of allowed date range. The code must be generated within yesterday, today or tomorrow", null, "ComplianceVIC90VR_InvalidDayCode", "ComplianceVIC90VR_InvalidDayCode", null));
            }
            else
            {
                // populate the end date
                vic90InteractionData.EndDate = vicGenerationDate.Value;
                if(vic90InteractionData.NinetyDayRangeAchieved)
                {
                    // valid start date
                    vic90InteractionData.StartDate = vic90InteractionData.EndDate.Subtract(new  TimeSpan(90,0,0,0));

                    // check for valid days with usage in the 90 day period
                    vic90InteractionData.DaysWithUsageIn90DayPeriod = rawVIC90Data.NinetyDayDaysGreaterThanZero;
                    // Only indexes from 30 to 90 place a best thirty days inside the window.
                    // Example: StartDate D and index 45 give Best30EndDate D plus 45 days and
                    // Best30StartDate D plus 15 days; an index of 20 or 95 leaves both null.
                    if (rawVIC90Data.BestThirtyDayIndex >= 30 && rawVIC90Data.BestThirtyDayIndex <= 90)
                    {
                        vic90InteractionData.Best30EndDate = vic90InteractionData.StartDate.Add(new TimeSpan((int)rawVIC90Data.BestThirtyDayIndex, 0, 0, 0));
                        vic90InteractionData.Best30StartDate = vic90InteractionData.Best30EndDate.Value.Subtract(new TimeSpan(30, 0, 0, 0));
                    }
                    else
                    {
                        vic90InteractionData.Best30EndDate = null;
                        vic90InteractionData.Best30StartDate = null;
                    }
                }
                else
                {
                    // When the ninety-day range was not reached, the start is EndDate minus the
                    // days-with-usage count, so 20 puts StartDate 20 days before EndDate.
                    vic90InteractionData.StartDate = vic90InteractionData.EndDate.Subtract(new TimeSpan(rawVIC90Data.NinetyDayDaysGreaterThanZero, 0, 0, 0, 0));
                    vic90InteractionData.Best30EndDate = null;
                    vic90InteractionData.Best30StartDate = null;

                    // 90 day period will be populated with invalid or number of day with usage
                    vic90InteractionData.DaysWithUsageIn90DayPeriod = null;
                }
                // InteractionTime and LastUpdateTime are the processing time, not the VIC
                // generation date.
                vic90InteractionData.InteractionTime = DateTime.UtcNow;
                vic90InteractionData.LastUpdateTime = DateTime.UtcNow;

                // validate the VIC90 to be storedto the database
                IComplianceVIC90Validator complianceVIC90Validator = new Encore.BL.Validation.ComplianceVIC90Validator();
                validationResults.AddAllResults(complianceVIC90Validator.Validate(vic90InteractionData));    
            }

            return validationResults;
        }

        /// <summary>
        /// Gets all smart card download statistics in a company and date range.
        /// </summary>
        /// <param name="companyID">The company ID</param>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <returns></returns>
        public static IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
        {
            // Returns null both when the data-access call throws and when it returns null; the
            // exception is dropped without logging, so a null result alone does not tell an error
            // from an empty lookup.
            IList<SmartCardDownloadStatistics> smartcardStats = null;
            try
            {
                smartcardStats = TherapyDeviceDataAccess.GetInvalidSmartCardsByCompany(companyID, startDate, endDate);
            }
            catch (Exception)
            {
            }
            return smartcardStats;
        }

        /// <summary>
        /// Gets one smart card download statistics by id.
        /// </summary>
        /// <param name="invalidSmartCardID">The id</param>
        /// <returns></returns>
        public static SmartCardDownloadStatistics GetInvalidSmartCardsByID(int invalidSmartCardID)
        {
            // Same pattern as above: any exception is dropped and null is returned.
            SmartCardDownloadStatistics smartcardStat = null;
            try
            {
                smartcardStat = TherapyDeviceDataAccess.GetInvalidSmartCardsByID(invalidSmartCardID);
            }
            catch (Exception)
            {
            }
            return smartcardStat;
        }

        /// <summary>
        /// Gets all invalid UDF downloads.
        /// </summary>
        /// <param name="companyID">The company ID.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns></returns>
        public static IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyID, DateTime? startDate, DateTime? endDate)
        {
            // Same pattern: any exception is dropped and null is returned.
            IList<InvalidUDFDownload> invalidUDFDownloads = null;
            try
            {
                invalidUDFDownloads = TherapyDeviceDataAccess.GetInvalidUDFDownloadsByCompany(companyID, startDate, endDate);
            }
            catch (Exception)
            {
            }
            return invalidUDFDownloads;
        }

        /// <summary>
        /// Gets one invalid UDF download by id.
        /// </summary>
        /// <param name="invalidUDFDownloadID">The invalid UDF download ID.</param>
        /// <returns></returns>
        public static InvalidUDFDownload GetInvalidUDFDownloadByID(int invalidUDFDownloadID)
        {
            // Same pattern: any exception is dropped and null is returned.
            InvalidUDFDownload invalidUDFDownload = null;
            try
            {
                invalidUDFDownload = TherapyDeviceDataAccess.GetInvalidUDFDownloadByID(invalidUDFDownloadID);
            }
            catch (Exception)
            {
            }
            return invalidUDFDownload;
        }

        /// <summary>
        /// Gets a list of UDF error types based on a specific UDF download.
        /// </summary>
        /// <param name="invalidUDFDownloadID">The invalid UDF download ID.</param>
        /// <returns></returns>
        public static IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int invalidUDFDownloadID)
        {
            // Same pattern: any exception is dropped and null is returned.
            IList<UDFParserErrorType> errorTypes = null;
            try
            {
                errorTypes = TherapyDeviceDataAccess.GetInvalidUDFDownloadErrorsByID(invalidUDFDownloadID);
            }
            catch (Exception)
            {
            }
            return errorTypes;
        }

        #region MyRegion
        /// <summary>
        /// Gets the therapy data interactions by patient.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns></returns>
        public static List<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(int patientID, DateTime? startDate, DateTime? endDate)
        {
            // Pass-through with no exception handling; errors from the data-access layer reach the
            // caller.
            return TherapyDeviceDataAccess.GetTherapyDataInteractionsByPatient(patientID, startDate, endDate);
        }

        /// <summary>
        /// Returns the stored record as it is, without converting raw bytes or attaching waveforms;
        /// an exception is logged and gives false with rawTherapyData null.
        /// </summary>
        public static bool GetRawTherapyDataForInteractionID(int interactionID, out PatientTherapyDeviceDataRaw rawTherapyData)
        {
            bool success = false;
            rawTherapyData = null;

            try
            {
                success = PTDDataAccess.LoadByInteractionID(interactionID, out rawTherapyData);
            }
            catch (Exception ex)
            {
                success = false;
                Log.LogError("Unable to retrieve PTD by interaction. Interaction ID is : " + interactionID, ex, typeof(DataStore));
            }

            return success;
        }

        /// <summary>
        /// Gets the PTD for interaction ID.
        /// </summary>
        /// <param name="interactionID">The interaction ID.</param>
        /// <param name="ptd">The PTD.</param>
        /// <returns></returns>
        public static bool GetPTDForInteractionID(int interactionID, out PatientTherapyDeviceData ptd)
        {
            PatientTherapyDeviceDataRaw ptdRaw;
            // The load is outside the try, so its exceptions reach the caller. The returned flag
            // is the load's result even when ptd comes back null; only an exception while
            // processing turns it false.
            bool success = PTDDataAccess.LoadByInteractionID(interactionID, out ptdRaw);
            ptd = null;
            try
            {
                ptd = ProcessPatientTherapyDeviceDataRaw(ptdRaw);
            }
            catch (Exception ex)
            {
                success = false;
                Log.LogError("Unable to retrieve PTD by interaction. Interaction ID is : " + interactionID, ex, typeof(DataStore));
            }
            return success;
        }

        /// <summary>
        /// Gets the PT ds for patient.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="ptds">The ptds.</param>
        /// <returns></returns>
        public static bool GetPTDsForPatientID(int patientID, out IList<PatientTherapyDeviceData> ptds)
        {
            // Resolves PTDDataAccess directly from the container instead of using the cached
            // property. Records that convert to null are dropped; a record whose processing throws
            // makes the method return false at once, with ptds holding only the records before it.
            // Exceptions from the load itself are not caught.
            IPTDDataAccess data = (IPTDDataAccess)DIContext.GetObject("PTDDataAccess");
            ptds = new List<PatientTherapyDeviceData>();
            System.Collections.Generic.IList<Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceDataRaw> iptddrs;
            bool success = data.LoadByPatientID(patientID, out iptddrs);
            foreach (Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceDataRaw ptdRaw in iptddrs)
            {
                try
                {
                    PatientTherapyDeviceData ptd = ProcessPatientTherapyDeviceDataRaw(ptdRaw);
                    if (ptd != null)
                    {
                        ptds.Add(ptd);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError("Unable to populate PTD list", ex, typeof(DataStore));
                    return false;
                }
            }
            return success;
        }

        public static bool GetPTDsForTimeSpan(int patientID, TimeSpan amountOfDataToRecalc, out IList<PatientTherapyDeviceData> ptds, out IList<DownloadDateRange> downloadDateRanges)
        {
            IList<PatientTherapyDeviceDataRaw> iptddrs = null;
            ptds = new List<PatientTherapyDeviceData>();
            downloadDateRanges = new List<DownloadDateRange>();
            // The window ends at the last compliance date; without one nothing is loaded and the
            // method returns true with both lists empty.
            DateTime? lastComplianceDate = PatientTherapyDataDataAccess.GetLastComplianceDate(patientID);
            bool success = true;
            if (lastComplianceDate.HasValue)
            {
                // Example: a last compliance date of 30 June and a span of 30 days loads from 31
                // May.
                DateTime startDate = lastComplianceDate.Value - amountOfDataToRecalc;
                // This overload also fills downloadDateRanges, which
                // RecalculateTherapyDataByPatient uses for the suspect reset.
                success = PTDDataAccess.LoadByTimeSpan(patientID, startDate, lastComplianceDate.Value, ref iptddrs, ref downloadDateRanges);
                foreach (Zentevik.Obtedex.TherapyDataContainers.PTD.PatientTherapyDeviceDataRaw ptdRaw in iptddrs)
                {
                    try
                    {
                        PatientTherapyDeviceData ptd = ProcessPatientTherapyDeviceDataRaw(ptdRaw);
                        if (ptd != null)
                        {
                            ptds.Add(ptd);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("Unable to populate PTD list", ex, typeof(DataStore));
                        return false;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Gets PT ds for patient by date range.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="ptds">The ptds.</param>
        /// <returns></returns>
        public static bool GetPTDsForPatientByDateRange(int patientID, DateTime startDate, DateTime endDate, out IList<PatientTherapyDeviceData> ptds)
        {
            // Loads the raw records for startDate to endDate and converts them all; any exception
            // from the load or from converting a single record is logged and returns false, which
            // makes the insert paths stop without summarizing.
            ptds = new List<PatientTherapyDeviceData>();
            IList<PatientTherapyDeviceDataRaw> iptddrs = new List<PatientTherapyDeviceDataRaw>();
            bool success = true;
            try
            {
                success = PTDDataAccess.LoadByTimeSpan(patientID, startDate, endDate, ref iptddrs);
                // ProcessPatientTherapyDeviceDataRaws has no catch of its own, so one bad record
                // fails the whole range.
                ptds = ProcessPatientTherapyDeviceDataRaws(iptddrs);
                return success;
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to retrieve PTDs by date range", ex, typeof(DataStore));

                return false;
            }
        }

        /// <summary>
        /// Processes the patient therapy device data raws.
        /// </summary>
        /// <param name="ptddrs">The ptddrs.</param>
        /// <returns></returns>
        public static IList<PatientTherapyDeviceData> ProcessPatientTherapyDeviceDataRaws(IList<PatientTherapyDeviceDataRaw> ptddrs)
        {
            // Converts each record in order and drops those that convert to null; an exception
            // from any record propagates to the caller.
            IList<PatientTherapyDeviceData> ptds = new List<PatientTherapyDeviceData>();
            PatientTherapyDeviceData ptd = null;
            foreach (PatientTherapyDeviceDataRaw ptddr in ptddrs)
            {
                ptd = ProcessPatientTherapyDeviceDataRaw(ptddr);
                if (ptd != null)
                {
                    ptds.Add(ptd);
                }
            }
            return ptds;

        }

        /// <summary>
        /// Processes the patient therapy device data raw.
        /// </summary>
        /// <param name="ptddr">The ptddr.</param>
        /// <returns></returns>
        public static PatientTherapyDeviceData ProcessPatientTherapyDeviceDataRaw(PatientTherapyDeviceDataRaw ptddr)
        {
            // Turns a stored record back into a usable PTD. plainTherapyData records already hold
            // the PTD object, which is taken as stored, gets its suspect flag from the record and
            // is validated. Other types are rebuilt from the raw bytes for their stored type and
            // get interaction id, transport, serial and model numbers, firmware version, modem id
            // and suspect flag from the record. Stored waveform channels are then attached, and
            // for rebuilt PTD also merged into their sessions.
            PatientTherapyDeviceData ptd = null;
            if (ptddr.StoredTherapyDataType == StoredTherapyDataTypes.plainTherapyData)
            {
                ptd = ptddr.PTD;
                ptd.IsSuspectData = ptddr.DownloadIsSuspect;
                Zentevik.Obtedex.TherapyParsing.Main.TherapyDataValidation.ValidateTherapyDeviceData(ptd);
            }
            else
            {
                // A null result from the conversion skips the field copies and the waveform step,
                // and the list helpers drop the record.
                ptd = Zentevik.Obtedex.TherapyParsing.Main.TherapyDataConversion.ConvertByteArrayToPTD(ptddr.RawTherapyData, ptddr.StoredTherapyDataType);
                if (ptd != null)
                {
                    ptd.DownloadInteractionID = ptddr.InteractionID;
                    ptd.TransportSource = ptddr.TransportType;
                    ptd.SerialNumber = ptddr.SerialNumber;
                    ptd.ModelNumber = ptddr.ModelNumber;
                    ptd.DeviceFirmwareVersion = ptddr.DeviceFirmwareVersion;
                    ptd.ModemEncoreID = ptddr.ModemEncoreID;
                    ptd.IsSuspectData = ptddr.DownloadIsSuspect;
                }
            }
            if (ptd != null)
            {
                // Uses the PTD's DownloadInteractionID, which for plain records is whatever the
                // stored object carries and for rebuilt ones is the record's InteractionID.
                FindWaveformsForInteractionAndAttachToPTD(ptd.DownloadInteractionID, ptd);
                if (ptddr.StoredTherapyDataType != StoredTherapyDataTypes.plainTherapyData)
                {
                    Zentevik.Obtedex.TherapyParsing.Main.TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
                }
            }
            return ptd;
        }

        /// <summary>
        /// Gets a PSTD populated with summarized therapy data, whose interaction ID matches the one that was passed in.
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="interactionID">The unique interaction identifier.</param>
        /// <returns>True if the value found (even if no values corresponded to the passed in interaction ID), false if there was an error.</returns>
        public static bool GetPSTDForInteractionID(int patientID, int interactionID, out PSTD.PatientSummarizedTherapyData pstd)
        {
            bool success = true;
            pstd = null;

            try
            {
                pstd = SummarizedTherapyDataRetriever.GetPSTD(patientID, interactionID);
            }
            catch (Exception ex)
            {
                Log.LogError("Error getting PSTD by InteractionID: " + interactionID, ex, typeof(DataStore));
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Get the app session id of the latest therapy data of an interaction with the
        /// specified serial number and for the specified patient
        /// </summary>
        /// <param name="patientGuid">The patient's GUID</param>
        /// <param name="deviceSerialNumber">The device's serial number</param>
        /// <returns>The application session id of the most recent therapy data of an interaction with the specified serial number and for the specified patient</returns>
        public static uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string deviceSerialNumber)
        {
            // Pass-through; exceptions are not caught, and the same holds for the overload below.
            return TherapyDeviceDataAccess.GetLatestPatientAppSessionIdBySerial(patientGuid, deviceSerialNumber);
        }

        /// <summary>
        /// Get the app session id of the latest therapy data of an interaction with the
        /// specified serial number and for the specified patient
        /// </summary>
        /// <param name="patientID">The patient Id</param>
        /// <param name="deviceSerialNumber">The device's serial number</param>
        /// <returns>The application session id of the most recent therapy data of an interaction with the specified serial number and for the specified patient</returns>
        public static uint GetLatestPatientAppSessionIdBySerial(int patientID, string deviceSerialNumber)
        {
            return TherapyDeviceDataAccess.GetLatestPatientAppSessionIdBySerial(patientID, deviceSerialNumber);
        }

        /// <summary>
        /// Finds the waveforms for interaction and attach to PTD.
        /// </summary>
        /// <param name="interactionID">The interaction ID.</param>
        /// <param name="ptd">The ptd.</param>
        public static void FindWaveformsForInteractionAndAttachToPTD(int interactionID, PatientTherapyDeviceData ptd)
        {
            // Collects the PTD's session ids and asks for all waveform channels stored for those
            // sessions under the interaction. When any are found, the whole dictionary becomes
            // ChannelSets and every session with an entry is flagged HasPeriodicData; flags are
            // only set here, never cleared. No channels gives an empty ChannelSets, and a PTD
            // without sessions is left untouched.
            if (ptd != null && ptd.Sessions != null)
            {
                List<uint> sessionIDList = new List<uint>();
                foreach (TherapySession session in ptd.Sessions)
                {
                    sessionIDList.Add(session.SessionID);
                }
                if (sessionIDList.Count > 0)
                {
                    IDictionary<uint, List<Channel>> ptdWaveformChannels = null;
                    // ptdWaveformChannels starts as null and must be assigned by
                    // GetAllWaveformChannels before Count is read below.
                    PTDDataAccess.GetAllWaveformChannels(interactionID, sessionIDList, ref ptdWaveformChannels);
                    if (ptdWaveformChannels.Count > 0)
                    {
                        ptd.ChannelSets = ptdWaveformChannels;
                        foreach (TherapySession session in ptd.Sessions)
                        {
                            List<Channel> periodicDataList;
                            if (ptdWaveformChannels.TryGetValue(session.SessionID, out periodicDataList))
                            {
                                session.HasPeriodicData = true;
                            }
                        }
                    }
                    else
                    {
                        ptd.ChannelSets = new Dictionary<uint, List<Channel>>();
                    }
                }
            }
        }

        /// <summary>
        /// Handles clearing of AR settings.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <param name="deviceClearFromDownloadDate">The DateTime of the clear that happened.</param>
        /// <param name="serialNumber">The device serial number.</param>
        /// <param name="companyID">The company ID.</param>
        private static void HandleClearMessages(int patientID, DateTime deviceClearFromDownloadDate, string serialNumber, int companyID)
        {
            // Acts only when the patient has a message interaction, meaning InteractionID above 0,
            // and the clear in the download is later than that interaction's DeliveryStateTime;
            // the patient's messages are then updated for the clear with the serial number and
            // company.
            IRetrievePatientMessages msgRetriever = PatientDeviceMessageFactory.GetObject<IRetrievePatientMessages>();

            // Get the message info for the patient (DateTime)
            MessageInteraction msgInteraction = msgRetriever.GetPatientMessagesInteractionByPatient(patientID);

            // Does the cleared datetime in patient download occur after the DeliveryStateTime(Last Cleared) on currently assigned messages?
            if (msgInteraction.InteractionID > 0 && deviceClearFromDownloadDate > msgInteraction.DeliveryStateTime)
            {
                IProcessPatientMessages msgProcessor = PatientDeviceMessageFactory.GetObject<IProcessPatientMessages>();
                msgProcessor.UpdateDueToDeviceClearedPatientMessages(patientID, deviceClearFromDownloadDate, serialNumber, companyID);  
            }
        }

        /// <summary>
        /// Gets the device cleared from download.
        /// </summary>
        /// <param name="dl">The DownloadInfo used to process the data with.</param>
        /// <returns></returns>
        private static DateTime? GetDeviceClearedFromDownload(DownloadInfo dl)
        {
            // Returns the latest timestamp among UserEventError diagnostics with code 32788, or
            // null when none match or the download has no diagnostics. Example: matching entries
            // on 3 and 7 January give 7 January.
            if (dl == null || dl.DeviceDiagnostics == null)
            {
                return null;
            }

            // Sort the list descending for latest timestamp
            IList<DateTime> resultsSortDescending = dl.DeviceDiagnostics
                .Where(d => d.Category == Zentevik.Obtedex.TherapyDataContainers.DeviceDiagnosticCategory.UserEventError && d.Code == 32788)
                .OrderByDescending(d => d.Timestamp)
                .Select(d => d.Timestamp)
                .ToList();

            if (resultsSortDescending.Count > 0)
            {
                return resultsSortDescending[0];
            }

            return null;
        }

        /// <summary>
        /// Gets the current user.
        /// </summary>
        /// <returns></returns>
        private static Encore.DataContainers.People.Person GetCurrentUser()
        {
            // Same user lookup as GetCurrentUserGuid but returns the whole person, whose GUID and
            // Id are used by the XML insert and the performance-check container.
            Encore.BL.Security.UserManagement usrMan = new Encore.BL.Security.UserManagement();
            DataContainers.People.Person person = usrMan.GetUserByName(Thread.CurrentPrincipal.Identity.Name).WhoAmI;
            return person;
        }

        #endregion

        #region performance check
        /// <summary>
        /// Parses a list of obfuscated device performance check codes and populates all of the resulting data.
        /// </summary>
        /// <param name="obfuscatedCodes">The list of obfuscated codes to populate the data with.</param>
        /// <returns></returns>
        public static DevicePerformanceCheckParseResults ParseAndPopulatePerformanceCheckCodes(List<string> obfuscatedCodes)
        {
            // Decodes a list of performance-check codes into results.PerformanceCodes, collecting
            // problems in results.ValidationResults rather than throwing. A null or empty list, or
            // a list whose combined version is UNKNOWN, gives one validation result and no codes.
            DevicePerformanceCheckParseResults results = new DevicePerformanceCheckParseResults();
            if (obfuscatedCodes == null || obfuscatedCodes.Count <= 0)
            {
                Log.LogError("ParseAndPopulatePerformanceCheckCodes :  Cannot parse performance check code. Null or empty code list was provided", typeof(DataStore));
                results.ValidationResults.AddResult(new ValidationResult("LIst is empty, No Codes passed", null, "PerformanceCheck_EmptyListPassed", "PerformanceCheck_EmptyListPassed", null));
                return results;
            }

            // The version is worked out from the whole list before the try, so an exception here
            // reaches the caller.
            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion version = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.GetPerformanceCheckVersion(obfuscatedCodes);
            try
            {
                if (version != Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion.UNKNOWN)
                {
                    foreach (string code in obfuscatedCodes)
                    {
                        // we are not passing in version since we have already determined it.
                        Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeRawParseResult result = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.DecodeObfuscatedPerformanceCheckCodeRaw(code, Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion.V1_0);
                        // Codes are decoded in list order; the first failure adds a validation
                        // result with that code and its status and stops the loop, so codes
                        // decoded before it stay in PerformanceCodes.
                        if (result.Successful)
                        {
                            results.PerformanceCodes.Add(result.ParsedCode);
                        }
                        else
                        {
                            results.ValidationResults.AddResult(new ValidationResult("Error Decoding Perf Check Code", code, "PerformanceCheck_CodeError", result.Status.ToString(), null));
                            break;
                        }
                    }
                }
                else
                {
                    Log.LogError("ParseAndPopulatePerformanceCheckCodes :  Bad performance check version, invalid combination of codes", typeof(DataStore));
                    results.ValidationResults.AddResult(new ValidationResult("Bad performance check version, Invalid combination of codes", null, "PerformanceCheck_BadVersion", "PerformanceCheck_BadVersion", null));
                }
            }
            catch (Exception ex)
            {
                // An exception adds one validation result carrying the whole list and the
                // exception message, and logs every code followed by " - ", so two codes A and B
                // appear as "A - B - ".
                results.ValidationResults.AddResult(new ValidationResult("Exception Occured wwhile Decoding performance Check codes", obfuscatedCodes, "PerformanceCheck_ExceptionOccured", ex.Message, null));
                string codes = string.Empty;
                foreach (string obsCode in obfuscatedCodes)
                {
                    codes += obsCode + " - ";
                }
                Log.LogError("ParseAndPopulatePerformanceCheckCodes: An exception was encountered while parsing Performance Check codes. The obfuscated codes were " + codes, ex, typeof(DataStore));
            }

            return results;
        }

        /// <summary>
        /// Parses a prepopulated raw performance check code into a performance check code.
        /// </summary>
        /// <param name="rawCode">The raw code to parse.</param>
        /// <param name="version">The performance check version to parse to.</param>
        /// <returns>The parsed performance check code, or null if there was a problem with the parsing.</returns>
        public static Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckBase ParsePerformanceCheckRaw(
            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeRaw rawCode, Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion version = Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion.V1_0)
        {
            // Returns the parsed code, or null when parsing is not successful. A call with one
            // argument binds to the one-parameter overload below rather than to this one with its
            // default, because C# prefers the candidate that needs no optional parameter filled
            // in; both parse as V1_0 in that case.
            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckBase parsedCode = null;

            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeParseResult results = Zentevik.Obtedex.TherapyParsing.PerformanceCheck.PerformanceCheckCodeParser.ParsePerformanceCheckCodeBlock(rawCode.RawCode, version);
            if (results.Successful)
            {
                parsedCode = results.ParsedCode;
            }

            return parsedCode;
        }

        /// <summary>
        /// Parses a prepopulated raw performance check code into a performance check code.  Assumes a V1.0 code.
        /// </summary>
        /// <param name="rawCode">The raw code to parse.</param>
        /// <returns>The parsed performance check code, or null if there was a problem with the parsing.</returns>
        public static Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckBase ParsePerformanceCheckRaw(
            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeRaw rawCode)
        {
            // Same as the overload above with the version fixed at V1_0.
            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckBase parsedCode = null;

            Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeParseResult results = Zentevik.Obtedex.TherapyParsing.PerformanceCheck.PerformanceCheckCodeParser.ParsePerformanceCheckCodeBlock(rawCode.RawCode, Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion.V1_0);
            if (results.Successful)
            {
                parsedCode = results.ParsedCode;
            }

            return parsedCode;
        }

        /// <summary>
        /// Populates a device performance check database container based on a populated list of performance check codes.
        /// </summary>
        /// <param name="rawCodes">The list of performance check codes to use to populate the data.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="downloadSource">The source of the interaction.</param>
        /// <returns>The populated performance check interaction container.</returns>
        public static DevicePerformanceCheckInteractionData PopulatePerformanceCheckInteractionFromRaw(List<Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck.PerformanceCheckCodeRaw> rawCodes, int patientId, int companyId, DalTransportTypes? downloadSource)
        {
            // Every field set below comes from the arguments, the current time in UTC or the
            // current user.
            DevicePerformanceCheckInteractionData results = new DevicePerformanceCheckInteractionData();
            results.PerformanceCodes = rawCodes;
            results.PatientID = patientId;
            results.InteractionCompanyID = companyId;
            results.InteractionTime = DateTime.UtcNow;
            results.LastUpdateTime = DateTime.UtcNow;
            results.CreatedByPersonID = GetCurrentUser().Id;
            results.DownloadSource = downloadSource;

            return results;
        }        

        /// <summary>
        /// Inserts device performance check data into the database.
        /// </summary>
        /// <param name="perfCheckdata">Performance check data to insert.</param>
        /// <returns>True if it is successful, false otherwise.</returns>
        public static bool InsertPerformanceCheckData(DevicePerformanceCheckInteractionData perfCheckdata)
        {
            // Returns false, after logging, for a null container or a PatientID that is not
            // positive and when the insert throws; otherwise it returns the data-access result.
            bool success = false;

            try
            {
                if (perfCheckdata != null && perfCheckdata.PatientID > 0)
                {
                    success = TherapyDeviceDataAccess.InsertDevicePerformanceCheckData(perfCheckdata);
                }
                else
                {
                    Log.LogError("InsertPerformanceCheckData : PerformanceCheckData container passed in was null or missing patient id. Cannot save Performance Check.", typeof(DataStore));
                }
            }
            catch (Exception ex)
            {
                Log.LogError("InsertPerformanceCheckData : Exception encountered while inserting Performance Check data. The patient ID was : " + perfCheckdata.PatientID, ex, typeof(DataStore));
            }

            return success;
        }

        /// <summary>
        /// Inserts device performance check data into the database.
        /// </summary>
        /// <param name="perfCheckdata">Performance check data to insert.</param>
        /// <param name="userName">User Name</param>
        /// <returns>True if it is successful, false otherwise.</returns>
        public static bool InsertPerformanceCheckData(DevicePerformanceCheckInteractionData perfCheckdata, string userName)
        {
            // Same as the overload above, but also passes userName to the data-access layer.
            bool success = false;

            try
            {
                if (perfCheckdata != null && perfCheckdata.PatientID > 0)
                {
                    success = TherapyDeviceDataAccess.InsertDevicePerformanceCheckData(perfCheckdata, userName);
                   
                }
                else
                {
                    Log.LogError("InsertPerformanceCheckData : Performance Check container passed in was null or missing patient id. Cannot save Performance Check Data", typeof(DataStore));
                }
            }
            catch (Exception ex)
            {
                Log.LogError("InsertPerformanceCheckData : Exception encountered while inserting Performance Check Data . The patient ID was : " + perfCheckdata.PatientID + ". userName was : " + userName, ex, typeof(DataStore));
            }

            return success;
        }

        /// <summary>
        /// Gets a device performance check by interaction ID.
        /// </summary>
        /// <param name="interactionID">The interaction ID.</param>
        /// <returns></returns>
        public static DevicePerformanceCheckInteractionData GetDevicePerformanceCheckByInteractionID(int interactionID)
        {
            // Pass-through without exception handling, as is the sequence-number lookup below.
            return TherapyDeviceDataAccess.GetDevicePerformanceCheckByInteractionID(interactionID);
        }

        /// <summary>
        /// Gets the latest device performance check sequence number by patient ID.
        /// </summary>
        /// <param name="patientID">The patient ID.</param>
        /// <returns></returns>
        public static byte? GetLatestDevicePerformanceCheckSequenceNumberByPatientID(int patientID)
        {
            return TherapyDeviceDataAccess.GetLatestDevicePerformanceCheckSequenceNumberByPatientID(patientID);
        }
        #endregion

        #endregion
    }
}
