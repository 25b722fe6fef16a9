/*
 * Base for questionnaire records. Subclasses fix the interaction time and type through the
 * protected constructor. The question list starts empty and cannot be replaced, and the remaining
 * identifiers and metadata are set afterwards.
 */
using System;
using System.Collections.Generic;

namespace Encore.DataContainers
{
    /// <summary>
    /// A questionnaire a patient filled in, with its answers.
    /// </summary>
    public abstract class QuestionnaireData
    {
        protected QuestionnaireData(DateTime interactionTime, int interactionType)
        {
            InteractionTime = interactionTime;
            InteractionType = interactionType;
            Questions = new List<Question>();
        }

        public Guid CreatedByPersonGuid { get; set; }
        public int CreatedByPersonID { get; set; }
        public int EntityId { get; set; }
        public int InteractionCompanyID { get; set; }
        public Guid InteractionGUID { get; set; }
        public int InteractionID { get; set; }
        public DateTime InteractionTime { get; set; }
        public string Name { get; set; }
        public int PatientID { get; set; }
        public QuestionnaireTypes QuestionnaireType { get; set; }
        public List<Question> Questions { get; private set; }
        /// <summary>
        /// Set only by the constructor. It is an int kept separate from the QuestionnaireType enum.
        /// </summary>
        public int InteractionType { get; private set; }
    }
}
