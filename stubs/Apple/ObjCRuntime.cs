// Stand-in for Apple's ObjCRuntime (the bridge between .NET and the Objective-C runtime): the
// registrar interface and the handle types that the macOS program's registrar (Program.Registrar.cs) names. No
// Objective-C runtime runs here, so nothing asks the registrar anything.
namespace ObjCRuntime;

/// <summary>An object with a native side.</summary>
public interface INativeObject { }

/// <summary>A pointer to a native object.</summary>
public readonly record struct NativeHandle(IntPtr Handle);

/// <summary>An Objective-C selector: the name a method is found by (see Foundation's ExportAttribute).</summary>
public sealed class Selector(string name)
{
    public string Name { get; } = name;
}

/// <summary>What an app's registrar tells the runtime: its native functions and the managed types behind
/// its Objective-C classes.</summary>
public interface IManagedRegistrar
{
    IntPtr LookupUnmanagedFunction(string symbol, int id);
    RuntimeTypeHandle LookupType(uint id);
    uint LookupTypeId(RuntimeTypeHandle handle);
    void RegisterWrapperTypes(Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type);
    INativeObject ConstructNSObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle);
    INativeObject ConstructINativeObject(RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns);
}
