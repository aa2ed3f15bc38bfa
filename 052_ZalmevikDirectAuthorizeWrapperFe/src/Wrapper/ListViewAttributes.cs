using System;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// A property shown as a column of the list view a ListViewModel fills.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ListViewColumnAttribute : Attribute
    {
        public ListViewColumnAttribute()
        {
            Width = 120;
        }

        /// <summary>
        /// Column header
        /// </summary>
        public string Name { get; set; }

        public int Width { get; set; }
    }

    /// <summary>
    /// The int property giving the image index of each row.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ListViewIconIndexAttribute : Attribute
    {
    }
}
