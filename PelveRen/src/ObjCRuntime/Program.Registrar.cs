/*
 * Maps numeric ids to the three managed types the native side asks about, and back again, and
 * hands unmanaged function lookups to one of two helpers chosen by id range. LookupType and
 * LookupTypeId pair up for ids 0 to 2.
 */
using System;
using System.Collections.Generic;

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar {
		public __Registrar__ ()
		{
		}

		static IntPtr LookupUnmanagedFunctionImpl (string symbol, int id)
		{
			// Integer division picks the helper: id 14 gives 1 and takes the case 1 helper, while
			// ids 0 to 9, negative ids and ids of 20 or more fall to the default.
			switch (id / 10) {
			case 1: return LookupUnmanagedFunction_2_2__10_11__ (symbol, id);
			default: return LookupUnmanagedFunction_2_2__0_9__ (symbol, id);
			}
		}

		IntPtr IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return LookupUnmanagedFunctionImpl (symbol, id);
		}

		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			switch (id) {
			case 1: return typeof (PelveRen.Apple.AppleBle.CentralDelegate).TypeHandle;
			case 2: return typeof (PelveRen.Apple.AppleLink.PeripheralDelegate).TypeHandle;
			// Every id other than 1 or 2 yields OpenDocuments, so id 0 round-trips with
			// LookupTypeId.
			default: return typeof (PelveRen.Mac.OpenDocuments).TypeHandle;
			}
		}
		uint IManagedRegistrar.LookupTypeId (RuntimeTypeHandle handle)
		{
			if (handle.Equals (typeof (PelveRen.Mac.OpenDocuments).TypeHandle))
				return 0;
			if (handle.Equals (typeof (PelveRen.Apple.AppleBle.CentralDelegate).TypeHandle))
				return 1;
			if (handle.Equals (typeof (PelveRen.Apple.AppleLink.PeripheralDelegate).TypeHandle))
				return 2;
			// Handles outside the three known types get an id beyond the 0 to 2 range.
			return uint.MaxValue;
		}

		void IManagedRegistrar.RegisterWrapperTypes (Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			return null;
		}

		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}
	}
}
