/*
 * Keeps one shared page factory per page type and uses it to add a property page through
 * caller-supplied callbacks. GetFactory creates a PropertyPageFactory<T> on first request and
 * caches it, so every caller asking for the same T shares its validating handlers and its
 * per-thread adding flag. AddPage lets the handlers veto the add, then ignores nested calls on the
 * same thread, then adds either an error page or the created page, falling back to an error page
 * when creating or adding throws.
 */
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Mobile.ProxyClient;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    ///  This is a singleton factory to create a property page singleton uses for property pages that
    ///  requires single using and validation before using
    /// </summary>
    internal class PropertyPageFactory
    {
        public static PropertyPageFactory<T> GetFactory<T>() where T : PropertyPage
        {
            var type = typeof(T);
            lock (m_gFactories)
            {
                // The check and the add run under one lock, so two threads cannot both add the
                // same type, which would make Add throw on the duplicate key.
                if (!m_gFactories.ContainsKey(type))
                {
                    m_gFactories.Add(type, new PropertyPageFactory<T>());
                }

                return (PropertyPageFactory<T>)m_gFactories[type];
            }
        }

        private static Dictionary<Type, object> m_gFactories = new Dictionary<Type, object>();
    }

    /// <summary>
    ///  This is a singleton factory to create a property page singleton uses for property pages that
    ///  requires single using and validation before using
    /// </summary>
    internal class PropertyPageFactory<T> where T : PropertyPage
    {
        public class ValidatingEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
        }

        public PropertyPageFactory()
        {
            AddPageValidatingEvents = null;
            // The flag is per thread and starts false, so an add in progress on one thread does
            // not block another thread.
            IsAdding = new ThreadLocal<bool>(() => false);
        }

        public Delegate AddPageValidatingEvents { get; set; }
        public ThreadLocal<bool> IsAdding { get; set; }

        public event EventHandler<ValidatingEventArgs> AddPageValidating
        {
            add
            {
                AddPageValidatingEvents = (EventHandler<ValidatingEventArgs>)Delegate.Combine(AddPageValidatingEvents, value);
            }
            remove
            {
                AddPageValidatingEvents = (EventHandler<ValidatingEventArgs>)Delegate.Remove(AddPageValidatingEvents, value);
            }
        }

        public void AddPage(object sender, Func<T> createPageFunc, Action<PropertyPage> addPageFunc, string pageTitle,
            Func<bool> isCreateErrorPageFunc = null)
        {
            if (AddPageValidatingEvents != null)
            {
                var args = new ValidatingEventArgs();
                // All handlers share one args object and run in subscription order; the first to
                // set Cancel stops the rest and nothing is added.
                foreach (var eventHandle in AddPageValidatingEvents.GetInvocationList())
                {
                    eventHandle.DynamicInvoke(new object[] { sender, args });
                    if (args.Cancel)
                        return;
                }
            }

            // A call made from inside createPageFunc or addPageFunc on the same thread returns
            // here without adding anything.
            if (IsAdding.IsValueCreated && IsAdding.Value)
                return;

            try
            {
                IsAdding.Value = true;
                if (isCreateErrorPageFunc != null && isCreateErrorPageFunc())
                {
                    PropertyPage errorPage = DirectoryEntryErrorPage.CreatePage(pageTitle);
                    addPageFunc(errorPage);
                    return;
                }

                var page = createPageFunc();
                // A null page is skipped without an error page; the title is set before the page
                // is handed over.
                if (page != null)
                {
                    page.Title = pageTitle;
                    addPageFunc(page);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Cannot create property page {0}", exception);
                // If adding the error page also throws, the original exception is logged again and
                // swallowed.
                try
                {
                    PropertyPage errorPage = DirectoryEntryErrorPage.CreatePage(pageTitle);
                    addPageFunc(errorPage);
                }
                catch (Exception)
                {
                    Log.Error("Cannot create Errorproperty page : {0}", exception);
                }
            }
            finally
            {
                // Clearing the flag in finally covers the early return and the exception paths, so
                // later adds on this thread still run.
                IsAdding.Value = false;
            }
        }
    }
}
