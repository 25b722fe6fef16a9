using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Encore.DataContainers
{
    /// <summary>
    /// The decoded performance check codes and the problems found while decoding them.
    /// </summary>
    public class DevicePerformanceCheckParseResults
    {
        public DevicePerformanceCheckParseResults()
        {
            ValidationResults = new ValidationResults();
            PerformanceCodes = new List<PerformanceCheckCodeRaw>();
        }

        public ValidationResults ValidationResults { get; private set; }
        public List<PerformanceCheckCodeRaw> PerformanceCodes { get; private set; }
    }
}
