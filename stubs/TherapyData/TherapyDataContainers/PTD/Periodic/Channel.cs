// Stand-in for the therapy data library: one waveform channel of a session (a W line).
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic
{
    /// <summary>A named waveform channel with its samples.</summary>
    public class Channel
    {
        public string Name { get; set; }

        public List<int> Values { get; set; } = new List<int>();
    }
}
