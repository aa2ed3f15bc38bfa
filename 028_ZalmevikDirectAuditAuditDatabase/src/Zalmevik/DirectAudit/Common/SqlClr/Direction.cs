/*
 * Two-valued enum naming a direction: Input or Output.
 */
namespace Zalmevik.DirectAudit.Common.SqlClr
{
    public enum Direction
    {
        Input,
        Output,
    }
}
