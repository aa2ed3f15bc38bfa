/*
 * Declares two enums: an Input/Output Direction and a Management/Audit database kind.
 */
namespace Zalmevik.DirectAudit.Common.SqlClr
{
    public enum Direction
    {
        Input,
        Output
    }

    public enum InternalDatabaseType
    {
        Management,
        Audit
    }
}
