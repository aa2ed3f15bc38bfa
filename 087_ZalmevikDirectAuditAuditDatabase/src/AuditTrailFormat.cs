/*
 * Builds a display string by filling the placeholders in a format string with values parsed from a
 * parameter string. It runs as a SQL function returning NVARCHAR(MAX). Any failure, such as a null
 * format string or a placeholder index beyond the parsed values, yields an empty string.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.AuditDatabase.Schema;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AuditTrailFormat : AuditDatabaseStoredProcedure<AuditTrailFormat, AuditTrailFormat.Input, AuditTrailFormat.Output, AuditTrailFormat.Variables>
    {
        #region Input Output
        public struct Input
        {
            [InputMapping(0)]
            public string FormatString;

            [InputMapping(1)]
            public string ParameterString;

            public Input(string formatString, string parameterString)
            {
                this.FormatString = formatString;
                this.ParameterString = parameterString;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            FormatString,
            [Variable(Direction.Input)]
            ParameterString,
            
        };
        #endregion Input Output

        #region SP
        /// <summary>
        /// It is exposed to SQL as a scalar function rather than a procedure.
        /// </summary>
        [SqlFunction(Name = @"AuditTrailFormat")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector", AsFunction = true, ReturnType = "NVARCHAR(MAX)")]
        public static string StoredProcedure(string formatString, string parameterString)
        {
            string result = string.Empty;

            try
            {
                // The result of splitString may be null, and it may contain null elements; both
                // cases are checked below.
                string[] parsedParameters = AuditTrailUtils.splitString(parameterString);

                // Post-process the data to deal with special characters
                if (parsedParameters != null)
                {
                    for (int i = 0; i < parsedParameters.Length; i++)
                    {
                        if (parsedParameters[i] != null)
                        {
                            // Each non-null element is replaced by the result of
                            // FormatAStingParameter, and null elements are left as they are.
                            parsedParameters[i] = AuditTrailUtils.FormatAStingParameter(parsedParameters[i]);
                        }
                    }
                }

                // The string array binds as the object array of params arguments, so element i
                // fills placeholder {i}; for example, format {0}-{1} with two parsed values a and
                // b gives a-b. A null array throws ArgumentNullException, which ends in the empty
                // result.
                result = string.Format(formatString.ToString(), parsedParameters);
            }
            catch(Exception)
            {
                // ignore all exception and return string.Empty
            }

            return result;
        }
        #endregion SP

    }
}
