using System;

namespace ObjCRuntime {
	// The registrar's lookups of native functions by symbol and id. No native function is registered
	// in this program, so each lookup finds none.
	public sealed partial class __Registrar__ {
		static IntPtr LookupUnmanagedFunction_2_2__10_11__ (string symbol, int id)
		{
			return IntPtr.Zero;
		}

		static IntPtr LookupUnmanagedFunction_2_2__0_9__ (string symbol, int id)
		{
			return IntPtr.Zero;
		}
	}
}
