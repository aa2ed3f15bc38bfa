/*
 * Declares a callback type that takes a column and a value and returns a string.
 */
namespace Zalmevik.DirectAudit.Common
{
    public delegate string ColumnValueHandler(Column column, object value);
}
