namespace Encore.DataContainers
{
    /// <summary>
    /// One answered question of a questionnaire.
    /// </summary>
    public class Question
    {
        public int QuestionNumber { get; set; }
        public int Answer { get; set; }
        public string TextAnswer { get; set; }
    }
}
