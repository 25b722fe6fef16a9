// Stand-in for the SQL Server database: a row of the raw therapy data table.
using System;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A stored download: its raw bytes (or, for plain therapy data, the PTD itself), device facts, local session range and session ids.
    /// </summary>
    public record DownloadRow(int InteractionId, int PatientId, StoredTherapyDataTypes StoredType, byte[] RawData, PatientTherapyDeviceData PTD,
        TransportTypes TransportType, string SerialNumber, string ModelNumber, string DeviceFirmwareVersion, string ModemEncoreId,
        DateTime StartRange, DateTime EndRange, bool IsSuspect, uint[] SessionIds);
}
