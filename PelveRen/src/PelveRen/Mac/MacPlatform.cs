using AppKit;
using Foundation;
using UniformTypeIdentifiers;

namespace PelveRen.Mac;

/// <summary>GUI conveniences the core can't do on its own: native file panels, sharing a file by mail,
/// and revealing a file in Finder.</summary>
internal static class MacPlatform
{
    /// <summary>A type for .fitrace so macOS scopes the save panel to it; plain data where the system doesn't
    /// know the extension.</summary>
    private static readonly UTType Rider = UTType.CreateFromExtension("fitrace") ?? UTTypes.Data;

    public static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    public static Task<string?> SaveFile(string name, byte[] data)
    {
        var panel = NSSavePanel.SavePanel;
        panel.Title = "Save your rider";
        panel.NameFieldStringValue = name;
        panel.DirectoryUrl = NSUrl.FromFilename(Documents);
        panel.AllowedContentTypes = [Rider];
        // RunModal returns 1 only for the confirm button. A cancelled panel, or one with no file
        // path, yields null and nothing is written.
        if (panel.RunModal() != 1 || panel.Url?.Path is not { } path) return Task.FromResult<string?>(null);
        // This method isn't async, so a failed write throws at the call instead of faulting the
        // returned task.
        File.WriteAllBytes(path, data);
        return Task.FromResult<string?>(path);
    }

    public static Task<byte[]?> OpenFile()
    {
        var path = Pick("Bring a rider", Rider, UTTypes.Json);
        return Task.FromResult(path is null ? null : File.ReadAllBytes(path));
    }

    /// <summary>A picture, re-encoded as JPEG. Where image I/O can't do it, the original bytes go through.</summary>
    public static Task<byte[]?> PickPicture()
    {
        var path = Pick("Your profile picture", UTTypes.Image);
        if (path is null) return Task.FromResult<byte[]?>(null);
        using var image = new NSImage(path);
        byte[]? scaled = null;
        // NSImage has no JPEG writer, so the picture goes through TIFF into a bitmap rep. The
        // empty dictionary keeps the encoder's default properties. If any step yields null, scaled
        // stays null.
        if (image.AsTiff() is { } tiff && NSBitmapImageRep.ImageRepFromData(tiff) is NSBitmapImageRep rep)
            scaled = rep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, new NSDictionary())?.ToArray();
        return Task.FromResult<byte[]?>(scaled ?? File.ReadAllBytes(path));
    }

    private static string? Pick(string title, params UTType[] types)
    {
        var panel = NSOpenPanel.OpenPanel;
        panel.Title = title;
        panel.CanChooseFiles = true;
        panel.CanChooseDirectories = false;
        panel.AllowsMultipleSelection = false;
        panel.AllowedContentTypes = types;
        // Same rule as saving: any result other than 1 means nothing was picked.
        return panel.RunModal() == 1 ? panel.Url?.Path : null;
    }

    /// <summary>The mail sharing service offers files by path, and the core's exports are byte arrays—so this
    /// writes them out to a temporary folder first.</summary>
    public static Task<bool> ShareFile(string name, byte[] data)
    {
        var folder = Path.Combine(Path.GetTempPath(), "fitrace-shared");
        // Each share clears the folder first, so only the latest shared file remains and a
        // repeated name never clashes with an old one.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, data);
        var items = new NSObject[] { NSUrl.FromFilename(path) };
        var service = NSSharingService.GetSharingService(NSSharingServiceName.ComposeEmail);
        // With no mail service available, the file stays written and false is returned.
        if (service is null || !service.CanPerformWithItems(items)) return Task.FromResult(false);
        service.Subject = "My FitRace rider";
        service.PerformWithItems(items);
        return Task.FromResult(true);
    }

    public static void ShowFile(string path) => NSWorkspace.SharedWorkspace.ActivateFileViewer([NSUrl.FromFilename(path)]);
}

/// <summary>Where FitRace files are opened from outside the app: double-clicked in Finder, or a fitrace://
/// link. AppKit delivers those as Apple events, so this registers handlers for them and passes the paths and
/// links on.</summary>
internal sealed class OpenDocuments : NSObject
{
    // Apple event keyword '----' (keyDirectObject): file paths arrive as a list, a link as a string.
    private const uint DirectObject = 0x2d2d2d2d;

    private readonly Action<string> onOpen, onLink;

    public OpenDocuments(Action<string> open, Action<string> link) { onOpen = open; onLink = link; }

    public static OpenDocuments Install(Action<string> open, Action<string> link)
    {
        var d = new OpenDocuments(open, link);
        var events = NSAppleEventManager.SharedAppleEventManager;
        // These selector strings must match the Export names on the handlers below, or AppKit
        // won't find them.
        events.SetEventHandler(d, new("handleOpenDocuments:withReplyEvent:"), AEEventClass.AppleEvent, AEEventID.OpenDocuments);
        events.SetEventHandler(d, new("handleGetUrl:withReplyEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
        return d;
    }

    [Foundation.Export("handleGetUrl:withReplyEvent:")]
    public void HandleGetUrl(NSAppleEventDescriptor e, NSAppleEventDescriptor reply)
    {
        if (e.ParamDescriptorForKeyword(DirectObject)?.StringValue is { } link) onLink(link);
    }

    [Foundation.Export("handleOpenDocuments:withReplyEvent:")]
    public void HandleOpenDocuments(NSAppleEventDescriptor e, NSAppleEventDescriptor reply)
    {
        if (e.ParamDescriptorForKeyword(DirectObject) is not { } list) return;
        // Apple event descriptor lists are 1-based, so the loop runs from 1 to NumberOfItems
        // inclusive. Items without a file path are skipped.
        for (nint i = 1; i <= list.NumberOfItems; i++) if (list.DescriptorAtIndex(i)?.FileURLValue is { Path: { } path }) onOpen(path);
    }
}
