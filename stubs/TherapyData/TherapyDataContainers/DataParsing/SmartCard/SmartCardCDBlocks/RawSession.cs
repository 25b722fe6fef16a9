// Stand-in for the therapy data library: one session as read from a smart card (an S line).
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>A session as read from the card, with its error status.</summary>
    public class RawSession
    {
        public DateTime StartTime { get; set; }

        public int MaskOnSeconds { get; set; }

        public int BlowerSeconds { get; set; }

        public SessionErrorStatus ErrorStatus { get; set; }
    }
}
