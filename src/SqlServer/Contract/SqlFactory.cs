using Encore.DI;

namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// Creates database objects by their interface, through the names DIContext knows without the leading I.
    /// </summary>
    public static class SqlFactory
    {
        public static T GetObject<T>()
        {
            return (T)DIContext.GetObject(typeof(T).Name.Substring(1));
        }
    }
}
