using System;
using System.Collections.Generic;
using System.Data.SqlClient;

#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>The WhereClause stores SQL text and the param list of a WHERE clause.</summary>
    /// <remarks>    
    /// The m_sqlText is a string like "WHERE COLUMN1=@Pn AND COLUMN2=@Pn+1 OR COLUMN1=@Pn+2 OR COLUMN3=@Pn+3"
    /// The m_parameters is a list object contains 4 params in order of @Pn, @Pn+1, @Pn+2 and @Pn+3.
    ///
    /// Because the name of parameter are different between stored procedures and the SQL scripts, we cannot 
    /// change them arbitrarily. Instead, the index order of the parameters are same between scripts and stored
    /// procedures, the formatting are done with the help of ParameterContext.
    /// </remarks>
    internal class WhereClause
    {
        private const string PARAMETER_NAME = "@P{0:d}";

        private string m_sqlText;
        private List<SqlParameter> m_parameters;

        // Disable the default construct method.
        private WhereClause()
        {
        }

        /// <summary>
        /// Helper class to identify the SQL paramters in SQL scripts and store procedures.
        /// </summary>
        /// <remarks>
        /// There are several store procedures and Singleton.sql contains several clauses of 
        /// WHERE and AND statements. Those statement may have multiple conditions and they were 
        /// assembled in WhereClause class. For example,
        /// 1 WHERE COLUMN1=@P1 AND COLUMN2=@P2 OR COLUMN1=@P3 OR COLUMN3=@P4
        /// 
        /// All this statement and parameter in such statements must modified to work for spceifid 
        /// SQL script or stored procedures. The whole WhereClause is generated via WhereClauseInfo class.
        /// When these statement be generated, we need a index argument to fix the name of these parameters.
        /// Using ParameterContext can make thing easy.
        /// 
        /// For example, if there are two stored procedures of spx1 and spx2, and they all need use
        /// the where clause generation above, then:
        /// 1. spx1 needs use @P() for a Int and a string, so the Index is 2, we can get "WHERE COLUMN1=@P2 AND COLUMN2=@P3 OR COLUMN1=@P4 OR COLUMN3=@P5"
        /// 2. So spx2 must using another name for it parameters, so the Index is 6, we will get 
        /// "WHERE COLUMN1=@P6 AND COLUMN2=@P7 OR COLUMN1=@P8 OR COLUMN3=@P9"
        /// </remarks>
        public class ParameterContext
        {
            private int currentIndex = 0;

            /// <summary>
            /// Get/Set the Index of parameter.
            /// </summary>
            public int Index
            {
                get { return currentIndex; }
                set { currentIndex = value; }
            }
        }

        /// <summary>
        /// Get the sql clause text string.
        /// </summary>
        public string SqlText
        {
            get { return m_sqlText; }
        }

        /// <summary>
        /// Get the params in read-only list format.
        /// </summary>
        public IList<SqlParameter> Parameters
        {
            get { return m_parameters.AsReadOnly(); }
        }
        
        internal static WhereClause CreateInstance(WhereClauseInfo info, 
                                          ref ParameterContext context)
        {
            // Create the context for the first time call.
            if (context == null)
            {
                context = new ParameterContext();
            }

            int count = info.Parameters.Count;
            List<SqlParameter> parameters = new List<SqlParameter>(count);
            string[] replacements = new string[count];

            // Create new params
            for (int i = 0; i < count; i++)
            {
                string paramName = string.Format(PARAMETER_NAME, context.Index + i);
                replacements[i] = paramName;
                SqlParameter src = info.Parameters[i];
                parameters.Add(new SqlParameter(paramName, src.SqlDbType, src.Size, src.Direction, 
                        src.IsNullable, src.Precision, src.Scale , src.SourceColumn, 
                        src.SourceVersion, src.Value));
            }

            // The info text must contain only "{n}" placeholders. Literal braces in the SQL would
            // have to be doubled to survive this formatting.
            string sqlText = string.Format(info.SqlFormatString, replacements);

            // Increase the index
            context.Index += count;

            return new WhereClause() { m_sqlText = sqlText, m_parameters = parameters };
        }
    }
}
