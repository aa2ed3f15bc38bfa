// Stand-in for Jint 0.x's JintEngine (old Jint API): only its Global object's value factories,
// which the Dravonex CLR/script value converter calls.
using System;
using Jint.Native;

namespace Jint
{
    public class JintEngine
    {
        public JintEngine()
        {
            Global = new JsGlobal();
        }

        public JsGlobal Global { get; private set; }
    }
}
