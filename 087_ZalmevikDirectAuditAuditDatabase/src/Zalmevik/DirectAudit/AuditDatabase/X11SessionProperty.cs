/*
 * A plain class in the AuditDatabase namespace that has no state. It holds only the "<Unknown>"
 * constant and an empty public constructor, so code can refer to the text as
 * X11SessionProperty.UNKNOWN without creating an instance.
 */
using System.Timers;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Data.SqlClient;

using InputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute;
using OutputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute;
using VariableAttribute = Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute;
using StoredProcedureAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute;
using StoredProcedureParameterAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureParameterAttribute;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase
{
    public class X11SessionProperty
    {
        /// <summary>
        /// A compile-time constant, so its value is copied into any assembly that refers to it.
        /// </summary>
        public const string UNKNOWN = "<Unknown>";

        /// <summary>
        /// Creates an instance with no state, since the class has no fields.
        /// </summary>
        public X11SessionProperty() { }
    }
}
