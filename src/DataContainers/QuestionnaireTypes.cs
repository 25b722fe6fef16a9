namespace Encore.DataContainers
{
    /// <summary>
    /// Kinds of patient questionnaires.
    /// </summary>
    public enum QuestionnaireTypes
    {
        ESS,
        FollowUpForm,
        FOSQ,
        ShortFOSQ
    }
}
