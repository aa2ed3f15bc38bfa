/*
 * Describes one authentication step: whether only a password is asked, the prompt, whether answers
 * echo, and whether it is done.
 */
namespace Zalmevik.Server.SSH
{
    public class AuthenticationInfo
    {
        public bool PasswordOnly { get; set; }
        public string Prompt { get; set; }
        public bool EchoAnswer { get; set; }
        public bool Done { get; set; }
        public override string ToString()
        {
            return string.Format("(PasswordOnly={0}, Prompt='{1}', EchoAnswer={2}, Done={3})", PasswordOnly, Prompt ?? "<none>", EchoAnswer, Done);
        }
    }
}
