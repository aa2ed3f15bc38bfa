namespace Zalmevik.DirectAudit.Common
{
    using System;
    using Zalmevik.Garratia.Windows.MMCLib;
    using MMCColumnHeaderFormat = Zalmevik.Garratia.Windows.MMCLib.ColumnHeaderFormat;

    /// <summary>
    /// Defines the attributes of a Microsoft Management Console (MMC) collumn
    /// </summary>
    public class Column
    {
        private string m_title;
        private int m_width;
        private MMCColumnHeaderFormat m_format;
        private MMC_FILTER_TYPE m_filter;
        private ColumnValueHandler m_valueFunc;
        private SortType m_sortType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class
        /// </summary>
        /// <param name="title">title of column</param>
        public Column(string title)
        {
            // Only the title is fixed at construction; it is the key in ColumnCollection, so it
            // has no setter and cannot drift from the key once the column is added.
            m_title = title;
            // Default width is 150 unless a caller sets Width afterwards.
            m_width = 150;
            m_format = MMCColumnHeaderFormat.Left;
            // Filter and sort type start at their enum defaults, whatever member has the value
            // zero.
            m_filter = default(MMC_FILTER_TYPE);
            m_sortType = default(SortType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class
        /// </summary>
        /// <param name="title">title of column</param>
        /// <param name="valueFunc">function</param>
        public Column(string title, ColumnValueHandler valueFunc)
            : this(title)
        {
            // This constructor leaves m_valueFunc null, so GetValue would throw until ValueFunc is
            // set.
            m_valueFunc = valueFunc;
        }

        /// <summary>
        /// Gets the Title of the Column 
        /// </summary>
        public string Title
        {
            get
            {
                return m_title;
            }
        }

        /// <summary>
        /// Gets or sets the col header format
        /// </summary>
        public MMCColumnHeaderFormat Format
        {
            get
            {
                return m_format;
            }

            set
            {
                m_format = value;
            }
        }

        /// <summary>
        /// Gets or sets the column width
        /// </summary>
        public int Width
        {
            get
            {
                return m_width;
            }

            set
            {
                m_width = value;
            }
        }

        /// <summary>
        /// Gets or sets the Property to specify the filter column should use. 
        /// </summary>
        public MMC_FILTER_TYPE Filter
        {
            get
            {
                return m_filter;
            }

            set
            {
                m_filter = value;
            }
        }

        /// <summary>
        /// Gets or sets the Property to specify the Sort type column should use for sort. 
        /// </summary>
        public SortType ColumnSortType
        {
            get
            {
                return m_sortType;
            }

            set
            {
                m_sortType = value;
            }
        }

        /// <summary>
        /// Gets or sets the Column value func
        /// </summary>
        protected ColumnValueHandler ValueFunc
        {
            get
            {
                return m_valueFunc;
            }

            set
            {
                // Only derived classes can replace the value function, so an added column's text
                // source is fixed from outside.
                m_valueFunc = value;
            }
        }

        /// <summary>
        /// Gets the value of Column
        /// </summary>
        /// <param name="value">Column  value</param>
        /// <returns>string value</returns>
        public string GetValue(object value)
        {
            // The column passes itself as the first argument, so one handler can serve several
            // columns and branch on Title. A null handler throws NullReferenceException.
            return m_valueFunc(this, value);
        }
    }
}
