/*
 * Writes a send payload to the Windows clipboard on an STA thread, either by plan mode (Copy) or
 * as a bucketed mixed reply (CopyMixed). Copy converts items for the rich writers, or builds
 * FileDrop, file-list and bitmap data objects, with each write wrapped in a ClipboardRecovery
 * chain. CopyMixed uses MixedCopyPlan to sort the items, then falls from CF_HTML to bitmap to file
 * drop. Both methods throw PlatformFailure with code clipboard_thread off STA and clipboard_failed
 * when the whole chain returns false.
 */
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Solderio.Plugins.KefuClient.Utils;

namespace FastChat.Windows;

/// <summary>
/// Writes legacy clipboard payloads with their recovery sequences.
/// </summary>
internal static class LegacyClipboard
{
    /// <summary>
    /// Applies the same item/path and kind logic as the legacy clipboard-preparation block.
    /// </summary>
    internal static WeChatClipboardItem[] Materialize(Item[] items)
    {
        // Text items become text entries; other items become image-path entries when
        // SendPlan.IsImage accepts them and file entries otherwise, in input order.
        return items.Select(item => item.Kind == "text" ? WeChatClipboardItem.TextItem(item.Value) :
            SendPlan.IsImage(item) ? WeChatClipboardItem.ImagePathItem(item.Value) :
            WeChatClipboardItem.FileItem(item.Value)).ToArray();
    }

    /// <summary>
    /// Executes a legacy clipboard routing mode and recovery sequence.
    /// </summary>
    internal static void Copy(ClipboardMode mode, Item[] items)
    {
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
        {
            throw new PlatformFailure("clipboard_thread", "Clipboard requires the helper STA thread");
        }
        // Rich modes make two attempts with one 100 ms wait between them. SingleFile reads
        // items[0] while this arm is built, so it needs at least one item. Its bitmap fallback is
        // offered only for non-GIF .png, .jpg, .jpeg or .bmp paths in any letter case, so a.PNG
        // gets one and a.webp does not. BitmapWithFileFallback tries the first item's bitmap three
        // times, with 100 ms after each, then hands all items to the mixed file chain. Any other
        // mode goes straight to that chain.
        bool copied = mode switch
        {
            ClipboardMode.WeChatRich => ClipboardRecovery.Try(
                () => WeChatClipboardWriter.CopyWeChatRichEditData(Materialize(items)),
                2, 100, Thread.Sleep, delayAfterLast: false),
            ClipboardMode.WeChatOnly => ClipboardRecovery.Try(
                () => WeChatClipboardWriter.CopyWeChatRichEditDataOnly(Materialize(items)),
                2, 100, Thread.Sleep, delayAfterLast: false),
            ClipboardMode.WeWorkRich => ClipboardRecovery.Try(
                () => WeChatClipboardWriter.CopyWeWorkRichEditData(Materialize(items)),
                2, 100, Thread.Sleep, delayAfterLast: false),
            ClipboardMode.PlainText => SetDataObject(string.Join("\r\n", items.Select(item => item.Value))),
            ClipboardMode.SingleFile => ClipboardRecovery.SingleFile(
                () => CopyFilesObject(items),
                SendPlan.IsGif(items[0]) || !new[] { ".png", ".jpg", ".jpeg", ".bmp" }.Contains(
                    Path.GetExtension(items[0].Value), StringComparer.OrdinalIgnoreCase) ? null :
                    () => ClipboardRecovery.Try(() => CopyBitmap(items[0].Value), 1, 0, _ => { }),
                () => Clipboard.SetFileDropList(FileList(items)),
                () => CopyFilesObject(items), Thread.Sleep),
            ClipboardMode.BitmapWithFileFallback => ClipboardRecovery.Try(() => CopyBitmap(items[0].Value),
                    3, 100, Thread.Sleep) || CopyMixedFiles(items),
            _ => CopyMixedFiles(items),
        };
        // Exceptions from single steps were already swallowed by the recovery helpers, so this
        // only fires when the whole chain reported failure.
        if (!copied) throw new PlatformFailure("clipboard_failed", "Clipboard write failed after the original recovery sequence");
    }

    /// <summary>
    /// Writes plain text with the Forms clipboard's own retries and reports success.
    /// </summary>
    private static bool SetDataObject(string text)
    {
        // A failure after the Forms retries (10 tries, 100 ms apart) throws the Forms exception
        // rather than clipboard_failed, so reaching the return means success.
        Clipboard.SetDataObject(text, true, 10, 100);
        return true;
    }

