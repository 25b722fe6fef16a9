/*
 * Builds a new DeviceRxData from a parsed device download. It takes the last session in the
 * download and stamps the interaction time as that session's start, converted to UTC with the
 * given offset. It keeps the current prescription's type and copies the session's prescription
 * values into one settings group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DataContainers.Prescription;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.PrescriptionConversion
{
    /// <summary>
    /// Builds a prescription from the settings that the latest session of a download carries.
    /// </summary>
    public static class PrescriptionConverter
    {
        public static DeviceRxData ConvertUDFRxToEncoreRx(int patientId, PatientTherapyDeviceData ptd, DeviceRxData currentRx, double timeZoneOffset)
        {
            // Last() throws InvalidOperationException when the download has no sessions. Which
            // session counts as latest follows the order of Sessions.Sessions.Values.
            TherapySession latest = ptd.Sessions.Sessions.Values.Last();
            DeviceRxData rx = new DeviceRxData
            {
                PatientID = patientId,
                PrescriptionType = currentRx.PrescriptionType,
                InteractionTime = latest.StartTime.ToUTCTime(timeZoneOffset),
                InteractionGUID = Guid.NewGuid(),
                Device = ptd.ModelNumber
            };
            // Only CurrentValue is filled for each setting, and the result holds exactly one
            // group. CompareTo therefore matches it only against a prescription that also has one
            // group.
            rx.DeviceRxSettings.Add(latest.Prescription.ToDictionary(s => s.Key, s => new DeviceRxSetting { CurrentValue = s.Value }));
            return rx;
        }
    }
}
