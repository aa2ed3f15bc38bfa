using System.Collections.Generic;
using System.Linq.Expressions;
using System.Resources;
using System.Threading;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Looks up a resource string by the member name of a Properties.Resources accessor, in the
    /// resources class that declares it, for the current UI culture.
    /// </summary>
    static class Resx
    {
        static readonly Dictionary<System.Type, ResourceManager> MANAGERS = new Dictionary<System.Type, ResourceManager>();

        public static string GetString(Expression<System.Func<string>> exp)
        {
            var member = exp.Body as MemberExpression;
            if (member == null)
            {
                return exp.Compile().Invoke();
            }

            ResourceManager manager;
            lock (MANAGERS)
            {
                if (!MANAGERS.TryGetValue(member.Member.DeclaringType, out manager))
                {
                    manager = new ResourceManager(member.Member.DeclaringType);
                    MANAGERS[member.Member.DeclaringType] = manager;
                }
            }
            return manager.GetString(member.Member.Name, Thread.CurrentThread.CurrentUICulture) ?? exp.Compile().Invoke();
        }

        public static string FormatString(Expression<System.Func<string>> exp, params object[] args)
        {
            return string.Format(GetString(exp), args);
        }
    }
}
