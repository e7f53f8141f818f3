/*
 * Carries an operation's success flag, message and resulting user id.
 */
namespace Application.Security
{
    public class SecurityInfo
    {
        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public int UserID { get; set; }
    }
}
