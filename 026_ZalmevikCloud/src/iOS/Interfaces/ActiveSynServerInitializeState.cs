/*
 * ActiveSync server initialization state; Fail is 1 and Processing 2 implicitly.
 */
namespace Zalmevik.Cloud.iOS.Interfaces
{
    public enum ActiveSynServerInitializeState
    {
        Success = 0,
        Fail,
        Processing
    }
}
