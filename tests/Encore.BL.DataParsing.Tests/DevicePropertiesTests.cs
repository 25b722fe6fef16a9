/*
 * Checks how DataStore handles device property maps. ExtractDeviceProperties parses a
 * name-to-string map into a DeviceStatusDataContainer plus a bi-level trial expiration, and
 * InsertDeviceProperties stores the same result for a patient. A complete, valid map comes from
 * TrialProperties, and each failure test takes that map and spoils one entry. Insert has overloads
 * keyed by MCDevicePropertyNames and by DevicePropertyNames, and the stored rows are read back
 * through the Tables returned by Host.Start().
 */
using System;
using System.Collections.Generic;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.Exception;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Device property extraction and storage.
    /// </summary>
    public class DevicePropertiesTests
    {
        /// <summary>
        /// Builds a fresh, complete map on each call, so a test can remove or replace entries
        /// without affecting other tests. Counts are decimal strings, flags are 0 or 1, and the
        /// expiration is a count of seconds.
        /// </summary>
        private static Dictionary<MCDevicePropertyNames, string> TrialProperties()
        {
            return new Dictionary<MCDevicePropertyNames, string>
            {
                { MCDevicePropertyNames.TotalAutoTrialDays, "30" },
                { MCDevicePropertyNames.AutoTrialRxDaysIssued, "14" },
                { MCDevicePropertyNames.AutoTrialRxDaysUsed, "3" },
                { MCDevicePropertyNames.IsInCPAPCheckMode, "0" },
                { MCDevicePropertyNames.IsInAutoTrialMode, "1" },
                { MCDevicePropertyNames.ContinuousTherapyHoursAchieved, "1" },
                { MCDevicePropertyNames.MinimumTherapyHoursAchieved, "0" },
                { MCDevicePropertyNames.AutoBiLevelTrialCapable, "1" },
                { MCDevicePropertyNames.BiLevelTrialCapable, "0" },
                { MCDevicePropertyNames.AutoTrialCapable, "1" },
                { MCDevicePropertyNames.CPAPCheckCapable, "1" },
                { MCDevicePropertyNames.BiLevelTrialExpiration, "1700000000" },
                { MCDevicePropertyNames.GPAPCapable, "1" }
            };
        }

        [Fact]
        public void ExtractDeviceProperties_FullTrialSet_FillsStatusAndExpiration()
        {
            DeviceStatusDataContainer status;
            DateTime expiration;

            // The serial, model and firmware strings are passed through unchanged. These tests
            // check only the parsed fields and the expiration.
            bool success = DataStore.ExtractDeviceProperties(TrialProperties(), "SN1", "M1", "FW1", out status, out expiration);

            Assert.True(success);
            // TotalAutoTrialDays in the map lands in TotalAutoIQTrialDays on the container.
            Assert.Equal(30, status.TotalAutoIQTrialDays);
            Assert.Equal(14, status.AutoTrialRxDaysIssued);
            Assert.Equal(3, status.AutoTrialRxDaysUsed);
            Assert.False(status.IsInCPAPCheckMode);
            Assert.True(status.IsInAutoTrialMode);
            Assert.True(status.ContinuousTherapyHoursAchieved);
            Assert.False(status.MinimumTherapyHoursAchieved);
            Assert.True(status.AutoBiLevelTrialCapable);
            Assert.False(status.BiLevelTrialCapable);
            Assert.True(status.AutoTrialCapable);
            Assert.True(status.CPAPCheckCapable);
            Assert.True(status.GPAPCapable);
            // The expected expiration is the map's 1700000000 read as seconds since the Unix
            // epoch.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), expiration);
        }

        /// <summary>
        /// A null value means the property is only removed. Otherwise the property is replaced by
        /// text that is neither a number nor a 0/1 flag. A missing count, an unreadable expiration
        /// and an unreadable flag each make the whole extraction fail.
        /// </summary>
        [Theory]
        [InlineData(MCDevicePropertyNames.AutoTrialRxDaysUsed, null)]
        [InlineData(MCDevicePropertyNames.BiLevelTrialExpiration, "soon")]
        [InlineData(MCDevicePropertyNames.GPAPCapable, "yes")]
        public void ExtractDeviceProperties_MissingOrUnparsable_GivesFalse(MCDevicePropertyNames name, string value)
        {
            Dictionary<MCDevicePropertyNames, string> properties = TrialProperties();
            // Removing the key first lets the Add below insert the bad value without a
            // duplicate-key exception.
            properties.Remove(name);
            if (value != null)
            {
                properties.Add(name, value);
            }
            DeviceStatusDataContainer status;
            DateTime expiration;

            Assert.False(DataStore.ExtractDeviceProperties(properties, "SN1", "M1", "FW1", out status, out expiration));
        }

        [Fact]
        public void InsertDeviceProperties_StoresStatusAndBiLevelExpiration()
        {
            Tables tables = Host.Start();
            Dictionary<DevicePropertyNames, string> state = new Dictionary<DevicePropertyNames, string>();
            // Each MC name is converted to the DevicePropertyNames member of the same name.
            // Enum.Parse throws if a name has no match, so the two enums must share these names.
            foreach (KeyValuePair<MCDevicePropertyNames, string> property in TrialProperties())
            {
                state.Add((DevicePropertyNames)Enum.Parse(typeof(DevicePropertyNames), property.Key.ToString()), property.Value);
            }

            // This call goes through the DevicePropertyNames overload. The status row carries the
            // serial number, and the expiration is stored per patient.
            Assert.True(DataStore.InsertDeviceProperties(state, Host.PatientId, "SN1", "M1", "FW1"));

            Assert.Equal("SN1", Assert.Single(tables.DeviceStatuses).DeviceSN);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), tables.BiLevelTrialExpirations[Host.PatientId]);
        }

        [Fact]
        public void InsertDeviceProperties_UnknownNameOrBadValue_StoresNothing()
        {
            Tables tables = Host.Start();
            Dictionary<MCDevicePropertyNames, string> properties = TrialProperties();
            // One unparsable count is enough for the MC-keyed overload to return false.
            properties[MCDevicePropertyNames.AutoTrialRxDaysIssued] = "many";
            // A value cast from 99 gives a name the store rejects.
            Dictionary<DevicePropertyNames, string> unknown = new Dictionary<DevicePropertyNames, string> { { (DevicePropertyNames)99, "1" } };

            // A bad value gives false, while an unknown name throws EncoreNetException. Both cases
            // must leave the tables empty, which is checked below.
            Assert.False(DataStore.InsertDeviceProperties(properties, Host.PatientId, "SN1", "M1", "FW1"));
            Assert.Throws<EncoreNetException>(() => DataStore.InsertDeviceProperties(unknown, Host.PatientId, "SN1", "M1", "FW1"));

            Assert.Empty(tables.DeviceStatuses);
            Assert.Empty(tables.BiLevelTrialExpirations);
        }
    }
}
