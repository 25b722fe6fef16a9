/*
 * Implements IIdentity over a name given at construction, with a fixed authentication type. The
 * identity counts as authenticated whenever the name is not null or empty.
 */
using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The identity of a signed-in user.
    /// </summary>
    public class EncoreIdentity : IIdentity
    {
        public EncoreIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string AuthenticationType
        {
            get { return "Encore"; }
        }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
    }
}
