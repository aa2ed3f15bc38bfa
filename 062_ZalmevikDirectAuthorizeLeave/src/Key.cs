using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Leave
{
    /// <summary>
    /// The codes GetOption returns besides the options' own: no more options, an invalid option.
    /// </summary>
    enum Key
    {
        Done = GetOptLib.DONE,
        Invalid = GetOptLib.INVALID_OPTION
    }
}
