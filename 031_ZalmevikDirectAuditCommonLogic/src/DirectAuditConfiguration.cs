namespace Zalmevik.DirectAudit.Common.Logic
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zalmevik.Garratia;
    using Cfw = Zalmevik.Garratia;
    #endregion

    /// <summary>
    /// Helper class to deserialize the message returned by LRPC2
    /// </summary>
    public class DirectAuditConfiguration
    {
        #region object members

        /// <summary>
        /// Returned status code.  0 = success.
        /// </summary>
        public int Status;

        /// <summary>
        /// Human readable error string, only useful if the status is non-zero.
        /// </summary>
        public string Error;

        /// <summary>
        /// Does the client have Auditing configured and enabled?
        /// </summary>
        public bool Enabled;

        /// <summary>
        /// A human readable name for this DirectAudit installation.
        /// </summary>
        public string InstallationName;

        /// <summary>
        /// The unique system GUID for this DirectAudit installation.
        /// </summary>
        public Guid InstallationId;

        /// <summary>
        /// A human readable name for the logical audit data store to/from
        /// which this installation stores/retrieves data.
        /// </summary>
        public string AuditStoreName;

        /// <summary>
        /// The list of Midtier endpoints, if any, this DirectAudit Agent
        /// should use. May be an empty IEnumerable&lt;string&gt; if no
        /// legacy Midtier endpoints are configured.
        /// </summary>
        public IEnumerable<string> LegacyEndpoints;

        /// <summary>
        /// The list of Gateway endpoints, if any, this DirectAudit Agent
        /// should use.
        /// </summary>
        public IEnumerable<string> SslEndpoints;

        /// <summary>
        /// Is video audit enabled
        /// </summary>
        public bool VideoAuditEnabled = true;

        /// <summary>
        /// A list of site names in which the agent should be installed.
        /// </summary>
        public IEnumerable<string> SitesInScope;

        /// <summary>
        /// A list of subnets in which the agent should be installed.
        /// </summary>
        public IEnumerable<string> SubnetsInScope;
        #endregion

        #region object methods

        /// <summary>
        /// A human readable string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Enabled: {0} " +
                "InstallationName: {1} " +
                "InstallationId: {2} " +
                "AuditStoreName: {3} " +
                "LegacyEndpoints: {4} " +
                "SslEndpoints: {5} " +
                "VideoAuditEnabled: {6} " +
                "SitesInScope: {7} " +
                "SubnetsInScope: {8}",
                Enabled,
                InstallationName ?? "NA",
                InstallationId,
                AuditStoreName ?? "NA",
                string.Join(",", LegacyEndpoints ?? new[] { "NA" }),
                string.Join(",", SslEndpoints ?? new[] { "NA" }),
                VideoAuditEnabled,
                string.Join(",", SitesInScope ?? new[] { "NA" }),
                string.Join(",", SubnetsInScope ?? new[] { "NA" }));
        }
        #endregion

        #region constructor
        /// <summary>
        /// Creates an instance of the class based on a list of
        /// message elements returned by LRPC2.
        /// </summary>
        /// <param name="payload">The list of message elments returned by LRPC2</param>
        public DirectAuditConfiguration(IEnumerable<object> payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("DirectAuditConfiguration.payload");
            }

            // Fields are identified purely by their order in the payload, so the sender's element
            // order must match these cases exactly.
            int position = 0;
            foreach (var value in payload)
            {
                switch (position)
                {
                    case 0:
                        Status = Cfw.LRPC2Client.Parse<int>(value, position);
                        break;

                    case 1:
                        Error = Cfw.LRPC2Client.Parse<string>(value, position);
                        // Status must arrive before Error; a non-zero status aborts construction
                        // once the error text is known, so later fields are never parsed.
                        if (Status != 0)
                        {
                            throw new ZalmevikException(
                                string.Format(
                                    "LRPC2 data returned unexpected status. " +
                                    "Received value: {0}. " +
                                    "Error: {1}",
                                    Status,
                                    Error ?? "<N/A>"));
                        }
                        break;

                    case 2:
                        Enabled = Cfw.LRPC2Client.Parse<bool>(value, position);
                        break;

                    case 3:
                        // An unparsable GUID is ignored and leaves InstallationId as Guid.Empty
                        // instead of failing construction.
                        Guid.TryParse(Cfw.LRPC2Client.Parse<string>(value, position), out this.InstallationId);
                        break;

                    case 4:
                        InstallationName = Cfw.LRPC2Client.Parse<string>(value, position);
                        break;

                    case 5:
                        AuditStoreName = Cfw.LRPC2Client.Parse<string>(value, position);
                        break;
                    case 6:
                        // VideoAuditEnabled keeps its default of true when the payload ends before
                        // this element.
                        VideoAuditEnabled = Cfw.LRPC2Client.Parse<bool>(value, position);
                        break;
                    case 7:
                        // The SSL endpoint list comes before the legacy one in the payload, which
                        // is the reverse of the field declaration order.
                        SslEndpoints = Cfw.LRPC2Client.Parse<IEnumerable<string>>(value, position);
                        break;
                    case 8:
                        LegacyEndpoints = Cfw.LRPC2Client.Parse<IEnumerable<string>>(value, position);
                        break;
                    case 9:
                        SitesInScope = Cfw.LRPC2Client.Parse<IEnumerable<string>>(value, position);
                        break;
                    case 10:
                        SubnetsInScope = Cfw.LRPC2Client.Parse<IEnumerable<string>>(value, position);
                        break;

                    default:
                        // Extra trailing elements are logged and skipped, so a sender that appends
                        // new fields does not break this parser.
                        Log.Warning(
                            "DirectAuditConfiguration received unexpected token at " +
                            "Index: {0} Received Type: {1} Data: {2}",
                            position,
                            value != null ? value.GetType().ToString() : "<NULL>",
                            value ?? "<NULL>");
                        break;
                }
                // The position advances for every element, including ones that were skipped.
                position++;
            }
        }
        #endregion
    }
}
