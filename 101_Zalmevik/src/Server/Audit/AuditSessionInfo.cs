/*
 * Holds the details of one audited session and renders them as a single parenthesised key=value
 * line for logs.
 */
using System;
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    public class AuditSessionInfo
    {
        public Guid SessionGuid { get; set; }
        public string TargetHostname { get; set; }
        public string TargetUserName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string UserName { get; set; }
        public string UserSid { get; set; }
        public string DisplayName { get; set; }
        public string ClientHostname { get; set; }
        public string ClientIp { get; set; }

        public override string ToString()
        {
            // Each string field goes through Utilities.NoneIfNullOrEmpty before formatting, while
            // SessionGuid, Width and Height are formatted as they are; the ten placeholders follow
            // the order the properties are declared in.
            return SafeFormat.Format("(SessionGuid={0}, TargetHostname={1}, TargetUserName={2}, Width={3}, Height={4}, " +
                                     "UserName={5}, UserSid={6}, DisplayName={7}, ClientHostname={8}, ClientIp={9})",
                SessionGuid, Utilities.NoneIfNullOrEmpty(TargetHostname), Utilities.NoneIfNullOrEmpty(TargetUserName), Width, Height,
                Utilities.NoneIfNullOrEmpty(UserName), Utilities.NoneIfNullOrEmpty(UserSid), Utilities.NoneIfNullOrEmpty(DisplayName), Utilities.NoneIfNullOrEmpty(ClientHostname), Utilities.NoneIfNullOrEmpty(ClientIp));
        }
    }
}
