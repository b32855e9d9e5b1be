// Stand-in for Apple's Foundation: the object, string, number, data and collection types that
// the macOS program and the CoreBluetooth stand-in pass around, with the members the program
// calls. The Apple events are in Foundation.AppleEvents.cs.
using ObjCRuntime;

namespace Foundation;

/// <summary>The base of every Objective-C object.</summary>
public class NSObject : INativeObject, IDisposable
{
    /// <summary>Nothing native is held here, so there is nothing to release.</summary>
    public void Dispose() { }
}

/// <summary>Marks a method with the selector the Objective-C runtime calls it by.</summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ExportAttribute(string selector) : Attribute
{
    public string Selector { get; } = selector;
}

public sealed class NSString(string value) : NSObject
{
    public override string ToString() => value;
    public override bool Equals(object? obj) => obj is NSString other && other.ToString() == value;
    public override int GetHashCode() => value.GetHashCode();
}

public sealed class NSNumber : NSObject
{
    private readonly int _value;

    internal NSNumber(int value) => _value = value;

    public short Int16Value => (short)_value;
}

public sealed class NSData : NSObject
{
    private readonly byte[] _bytes;

    internal NSData(byte[] bytes) => _bytes = bytes;

    public nuint Length => (nuint)_bytes.Length;
    public byte[] ToArray() => (byte[])_bytes.Clone();
    public static NSData FromArray(byte[] buffer) => new((byte[])buffer.Clone());
}

public sealed class NSArray : NSObject
{
    private readonly NSObject[] _items;

    internal NSArray(NSObject[] items) => _items = items;

    public nuint Count => (nuint)_items.Length;
    /// <summary>The item at the index, or null when it is not a <typeparamref name="T"/>.</summary>
    public T? GetItem<T>(nuint index) where T : NSObject => _items[(int)index] as T;
}

public sealed class NSDictionary : NSObject
{
    private readonly Dictionary<NSObject, NSObject> _entries;

    public NSDictionary() : this([]) { }

    internal NSDictionary(Dictionary<NSObject, NSObject> entries) => _entries = entries;

    /// <summary>Null when the key is not there.</summary>
    public NSObject? this[NSObject key] => _entries.GetValueOrDefault(key);
}

public sealed class NSError : NSObject
{
    private readonly string _description;

    internal NSError(string description) => _description = description;

    public override string ToString() => _description;
}

public sealed class NSUuid : NSObject
{
    private readonly Guid _value;

    public NSUuid(string str) => _value = Guid.Parse(str);

    /// <summary>Upper case, as Apple writes it.</summary>
    public string AsString() => _value.ToString().ToUpperInvariant();
}

public sealed class NSUrl : NSObject
{
    private NSUrl(string path) => Path = path;

    /// <summary>A file URL for the path, made absolute.</summary>
    public static NSUrl FromFilename(string path) => new(System.IO.Path.GetFullPath(path));

    public string? Path { get; }
}
