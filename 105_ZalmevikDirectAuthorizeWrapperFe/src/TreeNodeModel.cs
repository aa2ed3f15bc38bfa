using System.Collections.Generic;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// One feature in the wizard's tree: its check state for the current action and whether the
    /// user may change it.
    /// </summary>
    public class TreeNodeModel
    {
        private readonly List<TreeNodeModel> m_children = new List<TreeNodeModel>();

        public TreeNodeModel(WindowsFeature feature)
        {
            Feature = feature;
        }

        public WindowsFeature Feature { get; private set; }

        /// <summary>
        /// Feature names are unique in the tree.
        /// </summary>
        public string Key { get { return Feature.Name; } }

        public string Text { get { return Feature.DisplayName; } }

        public bool IsChecked { get; set; }

        public bool IsEnabled { get; set; }

        public IList<TreeNodeModel> Children { get { return m_children; } }
    }
}