    /// <summary>
    /// Collects the items into buckets and copies them as rich HTML, an image or a file drop.
    /// </summary>
    /// <param name="items">The ordered upstream-style items.</param>
    internal static void CopyMixed(Item[] items)
    {
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
        {
            throw new PlatformFailure("clipboard_thread", "Clipboard requires the helper STA thread");
        }
        MixedBucket bucket = MixedCopyPlan.Collect(items);
        // Items holding only empty texts also end here, because Collect drops empty text.
        if (bucket.IsEmpty) throw new PlatformFailure("clipboard_empty", "Nothing to copy");
        // Null rather than empty, so the data objects below get no text format when there is no
        // text.
        string? text = bucket.HasText ? bucket.Text.ToString() : null;
        bool copied;
        if (MixedCopyPlan.GoRich(bucket))
        {
            // Rich chain: CF_HTML of the ordered parts plus plain text, then (if images exist) a
            // bitmap of the first image plus text, then a file drop of the images only. Other-file
            // paths are written nowhere in this branch, so text with a.png and c.mp4 puts only the
            // text and a.png on the clipboard.
            copied = (bucket.OrderedParts.Count > 0 && TryOuterClipboard(() =>
            {
                var data = new DataObject();
                data.SetData(DataFormats.Html, MixedCopyPlan.BuildCfHtml(bucket.OrderedParts));
                if (text is not null) data.SetText(text);
                Clipboard.SetDataObject(data, true);
            })) || (bucket.HasImages && TryOuterClipboard(() => CopyMixedImage(bucket, text))) ||
                TryOuterClipboard(() => CopyMixedFilePayload(bucket, text, false));
        }
        else
        {
            // Text, images and other files go into one data object, so a.png and c.mp4 with no
            // text become a two-path file drop.
            copied = TryOuterClipboard(() => CopyMixedFilePayload(bucket, text, true));
        }
        if (!copied) throw new PlatformFailure("clipboard_failed", "Clipboard write failed after the original recovery sequence");
    }

    /// <summary>
    /// Applies the legacy mixed-file recovery: ten file-drop object attempts, then the file list.
    /// </summary>
    private static bool CopyMixedFiles(Item[] items)
    {
        return ClipboardRecovery.MixedFiles(() => CopyFilesObject(items),
            () => Clipboard.SetFileDropList(FileList(items)), Thread.Sleep);
    }

    /// <summary>
    /// Executes the legacy bitmap recovery; create and dispose the source in one attempt.
    /// </summary>
    private static void CopyBitmap(string path)
    {
        // Both images are disposed when the attempt ends, even on failure, so each retry reopens
        // the file, and the clipboard receives the Bitmap copy rather than the file-loaded Image.
        using var original = Image.FromFile(path);
        using var bitmap = new Bitmap(original);
        Clipboard.SetImage(bitmap);
    }

    /// <summary>
    /// Creates the exact legacy string collection containing all attachment paths.
    /// </summary>
    private static StringCollection FileList(Item[] items)
    {
        var files = new StringCollection();
        files.AddRange(items.Select(item => item.Value).ToArray());
        return files;
    }

    /// <summary>
    /// Writes a FileDrop object with every item path, without the clipboard's own retries.
    /// </summary>
    private static void CopyFilesObject(Item[] items)
    {
        var data = new DataObject();
        data.SetData(DataFormats.FileDrop, items.Select(item => item.Value).ToArray());
        // Zero retries and zero delay leave the Forms call to a single attempt, so the surrounding
        // recovery chain alone decides retries and waits.
        Clipboard.SetDataObject(data, true, 0, 0);
    }

    /// <summary>
    /// Tries a Forms clipboard operation up to twice and returns whether it succeeded.
    /// </summary>
    internal static bool TryOuterClipboard(Action write)
    {
        return ClipboardRecovery.Try(write, 2, 50, Thread.Sleep, delayAfterLast: false);
    }

    /// <summary>
    /// Writes the text and a bitmap copy of the first image.
    /// </summary>
    private static void CopyMixedImage(MixedBucket bucket, string? text)
    {
        // Only the first image path is used; any later images are not written.
        using var original = Image.FromFile(bucket.ImagePaths[0]);
        using var image = new Bitmap(original);
        var data = new DataObject();
        if (text is not null) data.SetText(text);
        data.SetImage(image);
        Clipboard.SetDataObject(data, true);
    }

    /// <summary>
    /// Writes the text and a file drop of all images, plus the other files when requested.
    /// </summary>
    private static void CopyMixedFilePayload(MixedBucket bucket, string? text, bool includeOtherFiles)
    {
        var data = new DataObject();
        if (text is not null) data.SetText(text, TextDataFormat.UnicodeText);
        var files = new StringCollection();
        files.AddRange(bucket.ImagePaths.ToArray());
        // Images come first, then other files, so the drop list does not keep the items'
        // interleaved order.
        if (includeOtherFiles) files.AddRange(bucket.OtherFilePaths.ToArray());
        if (files.Count > 0) data.SetFileDropList(files);
        Clipboard.SetDataObject(data, true);
    }
}
