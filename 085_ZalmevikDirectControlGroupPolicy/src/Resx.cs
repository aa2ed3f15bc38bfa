/*
 * Looks up a string or bitmap by the name of the resource property referenced in a lambda such as
 * () => Resources.Title. A second resource manager would be consulted first, but it is set to null
 * here and, being readonly, never changes. Lookups therefore go to the default resources for the
 * current UI culture. If that yields null, the lambda itself is compiled and run.
 */
using System.Linq.Expressions;
using System.Resources;
using System.Threading;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    internal static class Resx
    {
        private static readonly ResourceManager DEFAULT_RESOURCES_MANAGER;
        private static readonly ResourceManager RESOUCES_MANAGER;

        static Resx()
        {
            DEFAULT_RESOURCES_MANAGER = new ResourceManager(typeof (Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources));
            RESOUCES_MANAGER = null;
        }

        public static System.Drawing.Bitmap GetBitmap(Expression<System.Func<System.Drawing.Bitmap>> exp)
        {
            var bitmap = GetBrandResx<System.Drawing.Bitmap>(exp, (mgr, name) => (System.Drawing.Bitmap) mgr.GetObject(name, Thread.CurrentThread.CurrentUICulture));
            return bitmap ?? exp.Compile().Invoke();            
        }

        public static string GetString(Expression<System.Func<string>> exp)
        {
            var value =  GetBrandResx<string>(exp, (mgr, name) => mgr.GetString(name, Thread.CurrentThread.CurrentUICulture));
            return value ?? exp.Compile().Invoke();
        }

        public static string FormatString(Expression<System.Func<string>> exp, params object[] args)
        {
            var format = GetBrandResx<string>(exp, (mgr, name) => mgr.GetString(name, Thread.CurrentThread.CurrentUICulture));
            format = format ?? exp.Compile().Invoke();
            // The looked-up text is used as the format string for args.
            return string.Format(format, args);
        }

        /// <summary>
        /// Returns null when the lambda body is not a member access, for example () =&gt; "text",
        /// so callers fall back to running the lambda.
        /// </summary>
        private static T GetBrandResx<T>(Expression<System.Func<T>> exp, System.Func<ResourceManager, string, T> getResx) where T : class
        {
            
            var memberExpr = exp.Body as MemberExpression;
            if (memberExpr == null)
            {
                return null;
            }

            var name = memberExpr.Member.Name;
            var value = RESOUCES_MANAGER == null ? null : getResx.Invoke(RESOUCES_MANAGER, name);
            return value ?? getResx.Invoke(DEFAULT_RESOURCES_MANAGER, name);
        }
    }
}
