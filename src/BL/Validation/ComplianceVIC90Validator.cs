/*
 * Validates a VIC 90 entry with four independent checks and adds one result for each check that
 * fails. The caller gets every problem at once, and an empty result set means the entry passed.
 */
using Encore.BL.Validation.Interface;
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    /// <summary>
    /// Checks that a VIC 90 compliance code and its figures can be stored.
    /// </summary>
    public class ComplianceVIC90Validator : IComplianceVIC90Validator
    {
        public ValidationResults Validate(ComplianceVIC90InteractionData data)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(data.VIC90Code))
            {
                Add(results, "The VIC 90 code is missing.", "ComplianceVIC90VR_MissingCode");
            }
            if (data.PatientID <= 0)
            {
                Add(results, "The VIC 90 code has no patient.", "ComplianceVIC90VR_InvalidPatient");
            }
            // Equal start and end dates pass this check.
            if (data.EndDate < data.StartDate)
            {
                Add(results, "The VIC 90 period ends before it starts.", "ComplianceVIC90VR_InvalidDateRange");
            }
            // A null count passes, because a lifted comparison with null is false. For example, 91
            // days in the 90-day period fails, and so does 31 in the 30-day period. Exactly 90 and
            // 30 pass.
            if (data.CompliantDaysIn90DayPeriod > 90 || data.CompliantDaysIn30DayPeriod > 30)
            {
                Add(results, "The VIC 90 code has more compliant days than its period holds.", "ComplianceVIC90VR_InvalidCompliantDays");
            }
            return results;
        }

        private static void Add(ValidationResults results, string message, string key)
        {
            // The key is passed as both the key and the tag of the result. The target and the
            // validator are null.
            results.AddResult(new ValidationResult(message, null, key, key, null));
        }
    }
}
