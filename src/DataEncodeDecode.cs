/*
 * Builds UDF setConfig byte packets that carry prescription settings and device messages. For a
 * prescription, the transport type is mapped to a media-controller transport, a DI-resolved device
 * Rx object encodes the settings, and the bytes of the requested setting type are copied out. For
 * a message, the payload goes to the library encoder with either a fixed version 3, family 0,
 * content 6 header or the version triple from the device's feature info. In the second case
 * GetSetConfigParameter picks the parameter byte from the message type and that triple. The encode
 * methods report success only when the encoder returns true and yields a non-empty byte list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.RDAS;
using Encore.DI;
using Encore.BL.Infrastructure;
using Encore.BL.Interface.Prescription;
using Encore.Exception;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv3;
using Zentevik.Obtedex.TherapyParsing.UDF.Decoders;
using Encore.DeviceManagement.Contract;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// The class holds no state beyond constants, so its methods can be called in any order and
    /// from any caller.
    /// </summary>
    public static class DataEncodeDecode
    {
        #region UDF v2/v3 Related
        // Always set to the same values - 3.0.6.  Don't think it will change so 
        // not using configuration
        private const byte MESSAGES_UDF_VERSION = 3;
        /// <summary>
        /// Only the overload that takes XpapFC6ConfigurationParameters uses this header; the
        /// per-device overloads read version, family and content from DeviceFeatureInfo instead.
        /// </summary>
        private const byte MESSAGES_UDF_FAMILY = 0;
        private const byte MESSAGES_UDF_FAMILYCONTENTVERSION = 6;

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "transportType")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "responsePayload")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "logStreamStrings")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "patientId")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "deviceSN")]
        public static Boolean CheckUDFSetConfigResponsePacket(TransportTypes transportType,
                                                              List<byte> versionArray,
                                                              List<byte> responsePayload,
                                                              ArrayList logStreamStrings,
                                                              int patientId,
                                                              string deviceSN)
        {

            // Only versionArray reaches the private overload; the transport, payload, log, patient
            // and serial arguments are not read, which is why CA1801 is suppressed for them.
            return CheckUDFSetConfigResponsePacket(versionArray);

        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "session")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "patientId")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "responsePayload")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "deviceSN")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "logStreamStrings")]
        public static Boolean CheckUDFSetConfigResponsePacket(RTPCapableDeviceSessionInfo session, 
                                                              List<byte> versionArray, 
                                                              List<byte> responsePayload, 
                                                              ArrayList logStreamStrings,
                                                              int patientId,
                                                              string deviceSN)
        {
            // This is the same delegation as the TransportTypes overload, for callers that hold a
            // session object instead of a transport type.
            return CheckUDFSetConfigResponsePacket(versionArray);
        }

        private static Boolean CheckUDFSetConfigResponsePacket(List<byte> versionArray)
        {
            bool retvalue = false;
            Zentevik.Obtedex.TherapyParsing.UDF.Decoders.UnifiedDeviceDataFormatFactory udfInstance = null;

            // A null or empty list gives the factory a null version; otherwise only the first byte
            // of the list is passed and any later bytes are ignored.
            if ((versionArray == null) || (versionArray.Count == 0))
            {
                udfInstance = new UnifiedDeviceDataFormatFactory(null);
            }
            else
            {
                udfInstance = new UnifiedDeviceDataFormatFactory(versionArray[0]);
            }

            return retvalue;
        }

        /// <summary>
        /// Encodes the prescription into a stream of bytes for the CPAP UDF setConfig CForm command.
        /// </summary>
        /// <param name="rx"></param>
        /// <param name="settingType"></param>
        /// <param name="transportType"></param>
        /// <returns>Encoded Prescription Data Bytes</returns>
        public static List<byte> EncodeRxSettingIntoUDFSetConfigPacket(DeviceRxData rx, MediaControllerSettingType settingType, TransportTypes transportType)
        {
            // Only PRS1WAN, WirelessMSIR and WirelessMLink have UDF equivalents; the method
            // continues only for these three values.
            MCTransportTypes udfTransportType;
            switch (transportType)
            {
                case TransportTypes.PRS1WAN:
                    udfTransportType = MCTransportTypes.PRS1WAN;
                    break;
                case TransportTypes.WirelessMSIR:
                    udfTransportType = MCTransportTypes.Wireless;
                    break;
                case TransportTypes.WirelessMLink:
                    udfTransportType = MCTransportTypes.MLinkWireless;
                    break;
                case TransportTypes.SmartCard:
                case TransportTypes.Modem:
                case TransportTypes.Inclinc:
                case TransportTypes.Unknown:
                    // These four transports are rejected by name, and the default case throws for
                    // any other value, so every unmapped transport ends in EncoreNetException.
                    throw new EncoreNetException(
                        "UDF does not support this ransport type");
                default:
                    throw new EncoreNetException(
                        "Unknow transport type");
            }
            List<byte> pPayload = null;
            // The object registered as "DeviceRxBO" must also derive from
            // BusinessLogicObject<DeviceRxData>; otherwise the cast that assigns rx as its Data
            // throws InvalidCastException.
            IDeviceRxBO deviceRxBO = (IDeviceRxBO) DIContext.GetObject("DeviceRxBO");
            ((BusinessLogicObject<DeviceRxData>)deviceRxBO).Data = rx;

            // Done so IPAP & IPAP High see the correct prescription.
            List<Setting> settings = deviceRxBO.GetEncodedSettings(false, udfTransportType);

                // The encoded settings must contain an entry whose Type equals settingType,
                // because Find returns null when nothing matches and the copy on the next line
                // needs a value.
                Setting prescriptionSetting = settings.Find(delegate(Setting s) { return s.Type == settingType; });
                // Copying into a new list means later edits to the returned payload do not touch
                // the Setting's own Value.
                pPayload = new List<byte>(prescriptionSetting.Value);
            return pPayload;
        }

        public static Boolean EncodeMessagesIntoUDFSetConfigPacket(
            List<byte> payload,
            XpapFC6ConfigurationParameters configParameters,
            out List<byte> encodedBytes)
        {
            bool retvalue = false;  // Init to bad since we don't know what we'll get
            encodedBytes = null;

            // The enum value of configParameters, cast to byte, becomes the setConfig parameter,
            // and the header is the fixed 3/0/6 triple.
            retvalue = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.EncodeSetConfigRequest(
                MESSAGES_UDF_VERSION,
                MESSAGES_UDF_FAMILY,
                MESSAGES_UDF_FAMILYCONTENTVERSION,
                (byte)configParameters,
                payload, out encodedBytes);

            // A true result from the encoder is not enough on its own; a null or empty
            // encodedBytes also yields false.
            return ((retvalue == true) && (encodedBytes != null) && (encodedBytes.Count > 0));
        }

        // Destutterer
        public static Boolean EncodeMessagesIntoUDFSetConfigPacket(List<byte> payload,
                                                                   MediaControllerSettingType messageType,
                                                                   int patientId,
                                                                   out List<byte> encodedBytes,
                                                                   out int parameter)
        {
            bool retvalue = false;  // Init to bad since we don't know what we'll get

            encodedBytes = null;
            parameter = -1;


            // The chain resolves patient to company id to device feature info, so the header and
            // parameter match the patient's current device.
            PatientFacade patientFacade = PatientFacade.Factory();
            var companyId = patientFacade.GetPatientCompanyId(patientId);
            IDeviceManagement _deviceManagement = DeviceManagementFactory.GetObject<IDeviceManagement>();
            DeviceFeatureInfo deviceFeatureInfo = _deviceManagement.GetDeviceFeatureInformation(companyId, patientId);

            // Without feature info the method returns false with parameter still -1 and
            // encodedBytes still null.
            if (deviceFeatureInfo != null)
            {
                parameter = GetSetConfigParameter(messageType, deviceFeatureInfo.UDFVersion,
                                                  deviceFeatureInfo.UDFFamilyVersion,
                                                  deviceFeatureInfo.UDFFamilyContentVersion);
            }
            else
            {
                return false;
            }

            // A value of -1 means the message type and version triple have no mapping, so the
            // encoder is never called.
            if (parameter != -1)
            {
                // The device's own version, family and content bytes form the header, unlike the
                // fixed 3/0/6 header used by the configParameters overload.
                retvalue = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.EncodeSetConfigRequest(
                    deviceFeatureInfo.UDFVersion,
                    deviceFeatureInfo.UDFFamilyVersion,
                    deviceFeatureInfo.UDFFamilyContentVersion,
                    (byte) parameter,
                    payload, out encodedBytes);
            }
            else
            {
                return false;
            }

            return ((retvalue == true) && (encodedBytes != null) && (encodedBytes.Count > 0));
        }

        /// <summary>
        /// This overload works like the patient-based one, except that the caller supplies the
        /// feature info, so no patient or company lookup happens.
        /// </summary>
        public static Boolean EncodeMessagesIntoUDFSetConfigPacket(List<byte> payload,
                                                                   MediaControllerSettingType messageType,
                                                                   DeviceFeatureInfo deviceFeatureInfo,
                                                                   out List<byte> encodedBytes,
                                                                   out int parameter)
        {
            bool retvalue = false;  // Init to bad since we don't know what we'll get
            encodedBytes = null;
            parameter = -1;

            if (deviceFeatureInfo != null)
            {
                parameter = GetSetConfigParameter(messageType, deviceFeatureInfo.UDFVersion,
                                                  deviceFeatureInfo.UDFFamilyVersion,
                                                  deviceFeatureInfo.UDFFamilyContentVersion);
            }
            else
            {
                return false;
            }

            if (parameter != -1)
            {
                retvalue = Zentevik.Obtedex.TherapyParsing.Main.DataEncodeDecode.EncodeSetConfigRequest(
                    deviceFeatureInfo.UDFVersion,
                    deviceFeatureInfo.UDFFamilyVersion,
                    deviceFeatureInfo.UDFFamilyContentVersion,
                    (byte)parameter,
                    payload, out encodedBytes);
            }
            else
            {
                return false;
            }

            return ((retvalue == true) && (encodedBytes != null) && (encodedBytes.Count > 0));
        }

        /// <summary>
        /// This maps a message type and a UDF version triple to the setConfig parameter byte. For
        /// example, version 3, family 5, content 3 with mc_AHIReset gives 2, and version 3, family
        /// 0, content 6 with mc_PatientSelectableComfortSettings gives 1.
        /// </summary>
        private static int GetSetConfigParameter(MediaControllerSettingType messageType,
                                                        byte udfVersion,
                                                        byte udfFamilyVersion,
                                                        byte udfFamilyContentVersion)
        {

            var setConfigParameter = -1;

            // ##################################################
            // UDF v2 - none
            // ##################################################
            // UDF v3
            // Condor CForm 6 
            // Family 0, Content 6
            // Hinoki v6 (1) and Hinoki v7 (2)
            // Family 3, Content 6
            // Swan (5) Family 5
            // Family 5, Content 3
            // Destutter Family 0, Content 6.
            if (udfVersion == 3)
                {
                    // Families 0 and 3 need content version 6, while family 5 needs content
                    // version 3; the three supported combinations map the two message types to the
                    // same values.
                    if (udfFamilyVersion == 0 && udfFamilyContentVersion == 6)
                    {
                        if (messageType == MediaControllerSettingType.mc_PatientSelectableComfortSettings)
                        {
                            setConfigParameter = 1;
                        }
                        else if (messageType == MediaControllerSettingType.mc_AHIReset)
                        {
                            setConfigParameter = 2;
                        }
                    }
                    else if (udfFamilyVersion == 3 && udfFamilyContentVersion == 6)
                    {
                        if (messageType == MediaControllerSettingType.mc_PatientSelectableComfortSettings)
                        {
                            setConfigParameter = 1;
                        }
                        else if (messageType == MediaControllerSettingType.mc_AHIReset)
                        {
                            setConfigParameter = 2;
                        }
                    }
                    else if (udfFamilyVersion == 5) // Swan and PAX
                    {

                        // Family 5 with any content version other than 3 leaves the parameter at
                        // -1.
                        if (udfFamilyContentVersion == 3)
                        {
                            if (messageType == MediaControllerSettingType.mc_PatientSelectableComfortSettings)
                            {
                                setConfigParameter = 1;
                            }
                            else if (messageType == MediaControllerSettingType.mc_AHIReset)
                            {
                                setConfigParameter = 2;
                            }
                        }
                    }
                }

            // The result is -1 for any udfVersion other than 3, for unlisted family and content
            // pairs, and for message types other than the two handled ones.
            return setConfigParameter;
        }

        #endregion

    }
}
