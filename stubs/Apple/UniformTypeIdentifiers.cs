// Stand-in for Apple's UniformTypeIdentifiers: the file types the file panels are scoped to.
using Foundation;

namespace UniformTypeIdentifiers;

public sealed class UTType : NSObject
{
    private readonly string _identifier;

    internal UTType(string identifier) => _identifier = identifier;

    /// <summary>An extension no installed app declares gets a dynamic type of its own, as on macOS, so this is
    /// never null.</summary>
    public static UTType? CreateFromExtension(string filenameExtension) => new("dyn." + filenameExtension);

    public override string ToString() => _identifier;
}

public static class UTTypes
{
    public static UTType Data { get; } = new("public.data");
    public static UTType Json { get; } = new("public.json");
    public static UTType Image { get; } = new("public.image");
}
