/*
 * Keeps a download's questionnaires in one list, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace Encore.DataContainers
{
    /// <summary>
    /// The questionnaires of one download.
    /// </summary>
    public class QuestionnairesData
    {
        public QuestionnairesData()
        {
            Questionnaires = new List<QuestionnaireData>();
        }

        /// <summary>
        /// The private setter keeps the same list object, though callers may add or remove
        /// questionnaires.
        /// </summary>
        public List<QuestionnaireData> Questionnaires { get; private set; }
    }
}
