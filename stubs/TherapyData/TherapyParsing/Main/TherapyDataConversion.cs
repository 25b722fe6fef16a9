// Stand-in for the therapy data library: conversion of parsed downloads to therapy device data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Converts parsed downloads (or stored bytes) to a DownloadInfo and its therapy device data.</summary>
    public static class TherapyDataConversion
    {
        public static DownloadInfo ConvertIDeviceDataFormatToTherapyDeviceData(IDeviceDataFormat data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            DownloadInfo download = new DownloadInfo { PTD = new PatientTherapyDeviceData() };
            PatientTherapyDeviceData ptd = download.PTD;
            SmartCardTypeZero card = data as SmartCardTypeZero;
            UDFDownload udf = data as UDFDownload;
            XMLDeviceDataDownload xml = data as XMLDeviceDataDownload;
            if (card != null)
            {
                ptd.SerialNumber = ((UserIDBlockV2)card.UIDB).SerialNumber;
                ptd.ModelNumber = ((UserIDBlockV2)card.UIDB).ModelNumber;
                ptd.TransportSource = TransportTypes.SmartCard;
                uint sessionId = 1;
                foreach (RawSession s in card.CDB.TrendSessions.Where(s => s.ErrorStatus == SessionErrorStatus.None).OrderBy(s => s.StartTime))
                {
                    AddSession(ptd, sessionId++, s.StartTime, s.MaskOnSeconds, s.BlowerSeconds, DeviceDataSource.Therapy, new Dictionary<string, string>());
                }
                download.PatientQuestionnaires.Questionnaires.AddRange(card.Questionnaires);
            }
            else if (udf != null)
            {
                ptd.SerialNumber = udf.SerialNumber;
                ptd.ModelNumber = udf.ModelNumber;
                foreach (TherapySession s in udf.Sessions)
                {
                    AddSession(ptd, s.SessionID, s.StartTime, s.MaskOnSeconds, s.BlowerSeconds, s.DataSource, s.Prescription);
                }
                foreach (KeyValuePair<uint, List<Channel>> channels in udf.ChannelSets)
                {
                    ptd.ChannelSets.Add(channels.Key, new List<Channel>(channels.Value));
                }
                download.DeviceDiagnostics.AddRange(udf.DeviceDiagnostics);
            }
            else if (xml != null)
            {
                ptd.SerialNumber = xml.SerialNumber;
                ptd.ModelNumber = xml.ModelNumber;
                ptd.TransportSource = XMLDeviceDataDownload.TransportSource;
                foreach (TherapySession s in xml.Sessions)
                {
                    AddSession(ptd, s.SessionID, s.StartTime, s.MaskOnSeconds, s.BlowerSeconds, s.DataSource, s.Prescription);
                }
            }
            else
            {
                throw new ArgumentException("Unknown device data format: " + data.GetType().Name, nameof(data));
            }

            if (ptd.Sessions.Count > 0)
            {
                ptd.StartRange = ptd.Sessions.Sessions.Keys[0];
                ptd.EndRange = ptd.Sessions.Max(s => s.EndTime);
            }
            return download;
        }

        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            foreach (TherapySession session in ptd.Sessions)
            {
                List<Channel> channels;
                if (ptd.ChannelSets.TryGetValue(session.SessionID, out channels) && channels.Count > 0)
                {
                    session.HasPeriodicData = true;
                }
            }
        }

        public static PatientTherapyDeviceData ConvertByteArrayToPTD(byte[] rawTherapyData, StoredTherapyDataTypes storedType)
        {
            IDeviceDataFormat data = null;
            switch (storedType)
            {
                case StoredTherapyDataTypes.smartCardCDB:
                    data = TherapyDataParsing.ParseSmartCardData(rawTherapyData);
                    break;
                case StoredTherapyDataTypes.udfSessionSettings:
                    data = TherapyDataParsing.ParseUDFDeviceLog(rawTherapyData);
                    break;
                case StoredTherapyDataTypes.xmlCompliance:
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(Encoding.ASCII.GetString(rawTherapyData));
                    data = TherapyDataParsing.ParseComplianceXML(document);
                    break;
            }
            return data == null ? null : ConvertIDeviceDataFormatToTherapyDeviceData(data).PTD;
        }

        private static void AddSession(PatientTherapyDeviceData ptd, uint sessionId, DateTime start, int maskOnSeconds, int blowerSeconds, DeviceDataSource source, Dictionary<string, string> prescription)
        {
            if (ptd.Sessions.Sessions.ContainsKey(start))
            {
                throw new TherapyDeviceDataException("Two sessions start at " + start.ToString("yyyy-MM-dd'T'HH:mm", CultureInfo.InvariantCulture) + ".");
            }
            ptd.Sessions.Add(new TherapySession
            {
                SessionID = sessionId,
                StartTime = start,
                MaskOnSeconds = maskOnSeconds,
                BlowerSeconds = blowerSeconds,
                DataSource = source,
                Prescription = new Dictionary<string, string>(prescription)
            });
        }
    }
}
