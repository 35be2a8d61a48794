/*
 * Login response shape holding a message, a list of Player records named UserNames, and a user id.
 */
using System.Collections.Generic;

namespace Syranex.Core.Entities.DTO
{
    public class LoginDTO
    {
        public string Message;
        public List<Player> UserNames;
        public string UserId;
    }
}
