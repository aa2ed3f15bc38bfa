/*
 * Enumerates six value kinds: string, integer, float, date-time, boolean and enumeration.
 */
using System;

using Zalmevik.DirectAudit.GatewayDatabase.Query.Groups;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.Logging;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query {
    /// <summary>
    /// Only String is numbered explicitly; the rest follow as 1 to 5, so DateTime is 3 and
    /// reordering would renumber them.
    /// </summary>
    public enum PropertyType { String=0, Integer, Float, DateTime, Boolean, Enumeration };
}
