/*
 * Stored user account adding an Email marked UniqueConstraint, a Password string, a Language and
 * an int anonymous field to the inherited id.
 */
using Sqo.Attributes;


namespace Syranex.Core.Entities
{
    public class User:ADbObject
    {
        [UniqueConstraint]
        public string Email;
        public string Password;
        public string Language;
        public int anonymous;
       
    }
}
