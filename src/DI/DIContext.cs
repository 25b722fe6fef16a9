/*
 * Maps fixed names to factory delegates and builds a fresh object on every GetObject call, so no
 * instance is shared between callers. RetrievePatientMessages and ProcessPatientMessages both
 * build a PatientMessages. Different names can therefore give the same type.
 */
using System;
using System.Collections.Generic;
using Encore.BL.Notification;
using Encore.BL.Prescription;
using Encore.DAL.SqlServer;
using Encore.DeviceManagement;
using Encore.PatientDeviceMessage;

namespace Encore.DI
{
    /// <summary>
    /// Creates a new object for each name the business logic asks for.
    /// </summary>
    public static class DIContext
    {
        /// <summary>
        /// Filled once by the static initializer and only read afterward. Keys are matched
        /// case-sensitively with the default string comparer.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> registrations = new Dictionary<string, Func<object>>
        {
            { "PTDDataAccess", () => new PTDDataAccess() },
            { "PSTDDataAccess", () => new PSTDDataAccess() },
            { "PatientTherapyDataDataAccess", () => new PatientTherapyDataDataAccess() },
            { "TherapyDeviceDataAccess", () => new TherapyDeviceDataAccess() },
            { "PatientDataAccess", () => new PatientDataAccess() },
            { "BulkImportDataAccess", () => new BulkImportDataAccess() },
            { "DALTransaction", () => new DALTransaction() },
            { "Notifications", () => new Notifications() },
            { "DeviceRxBO", () => new DeviceRxBO() },
            { "DeviceManagement", () => new DeviceManagementService() },
            { "RetrievePatientMessages", () => new PatientMessages() },
            { "ProcessPatientMessages", () => new PatientMessages() }
        };

        public static object GetObject(string name)
        {
            Func<object> create;
            // An unknown or misspelled name throws ArgumentException instead of returning null.
            if (!registrations.TryGetValue(name, out create))
            {
                throw new ArgumentException("No object is registered under the name " + name, "name");
            }
            // Every call runs the delegate again, so two calls with the same name give two
            // distinct objects.
            return create();
        }
    }
}
