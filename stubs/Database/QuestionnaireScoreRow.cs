// Stand-in for the SQL Server database: a row of the questionnaire scores table.
using Encore.DataContainers;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// The score (FOSQ, short FOSQ or ESS) of a questionnaire interaction.
    /// </summary>
    public record QuestionnaireScoreRow(int InteractionId, int PatientId, QuestionnaireTypes Type, double Score);
}
