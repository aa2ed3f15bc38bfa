namespace Zalmevik.DirectAudit.Common
{
    using System;
    using Zalmevik.Garratia.Windows.MMCLib;
    using Zalmevik.DirectControl.MMC;

    /// <summary>
    /// The result pane item.
    /// </summary>
    public abstract class ReportItem : CustomReportNode.ResultItem
    {
        Icon m_icon;
        ReportNode m_node;

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="node">Required, the tree node owns this item.</param>
        protected ReportItem(ReportNode node)
        {
            m_node = node;
        }

        protected ReportNode Node
        {
            get { return m_node; }
        }

        /// <summary>
        /// Item icons(if any).
        /// </summary>
        public Icon Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }

        /// <summary>
        /// The index is always 0; the icon actually shown comes from Icon through
        /// ReportNode.GetDisplayInfo.
        /// </summary>
        public override sealed int GetImageIndex(bool smallIcons)
        {
            return 0;
        }

        public override sealed string GetColumn(CustomReportNode.Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            // The column ID indexes the owning node's Columns, so every item of a node shares the
            // same column layout.
            return m_node.Columns[column.ID].GetValue(this);
        }
    }
}
