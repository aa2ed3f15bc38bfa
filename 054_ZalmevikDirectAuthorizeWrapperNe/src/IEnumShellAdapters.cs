/*
 * Lists adapters as the shell shows them: name, status text and description.
 */
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumShellAdapters
    {
        IEnumerable<IShellAdapter> GetAdapters();
    }

    public interface IShellAdapter
    {
        string Name { get; }
        string Status { get; }
        string Description { get; }
    }
}
