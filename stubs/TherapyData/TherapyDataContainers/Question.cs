// Stand-in for the therapy data library: one answered question of a questionnaire.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>One answered question of a patient questionnaire.</summary>
    public class Question
    {
        public int QuestionNumber { get; set; }

        public int Answer { get; set; }

        public string TextAnswer { get; set; }
    }
}
