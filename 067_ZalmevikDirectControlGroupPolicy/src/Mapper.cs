/*
 * Base for setting mappers. It records the import category each mapper belongs to and supplies the
 * registry.pol-style value names that mark one deleted value or a cleared key.
 */
using Zalmevik.DirectControl.Util;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    internal abstract class Mapper
    {
        protected const string DELVAL_VALUE_NAME_FORMAT = "**del.{0}";
        protected const string DELVALS_VALUE_NAME = "**delvals.";
        protected const string DELVALS_VALUE_DATA = " ";

        private readonly CategoryType m_category;

        /// <summary>
        /// For example, 'Foo' becomes '**del.Foo'.
        /// </summary>
        protected static string GetDelValName(string valueName)
        {
            return string.Format(DELVAL_VALUE_NAME_FORMAT, valueName);
        }

        public CategoryType Category
        {
            get { return m_category; }
        }

        protected Mapper(CategoryType category)
        {
            m_category = category;
        }
    }
}
