// Stand-in for the SQL Server database: a row of the waveform channels table.
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// The waveform channels of one session of a stored download.
    /// </summary>
    public record WaveformRow(int InteractionId, uint SessionId, List<Channel> Channels);
}
