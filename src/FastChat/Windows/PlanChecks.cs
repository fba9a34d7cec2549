/*
 * Produces named regression cases for send planning, clipboard recovery chains, mixed-reply
 * bucketing, CF_HTML offsets and attach-window filtering. Tests() is an iterator, so each case is
 * created lazily and the caller invokes its Action. Recovery cases pass counting delegates and a
 * recording sleep in place of real clipboard writes and Thread.Sleep. Every check goes through
 * Require, so a failing case surfaces as an exception rather than a return value.
 */
using System.Text;

namespace FastChat.Windows;

/// <summary>Offline send and clipboard plan checks.</summary>
internal static class PlanChecks
{
    /// <summary>Provides the ordered send and clipboard regression cases.</summary>
    internal static IEnumerable<(string Name, Action Run)> Tests()
    {
        // Shared input for the first three cases: text, image file, text, audio file in that
        // order, so order and per-kind routing can be checked against one array.
        Item[] mixed = [
            new("text", "甲", "file"),
            new("file", "image.png", "image"),
            new("text", "乙", "file"),
            new("file", "voice.mp3", "audio"),
        ];

        yield return ("WeChat mixed is a single rich payload and single Enter", () =>
        {
            SendStep[] steps = SendPlan.Build(999999, "Weixin", mixed, true);
            // The list pattern demands exactly one step with Enter set, and the waits must be 200
            // ms before paste and 300 ms after.
            Require(steps.Length == 1 && steps[0].Clipboard == ClipboardMode.WeChatRich &&
                    steps is [ { Enter: true } ] && steps[0].Items.SequenceEqual(mixed) &&
                    steps[0].BeforePasteMs == 200 && steps[0].AfterPasteMs == 300);
        });
        yield return ("WeWork selects the original active HTML writer including attachment inputs", () =>
        {
            SendStep[] steps = SendPlan.Build(999999, "WXWork", mixed, false);
            Require(steps.Length == 1 && steps[0].Clipboard == ClipboardMode.WeWorkRich &&
                    steps[0].Enter is false && steps[0].Items.Length == mixed.Length);
        });
        yield return ("QQ mixed retains per-item Enter boundaries and order", () =>
        {
            SendStep[] steps = SendPlan.Build(999999, "QQ", mixed, true);
            // Each item must get its own step followed by Enter and a 300 ms wait, and the image
            // at index 1 must use bitmap-with-file-fallback and wait 400 ms after paste.
            Require(steps.Length == mixed.Length && steps.All(step => step.Enter && step.AfterEnterMs == 300) &&
                    steps[1].Clipboard == ClipboardMode.BitmapWithFileFallback &&
                    steps[1].AfterPasteMs == 400);
            Require(steps.SelectMany(step => step.Items).SequenceEqual(mixed));
        });
        yield return ("single text uses original rich writer for every target and Baidu special path", () =>
        {
            Require(SendPlan.Build(1, "QQ", [new Item("text", "你好", "file")], true)[0].Clipboard == ClipboardMode.WeChatRich);
            Require(SendPlan.Build(1, "QQ", [new("text", "https://pan.baidu.com/s/test", "file")], true)[0].Clipboard == ClipboardMode.WeChatOnly);
        });
        yield return ("GIF always keeps original file in QQ mixed", () =>
        {
            // The upper-case extension must still route as a GIF file drop.
            Require(SendPlan.Build(999999, "QQ", [new("file", "原图.GIF", "image")], true)[0].Clipboard == ClipboardMode.FileDrop);
        });
        yield return ("audio and video stay file attachments even when their filename looks like an image", () =>
        {
            // MediaKind overrides the extension, so audio or video items with a .png name must not
            // count as images.
            Require(!SendPlan.IsImage(new Item("file", "audio.png", "audio")) &&
                    !SendPlan.IsImage(new Item("file", "video.png", "video")));
            foreach (int windowKind in new[] { 3, 34, 43, 49 })
            {
                Require(SendPlan.Build(windowKind, "WeChat", [new("file", "a.gif", "image")], true)[0].Clipboard
                        == ClipboardMode.SingleFile);
            }
        });
        yield return ("single media retries FileDrop 100 times before bitmap fallback", () =>
        {
            int attempts = 0; List<int> waits = []; int bitmap = 0, list = 0;
            // The file-drop writer always throws, so all 100 attempts fail with a 200 ms wait
            // after each, including the last; the bitmap fallback then succeeds once and the
            // file-list step is never reached.
            Require(ClipboardRecovery.SingleFile(() => { ++attempts; throw new InvalidOperationException(); },
                    () => { ++bitmap; return true; },
                    () => ++list, () => throw new InvalidOperationException(), waits.Add)
                && attempts == 100 && waits.Count == 100 && waits.All(ms => ms == 200) && bitmap == 1 && list == 0);
        });
        yield return ("single media exhausted bitmap and file-list recovery reaches final object", () =>
        {
            List<string> order = [];
            // Each stage before the last fails (throw, false, throw), so the chain must run
            // bitmap, list and final object in that order and still report success.
            Require(ClipboardRecovery.SingleFile(() => throw new Exception(),
                () => { order.Add("bitmap"); return false; },
                () => { order.Add("list"); throw new Exception(); },
                () => order.Add("object"), _ => { }));
            Require(order.SequenceEqual(["bitmap", "list", "object"]));
        });
        yield return ("rich clipboard outer retry waits only between its two attempts", () =>
        {
            int attempts = 0; List<int> waits = [];
            // The first attempt throws and the second succeeds, so exactly one 100 ms wait is
            // recorded between them.
            Require(ClipboardRecovery.Try(() => { if (++attempts == 1) throw new Exception(); },
                2, 100, waits.Add, delayAfterLast: false));
            Require(attempts == 2 && waits.SequenceEqual([100]));
        });
        yield return ("mixed file copy retries ten times then uses original file-list recovery", () =>
        {
            int attempts = 0, fallback = 0; List<int> waits = [];
            // Ten failing file-drop attempts must record ten 200 ms waits before the single
            // file-list fallback succeeds.
            Require(ClipboardRecovery.MixedFiles(() => { ++attempts; throw new Exception(); },
                () => ++fallback, waits.Add));
            Require(attempts == 10 && fallback == 1 && waits.Count == 10 && waits.All(ms => ms == 200));
        });
        yield return ("adjacent texts remain distinct before upstream CRLF merge", () =>
        {
            Item[] texts = [new("text", "甲", "file"), new("text", "乙", "file")];
            // For WeChat the two texts stay as two items in one step; for QQ they become two
            // separate steps.
            Require(SendPlan.Build(999999, "WeChat", texts, false)[0].Items.Length == 2);
            Require(SendPlan.Build(999999, "QQ", texts, false).Length == 2);
        });
        yield return ("mixed copy follows the original CopyMixedReply buckets and routing", () =>
        {
            // Expected buckets: the two texts; a.png by media kind and b.webp by extension as
            // images; c.mp4 and d.txt as other files. The ordered parts hold only the two texts
            // and the two images.
            MixedBucket mixedBucket = MixedCopyPlan.Collect([
                new("text", "甲", "file"), new("file", "a.png", "image"), new("file", "b.webp", "file"),
                new("file", "c.mp4", "video"), new("text", "乙", "file"), new("file", "d.txt", "file"),
            ]);
            Require(mixedBucket.Text.ToString() == "甲" + Environment.NewLine + "乙" &&
                    mixedBucket.ImagePaths.SequenceEqual(["a.png", "b.webp"]));
            Require(mixedBucket.OtherFilePaths.SequenceEqual(["c.mp4", "d.txt"]) && mixedBucket.OrderedParts.Count == 4 &&
                    MixedCopyPlan.GoRich(mixedBucket));
            // Image plus video with no text has an other file and no text, so rich routing is
            // refused; a lone image has no other file, so it is allowed.
            Require(MixedCopyPlan.GoRich(MixedCopyPlan.Collect([new("file", "a.png", "image"), new("file", "c.mp4", "video")])) is false);
            Require(MixedCopyPlan.GoRich(MixedCopyPlan.Collect([new("file", "a.png", "image")])));

            // Offsets are byte counts, so the fragment is cut from the UTF-8 bytes rather than
            // from the string, and EndHTML must equal the total byte length.
            string html = MixedCopyPlan.BuildCfHtml([new(true, "中<b>\n二"), new(false, @"C:\资料\a b.png")]);
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            int Offset(string key) => int.Parse(html[(html.IndexOf(key) + key.Length)..(html.IndexOf(key) + key.Length + 10)]);
            string fragment = Encoding.UTF8.GetString(bytes, Offset("StartFragment:"),
                Offset("EndFragment:") - Offset("StartFragment:"));
            Require(fragment.StartsWith("<div>中&lt;b&gt;<br/>二</div><img src=\"file:///C:/") &&
                    Offset("EndHTML:") == bytes.Length);
        });
        yield return ("WeChat attach target is only the original titled main window", () =>
        {
            // A WeChat window passes only with one of the two accepted titles, no owner, and a
            // size of at least 650 by 560. Other processes need only an unowned window of at least
            // 300 by 300, so 300 passes and 299 fails.
            Require(AttachRules.Qualifies("Weixin", false, 868, 822, "微信"));
            Require(AttachRules.Qualifies("Weixin", false, 614, 648, "文件传输助手") is false);
            Require(AttachRules.Qualifies("Weixin", false, 841, 508, "图片和视频") is false);
            Require(AttachRules.Qualifies("Weixin", true, 1200, 720, "微信") is false);
            Require(AttachRules.Qualifies("Weixin", false, 640, 822, "微信") is false &&
                    AttachRules.Qualifies("Weixin", false, 900, 700, "公众号文章") is false);
            Require(AttachRules.Qualifies("WXWork", false, 300, 300, "企业微信") &&
                    AttachRules.Qualifies("QQ", false, 299, 600, "QQ") is false);
        });
    }

    internal static void Require(bool condition)
    {
        // The message is the same for every check, so the case name is what locates a failure.
        if (!condition)
        {
            throw new Exception("Plan mismatch");
        }
    }
}
