/*
 * Contract for sources that enumerate installed programs read from the registry.
 */
using Zalmevik.Garratia;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    public interface IEnumRegistryPrograms
    {
        IEnumerable<IRegistryProgram> GetPrograms();
    }
}
