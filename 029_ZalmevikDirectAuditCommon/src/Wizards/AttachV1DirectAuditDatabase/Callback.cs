/*
 * Declares a callback type that takes one DatabaseData argument and returns nothing, so a caller
 * can pass any void method that accepts DatabaseData.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using ADResult = System.Collections.Generic.KeyValuePair<string, string[]>;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Wizards.EnableReporting;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    public delegate void Callback(DatabaseData data);
}
