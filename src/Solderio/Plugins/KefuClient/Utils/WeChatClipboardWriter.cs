/*
 * Writes clipboard items to the Windows clipboard as one data object. The chat client's private
 * rich-edit format lists the items in order as XML, with text entries and image or file paths;
 * the standard formats (Unicode text, CF_HTML and a file drop) let any other target paste the
 * same items. An in-memory image goes on as a bitmap. Exceptions pass through, since the callers'
 * recovery chains do the retries.
 */
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Windows.Forms;
using FastChat.Windows;

namespace Solderio.Plugins.KefuClient.Utils;

/// <summary>Rich-edit clipboard writer for the chat clients.</summary>
internal static class WeChatClipboardWriter
{
    /// <summary>The name under which the private rich-edit clipboard format is registered.</summary>
    internal const string RichEditFormat = "WeChat_RichEdit_Format";

    /// <summary>Writes the private rich-edit format plus text, CF_HTML and the file drop.</summary>
    public static void CopyWeChatRichEditData(WeChatClipboardItem[] items) => Copy(items, true, true);

    /// <summary>Writes the private rich-edit format alone.</summary>
    public static void CopyWeChatRichEditDataOnly(WeChatClipboardItem[] items) => Copy(items, true, false);

    /// <summary>Writes CF_HTML, text and a file drop of every image and file path.</summary>
    public static void CopyWeWorkRichEditData(WeChatClipboardItem[] items) => Copy(items, false, true);

    /// <summary>Builds one data object from the items in order and sets it on the clipboard.</summary>
    private static void Copy(WeChatClipboardItem[] items, bool richEdit, bool standard)
    {
        var data = new DataObject();
        if (richEdit)
        {
            // Texts and paths in item order; an in-memory image has no path to list.
            var xml = new StringBuilder("<RichEdit>");
            foreach (WeChatClipboardItem item in items)
            {
                string? element = item.Kind switch
                {
                    WeChatClipboardItemKind.Text => "Text",
                    WeChatClipboardItemKind.ImagePath => "Image",
                    WeChatClipboardItemKind.File => "File",
                    _ => null,
                };
                if (element is not null)
                {
                    xml.Append('<').Append(element).Append('>').Append(SecurityElement.Escape(item.Text ?? item.Path))
                        .Append("</").Append(element).Append('>');
                }
            }
            data.SetData(RichEditFormat, xml.Append("</RichEdit>").ToString());
        }
        if (standard)
        {
            string[] texts = items.Where(item => item.Kind == WeChatClipboardItemKind.Text).Select(item => item.Text!).ToArray();
            if (texts.Length > 0) data.SetText(string.Join("\r\n", texts), TextDataFormat.UnicodeText);
            MixedPart[] parts = items.Where(item => item.Kind is WeChatClipboardItemKind.Text or WeChatClipboardItemKind.ImagePath)
                .Select(item => new MixedPart(item.Kind == WeChatClipboardItemKind.Text, item.Text ?? item.Path!)).ToArray();
            if (parts.Length > 0) data.SetData(DataFormats.Html, MixedCopyPlan.BuildCfHtml(parts));
            var files = new StringCollection();
            files.AddRange(items.Where(item => item.Kind is WeChatClipboardItemKind.ImagePath or WeChatClipboardItemKind.File)
                .Select(item => item.Path!).ToArray());
            if (files.Count > 0) data.SetFileDropList(files);
        }
        foreach (WeChatClipboardItem item in items.Where(item => item.Kind == WeChatClipboardItemKind.Image))
        {
            data.SetImage(item.Image!);
        }
        Clipboard.SetDataObject(data, true);
    }
}
