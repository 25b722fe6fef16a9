// Stand-in for the therapy data library: the kinds of patient questionnaire.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Kind of patient questionnaire.</summary>
    public enum QuestionnaireTypes
    {
        ESS,
        FOSQ,
        FollowUp,
        ShortFOSQ
    }
}
