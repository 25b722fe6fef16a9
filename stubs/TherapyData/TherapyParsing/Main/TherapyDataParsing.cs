// Stand-in for the therapy data library: parsing of smart card images, UDF logs and compliance XML.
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
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Parses the ASCII device formats (one record a line, fields split by single spaces) into their containers.</summary>
    public static class TherapyDataParsing
    {
        public static IDeviceDataFormat ParseSmartCardData(byte[] data)
        {
            string[] lines = Lines(data);
            string[] header = lines.Length > 0 ? lines[0].Split(' ') : new string[0];
            if (header.Length != 4 || header[0] != "SC0")
            {
                return null;
            }

            CDBBase cdb;
            RawSessions invalid = new RawSessions();
            switch (header[3])
            {
                case "SleepDevice":
                    cdb = new SleepDeviceCDB { InvalidTrendSessions = invalid };
                    break;
                case "SimpleCompliance":
                    cdb = new SimpleComplianceEventCDB { InvalidSessions = invalid };
                    break;
                case "Ventilator":
                    cdb = new VentilatorCDB { InvalidTrendSessions = invalid };
                    break;
                default:
                    return null;
            }

            SmartCardTypeZero card = new SmartCardTypeZero
            {
                CDB = cdb,
                UIDB = new UserIDBlockV2 { SerialNumber = header[1], ModelNumber = header[2] }
            };
            foreach (string line in lines.Skip(1))
            {
                try
                {
                    string[] f = line.Split(' ');
                    if (f[0] == "S" && f.Length == 5)
                    {
                        RawSession session = new RawSession
                        {
                            StartTime = ParseTime(f[1]),
                            MaskOnSeconds = ParseInt(f[2]),
                            BlowerSeconds = ParseInt(f[3])
                        };
                        if ((session.MaskOnSeconds + session.BlowerSeconds) % 256 != ParseInt(f[4]))
                        {
                            session.ErrorStatus = SessionErrorStatus.ChecksumMismatch;
                        }
                        else if (cdb.TrendSessions.Any(s => s.StartTime == session.StartTime))
                        {
                            session.ErrorStatus = SessionErrorStatus.DuplicateTimestamp;
                        }
                        cdb.TrendSessions.Add(session);
                        if (session.ErrorStatus != SessionErrorStatus.None)
                        {
                            invalid.Add(session);
                        }
                    }
                    else if (f[0] == "Q" && f.Length == 4)
                    {
                        QuestionnaireData questionnaire = new QuestionnaireData
                        {
                            QuestionnaireType = Enum.Parse<QuestionnaireTypes>(f[1]),
                            InteractionTime = DateTime.ParseExact(f[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)
                        };
                        string[] answers = f[3].Split(',');
                        for (int i = 0; i < answers.Length; i++)
                        {
                            questionnaire.Questions.Add(new Question { QuestionNumber = i + 1, Answer = ParseInt(answers[i]), TextAnswer = answers[i] });
                        }
                        card.Questionnaires.Add(questionnaire);
                    }
                    else
                    {
                        throw new FormatException("Unknown record.");
                    }
                }
                catch (System.Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    throw new InvalidSmartcardFormatException("Unreadable smart card line: " + line,
                        InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.UndefinedParsingError);
                }
            }
            cdb.InvalidSessionCount = invalid.Count;
            return card;
        }

        public static IDeviceDataFormat ParseUDFDeviceLog(byte[] logData)
        {
            string[] lines = Lines(logData);
            string[] header = lines.Length > 0 ? lines[0].Split(' ') : new string[0];
            if (header.Length != 3 || header[0] != "UDF")
            {
                return null;
            }

            UDFDownload udf = new UDFDownload { SerialNumber = header[1], ModelNumber = header[2] };
            foreach (string line in lines.Skip(1))
            {
                byte[] packet = Encoding.ASCII.GetBytes(line);
                try
                {
                    string[] f = line.Split(' ');
                    if (f[0] == "S" && f.Length >= 6)
                    {
                        TherapySession session = new TherapySession
                        {
                            SessionID = uint.Parse(f[1], CultureInfo.InvariantCulture),
                            StartTime = ParseTime(f[2]),
                            MaskOnSeconds = ParseInt(f[3]),
                            BlowerSeconds = ParseInt(f[4]),
                            DataSource = Enum.Parse<DeviceDataSource>(f[5])
                        };
                        foreach (string setting in f.Skip(6))
                        {
                            int equals = setting.IndexOf('=');
                            if (equals <= 0)
                            {
                                throw new FormatException("Setting without a key.");
                            }
                            session.Prescription.Add(setting.Substring(0, equals), setting.Substring(equals + 1));
                        }
                        udf.Sessions.Add(session);
                    }
                    else if (f[0] == "W" && f.Length == 4)
                    {
                        uint sessionId = uint.Parse(f[1], CultureInfo.InvariantCulture);
                        Channel channel = new Channel { Name = f[2], Values = f[3].Split(',').Select(ParseInt).ToList() };
                        if (!udf.ChannelSets.ContainsKey(sessionId))
                        {
                            udf.ChannelSets.Add(sessionId, new List<Channel>());
                        }
                        udf.ChannelSets[sessionId].Add(channel);
                    }
                    else if (f[0] == "D" && f.Length == 4)
                    {
                        udf.DeviceDiagnostics.Add(new DeviceDiagnostic
                        {
                            Category = Enum.Parse<DeviceDiagnosticCategory>(f[1]),
                            Code = ParseInt(f[2]),
                            Timestamp = ParseTime(f[3])
                        });
                    }
                    else
                    {
                        throw new FormatException("Unknown packet.");
                    }
                    udf.ValidPackets.Add(packet);
                }
                catch (System.Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    udf.InvalidPackets.Add(packet);
                }
            }
            udf.UDFSessionCount = udf.Sessions.Count;
            return udf;
        }

        public static IDeviceDataFormat ParseComplianceXML(XmlDocument document)
        {
            XmlElement root = document.DocumentElement;
            if (root == null || root.Name != "EDI_Import")
            {
                return null;
            }

            XMLDeviceDataDownload xml = new XMLDeviceDataDownload
            {
                SerialNumber = root["Device"].GetAttribute("SerialNumber"),
                ModelNumber = root["Device"].GetAttribute("ModelNumber")
            };
            foreach (XmlElement element in root.SelectNodes("Session"))
            {
                xml.Sessions.Add(new TherapySession
                {
                    StartTime = ParseTime(element.GetAttribute("Start")),
                    MaskOnSeconds = ParseInt(element.GetAttribute("MaskOn")),
                    BlowerSeconds = ParseInt(element.GetAttribute("Blower")),
                    DataSource = DeviceDataSource.Therapy
                });
            }
            xml.Sessions = xml.Sessions.OrderBy(s => s.StartTime).ToList();
            for (int i = 0; i < xml.Sessions.Count; i++)
            {
                xml.Sessions[i].SessionID = (uint)(i + 1);
            }
            return xml;
        }

        public static List<byte> FilterUDFDownToEssentialTherapyData(UDFDownload udf)
        {
            List<string> lines = new List<string> { "UDF " + udf.SerialNumber + " " + udf.ModelNumber };
            lines.AddRange(udf.ValidPackets.Select(p => Encoding.ASCII.GetString(p)).Where(l => l.StartsWith("S ", StringComparison.Ordinal)));
            return new List<byte>(Encoding.ASCII.GetBytes(string.Join("\n", lines)));
        }

        private static string[] Lines(byte[] data)
        {
            if (data == null)
            {
                return new string[0];
            }
            return Encoding.ASCII.GetString(data).Replace("\r", string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        private static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd'T'HH:mm", CultureInfo.InvariantCulture);
        }

        private static int ParseInt(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
