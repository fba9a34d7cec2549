/*
 * Immutable clipboard entry holding one payload (text, an image file path, an in-memory image or a
 * general file path), tagged by Kind. The constructor is private, so entries come only from the
 * four factories. Each factory sets Kind and exactly one of Text, Path or Image and leaves the
 * other two null, so readers pick the field to use by Kind.
 */
using System.Drawing;

namespace Solderio.Plugins.KefuClient.Utils;

/// <summary>Clipboard payload item understood by the existing Windows clipboard writer.</summary>
internal sealed class WeChatClipboardItem
{
    /// <summary>Gets the item kind.</summary>
    public WeChatClipboardItemKind Kind { get; }

    /// <summary>Gets the text value.</summary>
    public string? Text { get; }

    /// <summary>Gets the local file path.</summary>
    public string? Path { get; }

    /// <summary>Gets the in-memory image.</summary>
    public Image? Image { get; }

    /// <summary>Initializes a clipboard item.</summary>
    private WeChatClipboardItem(WeChatClipboardItemKind kind, string? text = null, string? path = null, Image? image = null)
    {
        Kind = kind;
        Text = text;
        Path = path;
        Image = image;
    }

    /// <summary>Creates a text item.</summary>
    public static WeChatClipboardItem TextItem(string text) => new(WeChatClipboardItemKind.Text, text);

    /// <summary>Creates an image path item.</summary>
    public static WeChatClipboardItem ImagePathItem(string path) => new(WeChatClipboardItemKind.ImagePath, path: path);

    /// <summary>Creates an image item.</summary>
    public static WeChatClipboardItem ImageItem(Image image) => new(WeChatClipboardItemKind.Image, image: image);

    /// <summary>Creates a file item.</summary>
    public static WeChatClipboardItem FileItem(string path) => new(WeChatClipboardItemKind.File, path: path);
}

/// <summary>Kind of payload held by a clipboard item.</summary>
internal enum WeChatClipboardItemKind
{
    /// <summary>Text held in Text.</summary>
    Text,

    /// <summary>Image file path held in Path.</summary>
    ImagePath,

    /// <summary>In-memory image held in Image.</summary>
    Image,

    /// <summary>General file path held in Path.</summary>
    File,
}
