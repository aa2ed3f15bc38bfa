/*
 * Joins values into one string, each value's ToString (empty for null) followed by a fixed
 * separator, so three values give three separators.
 */
using System;
using Zalmevik.Garratia;
using AuditTrail.Properties;

namespace Zalmevik.DirectAudit.AuditTrail
{
    static class AuditTrailUtil
    {
    public static string ConvertToString(Object[] parameters)
    {
        string parameter = string.Empty;


        foreach (object o in parameters)
        {
            parameter += (o == null ? string.Empty : o.ToString()) + "$ctrl$field$ctrl$";
        }
        return parameter;

    }
    }

}
