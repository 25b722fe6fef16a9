using System.Linq;
using Encore.DAL.SqlServer;

namespace Encore.Features
{
    /// <summary>
    /// Tells whether a company has a feature turned on; a company without a flag row has it off.
    /// </summary>
    public static class Feature
    {
        public static bool IsEnabled(string featureName, int companyId)
        {
            return Database.Current.FeatureFlags.Any(f => f.CompanyId == companyId && f.Name == featureName && f.Enabled);
        }
    }
}
