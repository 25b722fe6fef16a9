// Stand-in for the therapy data library: the user id block with the device serial and model.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>User id block holding the serial and model of the device.</summary>
    public class UserIDBlockV2 : UserIDBlock
    {
        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }
    }
}
