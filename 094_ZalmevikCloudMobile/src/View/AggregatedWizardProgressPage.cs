/*
 * Combines several progress pages into one wizard page that runs them one after another and
 * reports a single continuous progress range. Create sums the child pages' iteration counts, takes
 * the first page's rank and fixes the page type to ProgressPage. Execute runs each child through a
 * wrapper context that shifts its reported iterations by the total of the earlier children, so
 * progress keeps rising across pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;

namespace Zalmevik.Cloud.Mobile.View
{
    /// <summary>
    /// Aggregated <see cref="IWizardProgressPage"/>.
    /// </summary>
    internal class AggregatedWizardProgressPage : IWizardProgressPage, IWizardPage
    {
        private static readonly Type PAGE_TYPE = typeof(ProgressPage);

        private IList<IWizardProgressPage> m_pages;
        private int m_totalIterations;
        private int m_rank;
        private Type m_pageType;

        /// <summary>
        /// Creates an aggregated <see cref="IWizardProgressPage"/>.
        /// </summary>
        public static AggregatedWizardProgressPage Create(IList<IWizardProgressPage> pages)
        {
            // Returns null for a null or empty list, so callers must handle a null result.
            if (pages == null || !pages.Any())
            {
                return null;
            }

            return new AggregatedWizardProgressPage()
            {
                m_pages = pages,
                m_totalIterations = pages.Sum(page => page.TotalProgressIterations),
                m_rank = pages.Select(page => page.Rank).FirstOrDefault(),
                m_pageType = PAGE_TYPE
            };
        }

        #region nested class

        /// <summary>
        /// Wraps the parent context for one child page and offsets that child's reported iterations
        /// by the iterations of the pages run before it.
        /// </summary>
        private class SetupWizardWorkerContext : ISetupWizardWorkerContext
        {
            private readonly ISetupWizardWorkerContext m_context;
            private readonly int m_baseIteration;

            public SetupWizardWorkerContext(ISetupWizardWorkerContext context, int baseIteration)
            {
                m_context = context;
                m_baseIteration = baseIteration;
            }

            void ISetupWizardWorkerContext.ThrowIfCancel()
            {
                m_context.ThrowIfCancel();
            }

            void ISetupWizardWorkerContext.ReportProgress(ProgressObject progress)
            {
                // Forwards a new ProgressObject built from the child's; a null iteration is not
                // offset.
                var updatedProgress = new ProgressObject(progress);
                if (progress.Iteration != null)
                {
                    // Example: with a base of 10, a child reporting iteration 3 is forwarded as
                    // 13.
                    updatedProgress.Iteration = updatedProgress.Iteration + m_baseIteration;
                }

                m_context.ReportProgress(updatedProgress);
            }
        }
        #endregion nested class
        #region IWizardProgressPage

        string IWizardProgressPage.Title
        {
            get
            {
                return m_pages.SelectFirstNonEmptyString(p => p.Title);
            }
        }

        string IWizardProgressPage.Description
        {
            get
            {
                return m_pages.SelectFirstNonEmptyString(p => p.Description);
            }
        }

        int IWizardProgressPage.TotalProgressIterations
        {
            get
            {
                return m_totalIterations;
            }
        }

        bool IWizardProgressPage.AllowBack
        {
            get
            {
                // Going back is allowed only when every child page allows it.
                return m_pages.All(p => p.AllowBack);
            }
        }

        void IWizardProgressPage.Execute(ISetupWizardWorkerContext context)
        {
            int baseIteration = 0;
            foreach (var page in m_pages)
            {
                // Example: for pages with 5 and 3 iterations, the first runs with base 0 and the
                // second with base 5, which spans the 8 iterations in m_totalIterations.
                ISetupWizardWorkerContext childContext = new SetupWizardWorkerContext(context, baseIteration);
                // Announces each page before it runs, so its title and description appear before
                // it reports any progress of its own.
                childContext.ReportProgress(new ProgressObject()
                {
                    Iteration = 0,
                    Title = page.Title,
                    Description = page.Description
                });
                page.Execute(childContext);
                // Advancing by the page's declared count, not by what it reported, keeps the
                // offsets consistent with m_totalIterations.
                baseIteration += page.TotalProgressIterations;
            }
        }

        #endregion IWizardProgressPage
        #region IWizardPage

        int IWizardPage.Rank
        {
            get
            {
                return m_rank;
            }
        }

        Type IWizardPage.PageType
        {
            get
            {
                return m_pageType;
            }
        }

        INotifyPropertyChanged IWizardPage.Model
        {
            get
            {
                // This page exposes no model.
                return null;
            }
        }

        #endregion IWizardPage
    }
}
