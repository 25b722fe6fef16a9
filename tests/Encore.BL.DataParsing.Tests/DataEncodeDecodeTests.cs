/*
 * Checks the static DataEncodeDecode helpers that turn prescription settings and message payloads
 * into setConfig packets. Rx settings are written out as ASCII key=value text, chosen by setting
 * type and transport. Message payloads are wrapped in a packet whose parameter number is picked
 * from the device's UDF version, family version and family content version. Those features come
 * either fixed, from a DeviceFeatureInfo passed in, or from what Host.Start() stores per patient,
 * so the patient tests must start the host before they store or read features.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Encore.DataContainers.Prescription;
using Encore.DeviceManagement.Contract;
using Encore.Exception;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv3;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// setConfig packets for prescriptions and device messages.
    /// </summary>
    public class DataEncodeDecodeTests
    {
        /// <summary>
        /// Two-byte payload shared by all the message tests.
        /// </summary>
        private static readonly List<byte> Payload = new List<byte> { 1, 2 };

        [Fact]
        public void EncodeRxSetting_GivesTheAskedSettingTypeForUdfTransports()
        {
            // Settings are held as a list of dictionaries, and here each dictionary holds a single
            // entry.
            DeviceRxData rx = new DeviceRxData();
            rx.DeviceRxSettings.Add(new Dictionary<string, DeviceRxSetting> { { "Pressure", new DeviceRxSetting { CurrentValue = "10" } } });
            rx.DeviceRxSettings.Add(new Dictionary<string, DeviceRxSetting> { { "Ramp", new DeviceRxSetting { CurrentValue = "5" } } });

            List<byte> bytes = DataEncodeDecode.EncodeRxSettingIntoUDFSetConfigPacket(rx, MediaControllerSettingType.mc_PatientSelectableComfortSettings, TransportTypes.WirelessMLink);

            // Only the Ramp entry reaches the output, written as ASCII key=value followed by a
            // semicolon. The Pressure entry is left out for the comfort setting type.
            Assert.Equal("Ramp=5;", Encoding.ASCII.GetString(bytes.ToArray()));
            // Prescription settings over a smart card transport are refused with
            // EncoreNetException rather than returning an empty list.
            Assert.Throws<EncoreNetException>(() => DataEncodeDecode.EncodeRxSettingIntoUDFSetConfigPacket(rx, MediaControllerSettingType.mc_PrescriptionSettings, TransportTypes.SmartCard));
        }

        [Fact]
        public void EncodeMessages_WithFixedVersion_BuildsPacket()
        {
            List<byte> encoded;

            // This overload takes a fixed XpapFC6 configuration parameter instead of a setting
            // type, so no device features are looked up and no parameter number comes back.
            Assert.True(DataEncodeDecode.EncodeMessagesIntoUDFSetConfigPacket(Payload, XpapFC6ConfigurationParameters.AHIReset, out encoded));
            // The whole packet is asserted byte for byte, so any change to its layout fails here.
            Assert.Equal(new List<byte> { 3, 0, 6, 2, 0, 2, 1, 2, 16 }, encoded);
        }

        [Fact]
        public void EncodeMessages_ForPatient_UsesStoredDeviceFeatures()
        {
            // The patient overload reads the features stored under the patient id. With version 3,
            // family 5 and content 3, the comfort setting type yields parameter 1.
            Host.Start().DeviceFeatures[Host.PatientId] = new DeviceFeatureInfo { UDFVersion = 3, UDFFamilyVersion = 5, UDFFamilyContentVersion = 3 };
            List<byte> encoded;
            int parameter;

            Assert.True(DataEncodeDecode.EncodeMessagesIntoUDFSetConfigPacket(Payload, MediaControllerSettingType.mc_PatientSelectableComfortSettings, Host.PatientId, out encoded, out parameter));
            Assert.Equal(1, parameter);
            Assert.Equal(new List<byte> { 3, 5, 3, 1, 0, 2, 1, 2, 17 }, encoded);
        }

        [Fact]
        public void EncodeMessages_ForPatientWithoutFeatures_GivesFalse()
        {
            Host.Start();
            List<byte> encoded;
            int parameter;

            // When no features are stored for the patient, the call returns false and reports -1
            // as the parameter.
            Assert.False(DataEncodeDecode.EncodeMessagesIntoUDFSetConfigPacket(Payload, MediaControllerSettingType.mc_AHIReset, Host.PatientId, out encoded, out parameter));
            Assert.Equal(-1, parameter);
        }

        /// <summary>
        /// Version 3/0/6 maps AHI reset to 2, and 3/3/6 maps comfort settings to 1. Family 5 with
        /// content 4, UDF version 2, or the prescription setting type each give -1.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 6, MediaControllerSettingType.mc_AHIReset, 2)]
        [InlineData(3, 3, 6, MediaControllerSettingType.mc_PatientSelectableComfortSettings, 1)]
        [InlineData(3, 5, 4, MediaControllerSettingType.mc_AHIReset, -1)]
        [InlineData(2, 0, 6, MediaControllerSettingType.mc_AHIReset, -1)]
        [InlineData(3, 0, 6, MediaControllerSettingType.mc_PrescriptionSettings, -1)]
        public void EncodeMessages_WithGivenFeatures_PicksParameterByVersion(byte version, byte family, byte content, MediaControllerSettingType type, int expected)
        {
            DeviceFeatureInfo features = new DeviceFeatureInfo { UDFVersion = version, UDFFamilyVersion = family, UDFFamilyContentVersion = content };
            List<byte> encoded;
            int parameter;

            bool success = DataEncodeDecode.EncodeMessagesIntoUDFSetConfigPacket(Payload, type, features, out encoded, out parameter);

            Assert.Equal(expected, parameter);
            // Success is tied to the parameter: any -1 must come with false.
            Assert.Equal(expected != -1, success);
        }

        [Fact]
        public void CheckSetConfigResponse_GivesFalseAsWritten()
        {
            Assert.False(DataEncodeDecode.CheckUDFSetConfigResponsePacket(TransportTypes.PRS1WAN, new List<byte> { 3 }, null, null, 0, null));
            // The null is cast to RTPCapableDeviceSessionInfo so that overload resolution picks
            // the session-info overload instead of the transport overload.
            Assert.False(DataEncodeDecode.CheckUDFSetConfigResponsePacket((Encore.DataContainers.RDAS.RTPCapableDeviceSessionInfo)null, null, null, null, 0, null));
        }
    }
}
