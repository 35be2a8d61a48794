namespace Syranex.Core.Entities.DTO
{
    /// <summary>
    /// Request body for a password reset, carrying only the email.
    /// </summary>
    public class ResetPasswordDTO
    {
        public string Email;
    }
}
