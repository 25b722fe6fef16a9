// Stand-in for the enterprise validation block: one validation result.
namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>One finding of a validation, with its message, key and tag.</summary>
    public class ValidationResult
    {
        public ValidationResult(string message, object target, string key, string tag, Validator validator)
        {
            Message = message;
            Key = key;
            Tag = tag;
        }

        public string Message { get; }

        public string Key { get; }

        public string Tag { get; }
    }
}
