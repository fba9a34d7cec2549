/*
 * Plans how a reply is pasted into a chat window. An Item is one reply entry, a SendStep one
 * clipboard write followed by a paste and an optional Enter, and SendPlan.Build turns the reply
 * type, the target process and the items into the ordered steps. Text replies and single media
 * keep one step for every target; a mixed reply is one rich step for WeChat and WeWork and one
 * step per item for any other process, such as QQ. Nothing here touches the clipboard.
 */
namespace FastChat.Windows;

/// <summary>One reply entry as the chat client hands it over.</summary>
/// <param name="Kind">Either text or file.</param>
/// <param name="Value">The text, or the local file path.</param>
/// <param name="MediaKind">The media kind, such as file, image, gif, emoji, audio or video.</param>
internal sealed record Item(string Kind, string Value, string MediaKind);

/// <summary>The clipboard writer and recovery sequence used by one send step.</summary>
internal enum ClipboardMode
{
    /// <summary>The chat client's rich-edit format plus text, CF_HTML and file drop.</summary>
    WeChatRich,

    /// <summary>The chat client's rich-edit format alone.</summary>
    WeChatOnly,

    /// <summary>The HTML writer including attachment inputs.</summary>
    WeWorkRich,

    /// <summary>Plain text joined by CRLF.</summary>
    PlainText,

    /// <summary>The single-media file-drop recovery chain.</summary>
    SingleFile,

    /// <summary>A bitmap of the first item, then the mixed file chain.</summary>
    BitmapWithFileFallback,

    /// <summary>The mixed file chain.</summary>
    FileDrop,
}

/// <summary>One clipboard write, paste and optional Enter, with the waits around them.</summary>
/// <param name="Clipboard">The clipboard writer for this step.</param>
/// <param name="Items">The items written in this step, in reply order.</param>
/// <param name="Enter">Whether Enter is pressed after the paste.</param>
/// <param name="BeforePasteMs">The wait before the paste.</param>
/// <param name="AfterPasteMs">The wait after the paste.</param>
/// <param name="AfterEnterMs">The wait after Enter.</param>
internal sealed record SendStep(ClipboardMode Clipboard, Item[] Items, bool Enter,
    int BeforePasteMs = 200, int AfterPasteMs = 300, int AfterEnterMs = 300);

/// <summary>Builds the original send steps for a reply.</summary>
internal static class SendPlan
{
    /// <summary>Return true for the WeChat process names.</summary>
    internal static bool IsWeChat(string processName) => processName is "Weixin" or "WeChat";

    /// <summary>Return true for a GIF by media kind or by extension in any letter case.</summary>
    internal static bool IsGif(Item item) =>
        item.MediaKind == "gif" || Path.GetExtension(item.Value).Equals(".gif", StringComparison.OrdinalIgnoreCase);

    /// <summary>Return true for a non-text item that is pasted as an image.</summary>
    internal static bool IsImage(Item item)
    {
        // Audio and video are never images, whatever their file name.
        return item.Kind != "text" && (item.MediaKind is "image" or "gif" or "emoji" ||
            (item.MediaKind == "file" && MixedCopyPlan.IsImageFile(item.Value)));
    }

    /// <summary>Build the ordered send steps for a reply type, target process and items.</summary>
    internal static SendStep[] Build(int replyType, string processName, Item[] items, bool enter)
    {
        // Type 1 is a text reply, 3, 34, 43 and 49 are image, voice, video and file, and any
        // other type (999999) is a mixed reply.
        if (replyType == 1)
        {
            // A pan.baidu.com link goes through the rich-edit format alone, for every target.
            bool baidu = items.Any(item => item.Kind == "text" && item.Value.Contains("pan.baidu.com"));
            return [new(baidu ? ClipboardMode.WeChatOnly : ClipboardMode.WeChatRich, items, enter)];
        }
        if (replyType is 3 or 34 or 43 or 49) return [new(ClipboardMode.SingleFile, items, enter)];
        if (IsWeChat(processName)) return [new(ClipboardMode.WeChatRich, items, enter)];
        if (processName == "WXWork") return [new(ClipboardMode.WeWorkRich, items, enter)];
        // Other processes get one step per item, so each item keeps its own Enter; a GIF stays a
        // file so that it keeps its animation.
        return items.Select(item =>
            item.Kind == "text" ? new SendStep(ClipboardMode.PlainText, [item], enter) :
            IsGif(item) || !IsImage(item) ? new SendStep(ClipboardMode.FileDrop, [item], enter) :
            new SendStep(ClipboardMode.BitmapWithFileFallback, [item], enter, AfterPasteMs: 400)).ToArray();
    }
}
