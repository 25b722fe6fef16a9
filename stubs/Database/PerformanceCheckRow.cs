// Stand-in for the SQL Server database: a row of the device performance checks table.
using Encore.DataContainers;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A stored device performance check interaction and the user name it was stored with (null when none was given).
    /// </summary>
    public record PerformanceCheckRow(DevicePerformanceCheckInteractionData Data, string UserName);
}
