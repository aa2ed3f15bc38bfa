using System;
using System.Reflection;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Client-side shorthand for StoredProcedure&lt;P, P.Input, P.Output, P.Variables&gt;. The
    /// nested Input, Output and Variables types of P are found by reflection, and so is the
    /// StoredProcedure&lt;,,,&gt; that P derives from, so P's own database assembly runs the call.
    /// The result is the one that call returns (P.Output, or IEnumerable of P.Output).
    /// Not compiled into the database assemblies: it needs Microsoft.CSharp, which SQL Server
    /// does not host.
    /// </summary>
    public static class StoredProcedure<P>
    {
        public static dynamic Execute(string connectionString, object input)
        {
            return Invoke("Execute", connectionString, input);
        }

        public static dynamic ExecuteNonQuery(string connectionString, object input)
        {
            return Invoke("ExecuteNonQuery", connectionString, input);
        }

        internal static object Invoke(string method, string connectionString, object input)
        {
            Type procedure = typeof(P);
            Type baseType = procedure.BaseType;
            while (baseType != null && !(baseType.IsGenericType && baseType.GetGenericTypeDefinition().FullName == "Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure`4"))
            {
                baseType = baseType.BaseType;
            }
            if (baseType == null)
            {
                throw new InvalidOperationException(string.Format("'{0}' is not a stored procedure", procedure.Name));
            }

            Type inputType = procedure.GetNestedType("Input");
            MethodInfo execute = baseType.GetMethod(method, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null,
                new Type[] { typeof(string), inputType }, null);
            try
            {
                return execute.Invoke(null, new object[] { connectionString, input });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    /// <summary>
    /// The same shorthand with P's Input type named: StoredProcedure&lt;P, P.Input&gt;.
    /// </summary>
    public static class StoredProcedure<P, TInput>
    {
        public static dynamic Execute(string connectionString, TInput input)
        {
            return StoredProcedure<P>.Invoke("Execute", connectionString, input);
        }

        public static dynamic ExecuteNonQuery(string connectionString, TInput input)
        {
            return StoredProcedure<P>.Invoke("ExecuteNonQuery", connectionString, input);
        }

        /// <summary>
        /// A list of values as the one string parameter the procedure reads them from.
        /// </summary>
        public static string ConvertToInput(System.Collections.Generic.IList<string> values)
        {
            return SqlHelper.MulitpleValueString.ConvertToInput(values);
        }
    }
}
