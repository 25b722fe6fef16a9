using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A follow-up form questionnaire.
    /// </summary>
    public class FollowUpFormData : QuestionnaireData
    {
        public FollowUpFormData(DateTime interactionTime)
            : base(interactionTime, 4)
        {
        }
    }
}
