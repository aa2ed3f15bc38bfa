using System;

namespace Zalmevik.Server.Common
{
    public class WindowsAccountHelper
    {
        public WindowsAccountHelper(String host, String account)
        {
            this.UserName = account;
            this.Domain = host;
            this.IsUPN = false;

            // Exactly one @ marks a UPN: a@b gives UserName a, Domain b and LogonName a@b. Two or
            // more @ fall through to the backslash branch, and a null account throws here.
            var UPNParts = account.Split('@');
            if (UPNParts.Length == 2)
            {
                this.IsUPN = true;
                this.UserName = UPNParts[0];
                this.Domain = UPNParts[1];
                this.LogonName = account;
            }
            else
            {
                var accountParts = account.Split(new [] {'\\'});
                if (accountParts.Length == 2)
                {
                    this.Domain = accountParts[0];
                    this.UserName = accountParts[1];
                }
                this.LogonName = Domain + @"\" + this.UserName;
            }
        }

        public string LogonName { get; private set; }

        public String UserName { get; private set; }

        public String Domain { get; private set; }

        public bool IsUPN { get; private set; }

        public static String GetLogonName(String host, String account)
        {
            var wah = new WindowsAccountHelper(host, account);
            return wah.LogonName;
        }
    }
}
