// Stand-in for Apple's AppKit: the file panels, images, sharing and Finder as a Mac with no person at
// it would have them. The save panel confirms the folder and name it proposes; the open panel picks
// the file named by the environment variable PELVEREN_PICK, else it is cancelled; images can't be
// re-encoded (there is no TIFF); there is no mail service; showing a file in Finder writes its path
// to the log (standard error).
using Foundation;
using UniformTypeIdentifiers;

namespace AppKit;

public static class NSApplication
{
    /// <summary>Sets up the app's connection to the window server; here there is none to make, the window is
    /// MonoGame's.</summary>
    public static void Init() { }
}

public class NSSavePanel : NSObject
{
    protected NSSavePanel() { }

    public static NSSavePanel SavePanel => new();

    public string Title { get; set; } = "";
    public string NameFieldStringValue { get; set; } = "";
    public NSUrl? DirectoryUrl { get; set; }
    public UTType[] AllowedContentTypes { get; set; } = [];
    /// <summary>The file chosen, once the panel is confirmed.</summary>
    public NSUrl? Url { get; protected set; }

    /// <summary>1 when confirmed, 0 when cancelled.</summary>
    public virtual nint RunModal()
    {
        Url = NSUrl.FromFilename(Path.Combine(DirectoryUrl?.Path ?? Environment.CurrentDirectory, NameFieldStringValue));
        return 1;
    }
}

public sealed class NSOpenPanel : NSSavePanel
{
    private NSOpenPanel() { }

    public static NSOpenPanel OpenPanel => new();

    public bool CanChooseFiles { get; set; }
    public bool CanChooseDirectories { get; set; }
    public bool AllowsMultipleSelection { get; set; }

    public override nint RunModal()
    {
        if (Environment.GetEnvironmentVariable("PELVEREN_PICK") is not { } pick || !File.Exists(pick)) return 0;
        Url = NSUrl.FromFilename(pick);
        return 1;
    }
}

public sealed class NSImage : NSObject
{
    /// <summary>The picture in the file, read when it is drawn; nothing draws it here.</summary>
    public NSImage(string fileName) { }

    /// <summary>There are no image codecs here, so there is no TIFF to give.</summary>
    public NSData? AsTiff() => null;
}

public enum NSBitmapImageFileType
{
    Jpeg = 3,
}

public sealed class NSBitmapImageRep : NSObject
{
    private NSBitmapImageRep() { }

    /// <summary>Without image codecs no data makes a bitmap.</summary>
    public static NSBitmapImageRep? ImageRepFromData(NSData data) => null;

    /// <summary>Without image codecs nothing is encoded.</summary>
    public NSData? RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties) => null;
}

public static class NSSharingServiceName
{
    public static NSString ComposeEmail { get; } = new("com.apple.share.Mail.compose");
}

/// <summary>A way to share items: mail, messages... No service is set up here, so none is ever made.</summary>
public sealed class NSSharingService : NSObject
{
    private NSSharingService() { }

    /// <summary>Null: this machine has no sharing service.</summary>
    public static NSSharingService? GetSharingService(NSString serviceName) => null;

    public string? Subject { get; set; }
    public bool CanPerformWithItems(NSObject[] items) => false;
    public void PerformWithItems(NSObject[] items) { }
}

public sealed class NSWorkspace : NSObject
{
    private NSWorkspace() { }

    public static NSWorkspace SharedWorkspace { get; } = new();

    /// <summary>No Finder to show the files in: their paths go to the log.</summary>
    public void ActivateFileViewer(NSUrl[] fileUrls)
    {
        foreach (var url in fileUrls) Console.Error.WriteLine($"Show in Finder: {url.Path}");
    }
}
