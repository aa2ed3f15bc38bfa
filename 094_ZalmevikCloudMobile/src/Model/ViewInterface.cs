namespace Zalmevik.Cloud.Mobile.Model
{
    /// <summary>
    /// Define available icon
    /// </summary>
    internal enum ListViewIcon
    {
        /// <summary>
        /// No icon
        /// </summary>
        None,

        /// <summary>
        /// Warning icon
        /// </summary>
        Warning,
    }
    
    /// <summary>
    /// Any sub-element(s) of listView needs to have icon
    /// </summary>
    internal interface IListViewWithIcon
    {
        /// <summary>
        /// Gets or sets a value icon
        /// </summary>
        ListViewIcon Icon { get; set;  }
    }

    /// <summary>
    /// Any sub-element(s) of listView needs to have tool tip
    /// </summary>
    internal interface IListViewWithToolTip
    {
        /// <summary>
        /// Gets or sets a value of tool tip
        /// </summary>
        string ToolTip { get; set; }
    }
}
