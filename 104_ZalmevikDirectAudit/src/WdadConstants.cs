/*
 * Exposes one fixed GUID, REGISTRY_GUID, to code in this assembly.
 */
using System;

namespace Zalmevik.DirectAudit {
  class WdadConstants {
    internal static Guid REGISTRY_GUID = new Guid( "{35378EAC-683F-11D2-A89A-00C04FBBCFA2}" );
  }
}
