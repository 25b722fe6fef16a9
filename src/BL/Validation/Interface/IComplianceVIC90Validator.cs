using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation.Interface
{
    /// <summary>
    /// Checks a VIC 90 compliance code before it is stored.
    /// </summary>
    public interface IComplianceVIC90Validator
    {
        ValidationResults Validate(ComplianceVIC90InteractionData data);
    }
}
