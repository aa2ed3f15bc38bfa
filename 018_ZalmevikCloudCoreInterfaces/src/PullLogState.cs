/*
 * States of a log pull: in progress, complete, or canceled.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum PullLogState
    {
        InProgress = 0,
        Complete = 1,
        Canceled = 2
    }
}
