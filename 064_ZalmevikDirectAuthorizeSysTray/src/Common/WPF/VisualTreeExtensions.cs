using System.Windows;
using System.Windows.Media;

namespace Zalmevik.DirectAuthorize.Common.WPF
{
    /// <summary>
    /// Searches of the WPF visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T, breadth first, or null when there is none.
        /// </summary>
        public static T FindVisualDescendant<T>(this DependencyObject root) where T : DependencyObject
        {
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var match = child as T;
                    if (match != null)
                    {
                        return match;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
