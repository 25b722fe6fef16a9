using Encore.DataContainers.People;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// A user account and the person who holds it.
    /// </summary>
    public class User
    {
        public Person WhoAmI { get; set; }
    }
}
