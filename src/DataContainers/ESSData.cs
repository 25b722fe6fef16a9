using System;
using System.Linq;

namespace Encore.DataContainers
{
    /// <summary>
    /// An Epworth sleepiness scale questionnaire; its score is the sum of the answers.
    /// </summary>
    public class ESSData : QuestionnaireData
    {
        public ESSData(DateTime interactionTime)
            : base(interactionTime, 1)
        {
        }

        public int Score
        {
            get { return Questions.Sum(q => q.Answer); }
        }
    }
}
