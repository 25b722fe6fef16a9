// Stand-in for the enterprise validation block: the validator type named by a result.
namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>A validator; only its type is used, as the last argument of a result.</summary>
    public abstract class Validator
    {
    }
}
