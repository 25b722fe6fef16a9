// Stand-in for the therapy data library: the base of smart card user id blocks.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks
{
    /// <summary>The user id block of a smart card.</summary>
    public class UserIDBlock
    {
    }
}
