namespace Zalmevik.DirectAudit.Common
{
    using System.Collections.ObjectModel;
    using MMCColumnHeaderFormat = Zalmevik.Garratia.Windows.MMCLib.ColumnHeaderFormat;
    using MMC_FILTER_TYPE = Zalmevik.Garratia.Windows.MMCLib.MMC_FILTER_TYPE;
    using SortType = Zalmevik.Garratia.Windows.MMCLib.SortType;

    /// <summary>
    /// A collection of <see cref="Column"/> objects.
    /// </summary>
    public class ColumnCollection : KeyedCollection<string, Column>
    {
        /// <summary>
        /// Returns the title of the column as the key to use for the hash in the collection
        /// </summary>
        /// <param name="item">Column to stringify</param>
        /// <returns>string version of the Column</returns>
        protected override string GetKeyForItem(Column item)
        {
            // The title is the lookup key, so two columns with the same title cannot coexist: a
            // duplicate makes Add throw ArgumentException, and a null title also throws. Titles
            // compare with the default string comparer, so case matters.
            return item.Title;
        }

        /// <summary>
        /// Create and add a <see cref="Column"/> to the collection.
        /// </summary>
        /// <param name="title">Title of the column.</param>
        /// <param name="valueFunc">Function that assigns a value to the column.</param>
        /// <returns>The new value</returns>
        public Column Add(string title, ColumnValueHandler valueFunc)
        {
            // Every overload funnels through this one, so the duplicate or null title check
            // happens here, before any property is set.
            var value = new Column(title, valueFunc);
            // The base Add runs first; if it throws, the column is never returned and nothing else
            // is assigned.
            this.Add(value);
            return value;
        }

        /// <summary>
        /// Create and add a <see cref="Column"/> to the collection.
        /// </summary>
        /// <param name="title">Title of the column.</param>
        /// <param name="width">Column width, zero to auto resize</param>        
        /// <param name="valueFunc">Function that assigns a value to the column.</param>
        /// <returns>The new value</returns>
        public Column Add(string title, int width, ColumnValueHandler valueFunc)
        {
            var value = this.Add(title, valueFunc);
            // Width is set after the column is already in the collection, so a zero (auto resize)
            // or any other value replaces the default of 150 without re-keying.
            value.Width = width;
            return value;
        }

        /// <summary>
        /// Create and add a <see cref="Column"/> to the collection.
        /// </summary>
        /// <param name="title">Title of the column.</param>        
        /// <param name="format">Define alignment of the column display values</param>
        /// <param name="filter">Define the filter which the column should use.</param>        
        /// <param name="valueFunc">Function that assigns a value to the column.</param>
        /// <returns>The new value</returns>
        public Column Add(string title, MMCColumnHeaderFormat format, MMC_FILTER_TYPE filter, ColumnValueHandler valueFunc)
        {
            var value = this.Add(title, valueFunc);
            // Format and filter are set after insertion; this is safe because neither is part of
            // the key.
            value.Format = format;
            value.Filter = filter;
            return value;
        }

        /// <summary>
        /// Create and add a <see cref="Column"/> to the collection.
        /// </summary>
        /// <param name="title">Title of the column.</param>
        /// <param name="width">Column width, zero to auto resize</param>
        /// <param name="format">Define alignment of the column display values</param>
        /// <param name="filter">Define the filter which the column should use.</param>        
        /// <param name="valueFunc">Function that assigns a value to the column.</param>
        /// <returns>The new value</returns>
        public Column Add(string title, int width, MMCColumnHeaderFormat format, MMC_FILTER_TYPE filter, ColumnValueHandler valueFunc)
        {
            // The unqualified Add resolves to the two-argument overload, not the base Add(Column).
            var value = Add(title, valueFunc);
            value.Width = width;
            value.Format = format;
            value.Filter = filter;
            return value;
        }

        /// <summary>
        /// Create and add a <see cref="Column"/> to the collection.
        /// </summary>
        /// <param name="title">Title of the column.</param>
        /// <param name="width">Column width, zero to auto resize</param>
        /// <param name="format">Define alignment of the column display values</param>
        /// <param name="filter">Define the filter which the column should use.</param>  
        /// <param name="valueFunc">Function that assigns a value to the column.</param>
        /// <param name="sortType">Sort type the column should use.</param>
        /// <returns>The new value</returns>
        public Column Add(string title, int width, MMCColumnHeaderFormat format, MMC_FILTER_TYPE filter, ColumnValueHandler valueFunc, SortType sortType)
        {
            // This overload is the only one that sets the sort type; the others leave it at its
            // default.
            var value = Add(title, valueFunc);
            value.Width = width;
            value.Format = format;
            value.Filter = filter;
            // The sort type is set last, after width, format and filter; the order has no effect
            // because each property is independent.
            value.ColumnSortType = sortType;
            return value;
        }
    }
}
