/*
 * Sorts mixed reply items into text, image and other-file buckets and builds the CF_HTML string
 * for the rich path. Collect fills a fresh MixedBucket in item order, and GoRich reads the
 * bucket's flags to choose rich or file routing. BuildCfHtml then renders the ordered parts with
 * header offsets matching the UTF-8 bytes. Nothing here touches the clipboard.
 */
using System.Globalization;
using System.Text;

namespace FastChat.Windows;

/// <summary>Ordered payload part used by Windows Forms clipboard routing.</summary>
/// <param name="IsText">Whether the part is text.</param>
/// <param name="Value">Text or local file path.</param>
internal sealed record MixedPart(bool IsText, string Value);

/// <summary>Payload bucket copied from the original CopyMixedReply sequence.</summary>
internal sealed class MixedBucket
{
    /// <summary>Gets whether non-empty text exists.</summary>
    public bool HasText => Text.Length > 0;

    /// <summary>Gets whether image paths exist.</summary>
    public bool HasImages => ImagePaths.Count > 0;

    /// <summary>Gets whether non-image file paths exist.</summary>
    public bool HasOtherFiles => OtherFilePaths.Count > 0;

    /// <summary>Gets whether all buckets are empty.</summary>
    public bool IsEmpty => !HasText && !HasImages && !HasOtherFiles;

    /// <summary>Gets the reusable text bucket.</summary>
    public StringBuilder Text { get; } = new();

    /// <summary>Gets the reusable image bucket.</summary>
    public List<string> ImagePaths { get; } = [];

    /// <summary>Gets the reusable non-image file bucket.</summary>
    public List<string> OtherFilePaths { get; } = [];

    /// <summary>Gets the reusable ordered bucket.</summary>
    public List<MixedPart> OrderedParts { get; } = [];
}

/// <summary>
/// Non-mutating mirror of the original image/non-image and CF_HTML routing decisions.
/// </summary>
internal static class MixedCopyPlan
{
    /// <summary>Return true for the exact image-extension set used by CopyMixedReply.</summary>
    internal static bool IsImageFile(string path)
    {
        // The lower-cased extension is compared, so photo.JPEG matches, while a path without an
        // extension yields an empty string and does not.
        return new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" }.Contains(Path.GetExtension(path).ToLowerInvariant());
    }

    /// <summary>Clear and collect the original three buckets in the original item order.</summary>
    internal static MixedBucket Collect(Item[] items)
    {
        var bucket = new MixedBucket();
        foreach (Item item in items)
        {
            if (item.Kind == "text")
            {
                // Null or empty text is skipped entirely and leaves neither a separator nor an
                // ordered part.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    if (bucket.Text.Length > 0) bucket.Text.AppendLine();
                    bucket.Text.Append(item.Value);
                    bucket.OrderedParts.Add(new(true, item.Value));
                }
                continue;
            }

            string media = item.MediaKind;
            // Kinds image, gif and emoji count as images whatever the extension, and kind file
            // counts only with an image extension. Every other kind, such as audio or video, goes
            // to other files, which stay out of OrderedParts.
            if (media is "image" or "gif" or "emoji" || (media == "file" && IsImageFile(item.Value)))
            {
                bucket.ImagePaths.Add(item.Value);
                bucket.OrderedParts.Add(new(false, item.Value));
            }
            else
            {
                bucket.OtherFilePaths.Add(item.Value);
            }
        }
        return bucket;
    }

    /// <summary>Return true exactly when the original mixed rich expression has no non-empty other-file path.</summary>
    internal static bool GoRich(MixedBucket bucket) => !bucket.HasOtherFiles || bucket.HasText;

    /// <summary>Building exact CF_HTML bytes with original `{0:D10}` offsets and current Uri.EscapeUriString.</summary>
    internal static string BuildCfHtml(IReadOnlyList<MixedPart> parts)
    {
        var body = new StringBuilder();
        foreach (MixedPart part in parts)
        {
            if (part.IsText)
            {
                // Encoding runs before the newline conversion so the inserted <br/> tags are not
                // escaped, and CRLF is replaced before LF so it yields one break, not two.
                body.Append("<div>").Append(HtmlEncode(part.Value)
                    .Replace("\r\n", "<br/>").Replace("\n", "<br/>")).Append("</div>");
            }
            else
            {
                string source = "file:///" + Uri.EscapeUriString(part.Value.Replace('\\', '/'));
                body.Append("<img src=\"").Append(source).Append("\" />");
            }
        }

        string fragment = body.ToString();
        // The header is measured with zero offsets; D10 pads each value to ten digits, so this
        // length equals the real header's whenever every offset fits in ten digits. For this ASCII
        // header that is 105 bytes.
        int startHtml = Encoding.UTF8.GetByteCount(string.Format(
            CultureInfo.InvariantCulture,
            "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n",
            0, 0, 0, 0));
        // For the fragment <div>中</div>: StartHTML 105, StartFragment 105 + 32 = 137, EndFragment
        // 137 + 14 = 151 (中 takes three bytes), EndHTML 151 + 32 = 183.
        int startFragment = startHtml + Encoding.UTF8.GetByteCount("<html><body><!--StartFragment-->");
        int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
        int endHtml = endFragment + Encoding.UTF8.GetByteCount("<!--EndFragment--></body></html>");
        return string.Format(CultureInfo.InvariantCulture,
                "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n",
                startHtml, endHtml, startFragment, endFragment) +
            "<html><body><!--StartFragment-->" + fragment + "<!--EndFragment--></body></html>";
    }

    /// <summary>
    /// The ampersand is replaced first so the entities added after it are not encoded a second
    /// time.
    /// </summary>
    private static string HtmlEncode(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
}
