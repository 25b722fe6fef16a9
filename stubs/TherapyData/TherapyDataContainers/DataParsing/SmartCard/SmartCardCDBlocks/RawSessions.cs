// Stand-in for the therapy data library: a list of raw smart card sessions.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>A list of raw smart card sessions.</summary>
    public class RawSessions : List<RawSession>
    {
    }
}
