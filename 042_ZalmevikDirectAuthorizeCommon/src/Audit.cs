namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// User names as the audit trail records them
    /// </summary>
    public static class Audit
    {
        /// <summary>
        /// The name the user typed when one was given (an alternate user), else the NT4 name
        /// (DOMAIN\user); null when neither is known
        /// </summary>
        public static string TranslateUserName(string nt4Name, string userNameFromInput)
        {
            if (!string.IsNullOrEmpty(userNameFromInput))
                return userNameFromInput;
            return string.IsNullOrEmpty(nt4Name) ? null : nt4Name;
        }
    }
}
