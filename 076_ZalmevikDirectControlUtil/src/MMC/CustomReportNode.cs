using System;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.Garratia.Windows.MMCLib;

namespace Zalmevik.DirectControl.MMC
{
    /// <summary>
    /// A scope node whose result pane is a report (list) of ResultItems under columns. Items are
    /// known by a cookie, which is the lParam of their console result item.
    /// </summary>
    public class CustomReportNode : BaseNode
    {
        // Text and image are asked back from the node (MMC_CALLBACK).
        private static readonly IntPtr MMC_CALLBACK = new IntPtr(-1);
        private const uint LVIS_SELECTED = 0x0002;

        /// <summary>
        /// A report column.
        /// </summary>
        public class Column
        {
            public Column(int id, string title, int format, int width, MMC_FILTER_TYPE filter)
            {
                ID = id;
                Title = title;
                Format = format;
                Width = width;
                Filter = filter;
            }

            public Column(int id, string title, int format, int width, MMC_FILTER_TYPE filter, SortType sortType)
                : this(id, title, format, width, filter)
            {
                SortType = sortType;
            }

            public int ID { get; private set; }
            public string Title { get; private set; }
            public int Format { get; private set; }
            public int Width { get; private set; }
            public MMC_FILTER_TYPE Filter { get; private set; }
            public SortType SortType { get; private set; }
        }

        /// <summary>
        /// One row of the report.
        /// </summary>
        public abstract class ResultItem : ICloneable
        {
            /// <summary>
            /// The item's cookie (lParam) while it is in a node's report; zero before.
            /// </summary>
            public IntPtr Cookie { get; internal set; }

            public abstract object GetKey();
            public abstract string GetColumn(Column column);
            public abstract int GetImageIndex(bool smallIcons);
            public abstract object Clone();
        }

        private readonly Dictionary<IntPtr, ResultItem> m_results = new Dictionary<IntPtr, ResultItem>();
        private readonly List<ResultItem> m_selected = new List<ResultItem>();
        private int m_nextCookie = 1;
        private ViewMode m_viewMode = ViewMode.Report;
        private IConsoleVerb m_consoleVerb;

        /// <summary>
        /// The items of the report by cookie (the same items GetResultItem finds).
        /// </summary>
        protected readonly IDictionary m_data;

        public CustomReportNode(SnapinBase snapin)
            : base(snapin)
        {
            m_data = m_results;
        }

        /// <summary>
        /// The console's result pane while this node shows in it; null otherwise.
        /// </summary>
        public IResultData ResultData { get; set; }

        /// <summary>
        /// Shows the report in that view (report, filtered, icons ...).
        /// </summary>
        protected void SetViewMode(ViewMode mode)
        {
            m_viewMode = mode;
            if (ResultData != null)
            {
                ResultData.SetViewMode((int)mode);
            }
        }

        /// <summary>
        /// Every view but the large-icon one shows small icons.
        /// </summary>
        protected bool IsUseSmallIcons()
        {
            return m_viewMode != ViewMode.Icon;
        }

        /// <summary>
        /// The console asks for the text or image of a row; the node gives the image of its items.
        /// </summary>
        public virtual void GetDisplayInfo(ref RESULTDATAITEM rdi)
        {
            ResultItem item = GetResultItem(rdi.lParam);
            if (item != null && (rdi.mask & (uint)RDI.IMAGE) != 0)
            {
                rdi.nImage = item.GetImageIndex(IsUseSmallIcons());
            }
        }

        /// <summary>
        /// The view the result pane shows, with its options; null for the default report list.
        /// </summary>
        public virtual string GetResultViewType(ref int pViewOptions)
        {
            return null;
        }

        /// <summary>
        /// The node was selected: it sets its verbs on the console's verb bar.
        /// </summary>
        public void OnSelectScope(IConsoleVerb consoleVerb)
        {
            m_consoleVerb = consoleVerb;
            SetScopeVerbs();
        }

        /// <summary>
        /// The verbs (cut, delete, properties, refresh ...) the node offers when selected.
        /// </summary>
        protected virtual void SetScopeVerbs()
        {
        }

        protected void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, bool value)
        {
            if (m_consoleVerb != null)
            {
                m_consoleVerb.SetVerbState(verb, state, value ? 1 : 0);
            }
        }

        protected void SetDefaultVerb(MMC_CONSOLE_VERB verb)
        {
            if (m_consoleVerb != null)
            {
                m_consoleVerb.SetDefaultVerb(verb);
            }
        }

        protected virtual Column[] GetColumns()
        {
            return new Column[0];
        }

        /// <summary>
        /// The node's own text in a column of its parent's report.
        /// </summary>
        protected virtual string GetColumn(Column column)
        {
            return string.Empty;
        }

        /// <summary>
        /// Adds item to the report; returns the stored item, which now holds its cookie.
        /// </summary>
        public ResultItem ResultAdd(ResultItem item)
        {
            item.Cookie = new IntPtr(m_nextCookie++);
            m_results.Add(item.Cookie, item);
            if (ResultData != null)
            {
                RESULTDATAITEM rdi = new RESULTDATAITEM();
                rdi.mask = (uint)(RDI.STR | RDI.IMAGE | RDI.PARAM);
                rdi.str = MMC_CALLBACK;
                rdi.nImage = item.GetImageIndex(true);
                rdi.lParam = item.Cookie;
                ResultData.InsertItem(ref rdi);
            }
            return item;
        }

        /// <summary>
        /// Empties the report.
        /// </summary>
        public void ResultClear()
        {
            m_results.Clear();
            m_selected.Clear();
            if (ResultData != null)
            {
                ResultData.DeleteAllRsltItems();
            }
        }

        /// <summary>
        /// The item of that cookie; null when none has it.
        /// </summary>
        public ResultItem GetResultItem(IntPtr cookie)
        {
            ResultItem item;
            return m_results.TryGetValue(cookie, out item) ? item : null;
        }

        /// <summary>
        /// Makes item the one selected item.
        /// </summary>
        public void ResultSelect(ResultItem item)
        {
            m_selected.Clear();
            m_selected.Add(item);
            if (ResultData != null)
            {
                IntPtr itemID;
                if (ResultData.FindItemByLParam(item.Cookie, out itemID) == COMErrorCodes.S_OK)
                {
                    ResultData.ModifyItemState(0, itemID, LVIS_SELECTED, 0);
                }
            }
        }

        /// <summary>
        /// The selected items of the report.
        /// </summary>
        public IList GetSelectedResultItems()
        {
            return new ArrayList(m_selected);
        }

        /// <summary>
        /// An item of the report was selected.
        /// </summary>
        public virtual void OnSelectResult()
        {
        }

        /// <summary>
        /// Help was asked for the items of these cookies.
        /// </summary>
        public virtual void OnContextHelp(IList cookies)
        {
        }

        /// <summary>
        /// Context menu items (CONTEXTMENUITEM) of the result pane.
        /// </summary>
        protected virtual IList GetResultMenu(uint insertionAllowed)
        {
            return new ArrayList();
        }
    }
}
