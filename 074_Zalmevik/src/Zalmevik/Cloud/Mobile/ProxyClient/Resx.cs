/*
 * Looks up a localized string named by a property-access expression, using a ResourceManager
 * cached per declaring type. GetString takes the member's name and declaring type from an
 * expression such as () => Resources.Key, queries that type's manager in the current thread's UI
 * culture, and formats the result when arguments are given.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    public static class Resx
    {
        /// <summary>
        /// Keyed by type full name. The lookup and the insert each take their own lock, so two
        /// threads may both build a manager for one type, and the later write wins. A type without
        /// a full name gets a new, uncached manager on every call.
        /// </summary>
        static readonly Dictionary<string, System.Resources.ResourceManager> RESX_MANAGERS = new Dictionary<string, System.Resources.ResourceManager>();
        private static System.Resources.ResourceManager GetResxMgr(System.Type type)
        {
            if (type == null) return null;
            System.Resources.ResourceManager resx_mgr;
            var type_name = type.FullName;
            if (type_name == null) return new System.Resources.ResourceManager(type);
            lock (RESX_MANAGERS)
            {
                if (RESX_MANAGERS.TryGetValue(type_name, out resx_mgr)) return resx_mgr;
            }

            resx_mgr = new System.Resources.ResourceManager(type);
            lock (RESX_MANAGERS)
            {
                RESX_MANAGERS[type_name] = resx_mgr;
            }

            return resx_mgr;
        }

        private static IEnumerable<System.Resources.ResourceManager> GetResxMgrs(System.Type type)
        {
            yield return GetResxMgr(type);
        }

        public static string GetString(System.Linq.Expressions.Expression<System.Func<string>> exp, params object[] args)
        {
            var exp_body_as_member_exp = exp.Body as System.Linq.Expressions.MemberExpression;
            // Returns null when the expression body is not a member access or no string is found.
            if (exp_body_as_member_exp == null) return null;
            return GetResxMgrs(exp_body_as_member_exp.Member.DeclaringType)
                .Where(r => r != null)
                .Select(r => r.GetString(exp_body_as_member_exp.Member.Name, System.Threading.Thread.CurrentThread.CurrentUICulture))
                .Where(v => v != null)
                .Select(v => args.Length > 0 ? string.Format(v, args) : v)
                .FirstOrDefault();
        }
    }
}
