/*
 * Command-line start of the helper, run on an STA thread so the clipboard commands can write.
 * check runs the PlanChecks cases, plan prints the send steps of a reply, attach asks whether a
 * window may be a send target, and copy and copy-mixed write a payload to the clipboard and read
 * it back in the same process, because under X11 the clipboard goes with the writing process.
 * Items are written kind:mediaKind:value, split at the first two colons only.
 */
using System.Collections;
using System.Windows.Forms;

namespace FastChat.Windows;

/// <summary>Runs the helper's jobs from the command line.</summary>
internal static class Program
{
    /// <summary>The line printed for an unknown command or missing arguments.</summary>
    private const string Usage = "usage: check | plan <replyType> <process> <true|false> <item>... | " +
        "attach <process> <true|false> <width> <height> <title> | copy <mode> <item>... | copy-mixed <item>...  " +
        "(item: kind:mediaKind:value)";

    /// <summary>Runs the command named by the first argument and returns the exit code.</summary>
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            switch (args)
            {
                case ["check"]:
                    return Check();
                case ["plan", var replyType, var process, var enter, _, ..]:
                    foreach (SendStep step in SendPlan.Build(int.Parse(replyType), process, Items(args.Skip(4)), bool.Parse(enter)))
                    {
                        Console.WriteLine($"{step.Clipboard} Enter={step.Enter} BeforePaste={step.BeforePasteMs}ms " +
                            $"AfterPaste={step.AfterPasteMs}ms AfterEnter={step.AfterEnterMs}ms: " +
                            string.Join(" | ", step.Items.Select(item => item.Value)));
                    }
                    return 0;
                case ["attach", var process, var owned, var width, var height, var title]:
                    Console.WriteLine(AttachRules.Qualifies(process, bool.Parse(owned), int.Parse(width), int.Parse(height), title)
                        ? "accepted" : "rejected");
                    return 0;
                case ["copy", var mode, _, ..]:
                    LegacyClipboard.Copy((ClipboardMode)Enum.Parse(typeof(ClipboardMode), mode, true), Items(args.Skip(2)));
                    return PrintClipboard();
                case ["copy-mixed", _, ..]:
                    LegacyClipboard.CopyMixed(Items(args.Skip(1)));
                    return PrintClipboard();
            }
        }
        catch (PlatformFailure failure)
        {
            Console.Error.WriteLine($"{failure.Code}: {failure.Message}");
            return 1;
        }
        catch (Exception error) when (error is FormatException or ArgumentException)
        {
            Console.Error.WriteLine(error.Message);
        }
        Console.Error.WriteLine(Usage);
        return 2;
    }

    /// <summary>Runs every self-check case and prints its result and the totals.</summary>
    private static int Check()
    {
        int passed = 0, failed = 0;
        foreach ((string name, Action run) in PlanChecks.Tests())
        {
            try
            {
                run();
                ++passed;
                Console.WriteLine($"ok   {name}");
            }
            catch (Exception error)
            {
                ++failed;
                Console.WriteLine($"FAIL {name}: {error.Message}");
            }
        }
        Console.WriteLine($"{passed} passed, {failed} failed");
        return failed == 0 ? 0 : 1;
    }

    /// <summary>Parses kind:mediaKind:value arguments, keeping any colons in the value.</summary>
    private static Item[] Items(IEnumerable<string> args)
    {
        return args.Select(arg => arg.Split([':'], 3) is [var kind, var mediaKind, var value]
            ? new Item(kind, value, mediaKind)
            : throw new FormatException($"Item '{arg}' is not kind:mediaKind:value")).ToArray();
    }

    /// <summary>Prints each format now on the clipboard, with its value for strings and string lists.</summary>
    private static int PrintClipboard()
    {
        IDataObject data;
        try
        {
            data = Clipboard.GetDataObject();
        }
        catch (ArgumentException error)
        {
            // Mono renders its clipboard only when it is read, so a bitmap that the writer has
            // already disposed, as Windows allows once the write has flushed, cannot be read back.
            Console.WriteLine($"(not readable in this process: {error.Message})");
            return 0;
        }
        foreach (string format in data.GetFormats())
        {
            object? value = data.GetData(format);
            Console.WriteLine(value switch
            {
                string text => $"{format}: {text}",
                IEnumerable list => $"{format}: {string.Join(" | ", list.Cast<object>())}",
                _ => $"{format}: ({value?.GetType().Name ?? "null"})",
            });
        }
        return 0;
    }
}
