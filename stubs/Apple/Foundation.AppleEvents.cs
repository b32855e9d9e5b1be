// Stand-in for Foundation's Apple events (NSAppleEventManager, NSAppleEventDescriptor): how macOS hands
// an app the documents and links it is opened with. As at a Mac's launch, when a handler is set, the
// command line's files come to the open-documents handler (one event listing them all) and each link
// to the get-URL handler, through the method exported under the handler's selector.
using System.Reflection;
using ObjCRuntime;

namespace Foundation;

public enum AEEventClass : uint
{
    AppleEvent = 0x61657674, // 'aevt'
    Internet = 0x4755524c,   // 'GURL'
}

public enum AEEventID : uint
{
    OpenDocuments = 0x6f646f63, // 'odoc'
    GetUrl = 0x4755524c,        // 'GURL'
}

public sealed class NSAppleEventManager
{
    public static NSAppleEventManager SharedAppleEventManager { get; } = new();

    /// <summary>The command line the events are made from: the program's own arguments, or a test's.</summary>
    public static string[] LaunchArguments { get; set; } = Environment.GetCommandLineArgs()[1..];

    public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
    {
        // The runtime finds the handler by its selector; a handler without it fails as an unknown selector.
        var method = handler.GetType().GetMethods()
            .First(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == handleEventSelector.Name);
        void Send(NSAppleEventDescriptor directObject) =>
            method.Invoke(handler, [NSAppleEventDescriptor.Event(directObject), NSAppleEventDescriptor.Event(null)]);

        if (eventClass == AEEventClass.AppleEvent && eventID == AEEventID.OpenDocuments)
        {
            var files = LaunchArguments.Where(File.Exists).Select(NSAppleEventDescriptor.File).ToArray();
            if (files.Length > 0) Send(NSAppleEventDescriptor.List(files));
        }
        else if (eventClass == AEEventClass.Internet && eventID == AEEventID.GetUrl)
        {
            // A link is an argument with a scheme, scheme://...
            foreach (var link in LaunchArguments.Where(a => a.Contains("://") && !File.Exists(a)))
                Send(NSAppleEventDescriptor.Text(link));
        }
    }
}

/// <summary>An Apple event, or one of its parameters: a list, a text or a file.</summary>
public sealed class NSAppleEventDescriptor : NSObject
{
    // keyDirectObject, '----': the parameter an event is about.
    private const uint DirectObject = 0x2d2d2d2d;

    private NSAppleEventDescriptor? _directObject;
    private NSAppleEventDescriptor[] _items = [];

    public string? StringValue { get; private init; }
    public NSUrl? FileURLValue { get; private init; }
    public nint NumberOfItems => _items.Length;

    internal static NSAppleEventDescriptor Event(NSAppleEventDescriptor? directObject) => new() { _directObject = directObject };
    internal static NSAppleEventDescriptor List(NSAppleEventDescriptor[] items) => new() { _items = items };
    internal static NSAppleEventDescriptor Text(string text) => new() { StringValue = text };
    internal static NSAppleEventDescriptor File(string path) => new() { FileURLValue = NSUrl.FromFilename(path) };

    public NSAppleEventDescriptor? ParamDescriptorForKeyword(uint keyword) => keyword == DirectObject ? _directObject : null;

    /// <summary>Lists count from 1; an index outside the list gives null.</summary>
    public NSAppleEventDescriptor? DescriptorAtIndex(nint index) => index >= 1 && index <= _items.Length ? _items[index - 1] : null;
}
