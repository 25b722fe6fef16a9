// Stand-in for the therapy data library: a patient questionnaire (a Q line of a smart card).
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>A patient questionnaire with its answers.</summary>
    public class QuestionnaireData
    {
        public QuestionnaireTypes QuestionnaireType { get; set; }

        public DateTime InteractionTime { get; set; }

        public Guid CreatedByPersonGuid { get; set; }

        public int CreatedByPersonID { get; set; }

        public int EntityId { get; set; }

        public int InteractionCompanyID { get; set; }

        public Guid InteractionGUID { get; set; }

        public int InteractionID { get; set; }

        public string Name { get; set; }

        public int PatientID { get; set; }

        public List<Question> Questions { get; set; } = new List<Question>();
    }
}
