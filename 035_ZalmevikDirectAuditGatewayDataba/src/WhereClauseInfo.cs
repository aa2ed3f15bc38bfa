using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;

#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>The WhereClauseInfo stores SQL text and the param list of a WHERE clause.</summary>
    /// <remarks>    
    /// The m_sqlText is a string like "WHERE COLUMN1=@P0 AND COLUMN2=@P1 OR COLUMN1=@P2 OR COLUMN3=@P3"
    /// The m_parameters is a list object contains 4 params.
    /// Because the name of parameter are different between stored procedures and the SQL scripts,
    /// we cannot change them here according to different context. Instead, because the index order 
    /// of the parameters is same between scripts and stored procedures, the replacement is delayed
    /// to the place when the scripts and stored procedure text are assembled together and the 
    /// SQL command is created, the replacement is done in WhereClause.CreateInstance with the help of
    /// ParameterContext.
    /// </remarks>
    internal class WhereClauseInfo
    {
        private string m_sqlText;
        private List<SqlParameter> m_parameters = 
                new List<SqlParameter>();

        public WhereClauseInfo(string sqlClause)
        {
            m_sqlText = sqlClause;
        }

        /// <summary>
        /// Get the sql clause text string.
        /// </summary>
        public string SqlFormatString
        {
            get { return m_sqlText; }
        }

        /// <summary>
        /// Get the params for current where clause.
        /// </summary>
        public List<SqlParameter> Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// And several group of clauses to single clause text.
        /// </summary>
        /// <param name="clauses">The clauses to be added.</param>
        /// <returns>New clause.</returns>
        public static WhereClauseInfo And(WhereClauseInfo[] clauses)
        {
            return Merge(clauses, "AND");
        }

        /// <summary>
        /// Or two groups of clauses to single clause text.
        /// </summary>
        /// <param name="clauses">The clauses to be ord.</param>
        /// <returns>New clause.</returns>
        public static WhereClauseInfo Or(WhereClauseInfo[] clauses)
        {
            return Merge(clauses, "OR");
        }

        /// <summary>
        /// An empty array returns null. A single clause is returned as is, with no parentheses. The
        /// first clause keeps its own placeholder numbers. Each later clause is renumbered past the
        /// parameters already gathered, for example a second clause "{0}" after two parameters
        /// becomes "{2}".
        /// </summary>
        private static WhereClauseInfo Merge(WhereClauseInfo[] clauses, string operation)
        {
            WhereClauseInfo result = null;
            int count = clauses.Length;

            if (count == 1)
            {
                result = clauses[0];
            }
            else if (count > 1)
            {
                List<SqlParameter> param =
                        new List<SqlParameter>();
                StringBuilder builder =
                        new StringBuilder();

                for (int i = 0; i < count; i++)
                {
                    int paramCount = clauses[i].m_parameters.Count;

                    if (i == 0)
                    {
                        // Because the first clause is appended with AppendFormat, its "{n}"
                        // placeholders are formatted against the single argument. A first clause
                        // that has any parameter other than {0} throws a FormatException.
                        builder.AppendFormat("({0})", clauses[i].m_sqlText);
                    }
                    else
                    {
                        string[] formatStrings = new string[paramCount];
                        for (int j = 0; j < paramCount; j++)
                        {
                            formatStrings[j] = string.Format("{{{0}}}", param.Count + j);
                        }

                        builder.AppendFormat(" {0} ({1})", operation, 
                                string.Format(clauses[i].m_sqlText, formatStrings));
                    }

                    // Parameters are appended in the same order as the renumbered placeholders, so
                    // placeholder n matches list index n.
                    param.AddRange(clauses[i].m_parameters);
                }

                result = new WhereClauseInfo(builder.ToString());
                result.m_parameters.AddRange(param);
            }

            return result;
        }
    }
}
