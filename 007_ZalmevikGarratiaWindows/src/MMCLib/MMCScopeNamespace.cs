using Zalmevik.Garratia.Windows.MMCLib;

namespace Zalmevik.Garratia.Windows.MMCLib
{
}
