using System;
using System.Linq;

namespace Encore.DataContainers
{
    /// <summary>
    /// A functional outcomes of sleep questionnaire; its score is the mean answer.
    /// </summary>
    public class FOSQData : QuestionnaireData
    {
        public FOSQData(DateTime interactionTime)
            : this(interactionTime, 2)
        {
        }

        protected FOSQData(DateTime interactionTime, int interactionType)
            : base(interactionTime, interactionType)
        {
        }

        public double Score
        {
            get { return Questions.Count == 0 ? 0 : Questions.Average(q => q.Answer); }
        }
    }
}
