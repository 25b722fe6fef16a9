using Encore.DAL.SqlServer;
using Encore.DataContainers.Security;

namespace Encore.BL.Security
{
    /// <summary>
    /// Looks up user accounts by their sign-in name.
    /// </summary>
    public class UserManagement
    {
        public User GetUserByName(string userName)
        {
            return Database.Current.Users[userName];
        }
    }
}
