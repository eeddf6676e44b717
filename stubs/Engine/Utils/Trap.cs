// Stand-in for the reporting engine's Kailua utility types, as this library calls them.
using System.Diagnostics;

namespace Kailua.net.obteren.utils
{
    /// <summary>Marks code paths worth a look in a debugger: breaks there when one is attached, else nothing.</summary>
    public static partial class Trap
    {
        public static void trap()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public static void trap(bool condition)
        {
            if (condition)
                trap();
        }
    }
}

namespace net.obteren.env
{
    /// <summary>The engine's own name for the debugger trap.</summary>
    public static partial class TRAP
    {
        public static void trap() => global::Kailua.net.obteren.utils.Trap.trap();
    }
}
