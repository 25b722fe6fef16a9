// Stand-in for the therapy data library: the questionnaires of a download.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>The patient questionnaires of a download.</summary>
    public class QuestionnairesData
    {
        public List<QuestionnaireData> Questionnaires { get; set; } = new List<QuestionnaireData>();
    }
}
