using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// Binding list that can be sorted by a property (clicking a column header), when created
    /// sortable. Lists whose order matters (DNS servers) are not.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private readonly bool m_isSortable;
        private bool m_isSorted;
        private PropertyDescriptor m_sortProperty;
        private ListSortDirection m_sortDirection;

        public SortableBindingList(List<T> list, bool isSortable)
            : base(list)
        {
            m_isSortable = isSortable;
        }

        protected override bool SupportsSortingCore { get { return m_isSortable; } }
        protected override bool IsSortedCore { get { return m_isSorted; } }
        protected override PropertyDescriptor SortPropertyCore { get { return m_sortProperty; } }
        protected override ListSortDirection SortDirectionCore { get { return m_sortDirection; } }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            if (!m_isSortable)
                throw new NotSupportedException("The list is not sortable");
            var items = (List<T>)Items;
            var sorted = items.OrderBy(i => prop.GetValue(i), Comparer<object>.Create((a, b) => System.Collections.Comparer.Default.Compare(a, b))).ToList();
            if (direction == ListSortDirection.Descending)
                sorted.Reverse();
            items.Clear();
            items.AddRange(sorted);
            m_sortProperty = prop;
            m_sortDirection = direction;
            m_isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            m_isSorted = false;
            m_sortProperty = null;
        }

    }
}
