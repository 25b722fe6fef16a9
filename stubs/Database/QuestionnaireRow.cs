// Stand-in for the SQL Server database: a row of the questionnaires table.
using Encore.DataContainers;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A questionnaire a patient filled in, stored under its own interaction.
    /// </summary>
    public record QuestionnaireRow(int InteractionId, int PatientId, QuestionnaireData Questionnaire);
}
