// Stand-in for the therapy data library: the kinds of interaction.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Kind of interaction that brought the therapy data.</summary>
    public enum InteractionTypes
    {
        EDIImput
    }
}
