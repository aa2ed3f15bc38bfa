using System;
using System.Linq;
using System.Text;
using System.Resources;
using System.Security.Principal;
using System.Linq.Expressions;
using System.Threading;
using log4net;
using Zalmevik.Dravonex.Helpers.Log4net;
namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// const string check for resx keys.
    /// </summary>
    static class Resx
    {
        //static members used to read resx.
        static readonly ResourceManager DEFAULT_RESOURCES_MANAGER;
        /// <summary>
        /// This is assigned null in the static constructor and is readonly, so every lookup falls
        /// through to DEFAULT_RESOURCES_MANAGER.
        /// </summary>
        static readonly ResourceManager RESOUCES_MANAGER;

        static Resx()
        {
            //if you want to use strings from resx put the in this assembly.
            DEFAULT_RESOURCES_MANAGER = new ResourceManager(typeof(Properties.Resources));

            RESOUCES_MANAGER = null;
        }

        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <param name="exp">The XX.</param>
        /// <returns></returns>
        public static string GetString(Expression<Func<string>> exp)
        {
            // Uses the UI culture of the current thread. When no resource is found, the expression
            // itself is compiled and evaluated, returning the property's own value.
            string result = GetBrandResx(exp, (mgr, name) => mgr.GetString(name, Thread.CurrentThread.CurrentUICulture));
            if(result == null)
            {
                result = exp.Compile()();
            }

            return result;
        }

        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <param name="exp">The XX.</param>
        /// <returns></returns>
        static T GetBrandResx<T>(Expression<Func<T>> exp, Func<ResourceManager, string, T> getResx) where T : class
        {
            // Only member-access expressions such as () => Properties.Resources.Foo give a
            // resource name, and that name is the member name alone. Any other expression returns
            // null.
            var m = exp.Body as MemberExpression;
            if (m == null) { return null; }
            string name = m.Member.Name;

            T result = null;

            if (RESOUCES_MANAGER != null)
            {
                result = getResx(RESOUCES_MANAGER, name);
            }

            return result ?? getResx(DEFAULT_RESOURCES_MANAGER, name);
        }

    }
}
