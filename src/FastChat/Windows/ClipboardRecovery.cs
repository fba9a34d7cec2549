/*
 * Retry and fallback chains for clipboard writes, with operations and sleeps passed in as
 * delegates so callers can supply real writes or counters. Any exception from a step counts as a
 * failed attempt and is discarded.
 */
namespace FastChat.Windows;

/// <summary>Executes old Windows clipboard fallback chains with their original ordered waits.</summary>
internal static class ClipboardRecovery
{
    /// <summary>Run an operation up to the given number of attempts, waiting after failed attempts.</summary>
    internal static bool Try(Action operation, int attempts, int delayMs, Action<int> sleep, bool delayAfterLast = true)
    {
        for (int attempt = 0; attempt < attempts; ++attempt)
        {
            try { operation(); return true; }
            catch (Exception) { if (delayAfterLast || attempt + 1 < attempts) sleep(delayMs); }
        }
        return false;
    }

    /// <summary>Run single-file recovery: file-drop object, optional bitmap fallback, file list, then generic object.</summary>
    internal static bool SingleFile(
        Action fileDropObject,
        Func<bool>? bitmapFallback,
        Action fileDropList,
        Action finalFileObject,
        Action<int> sleep)
    {
        // In the worst case this waits 100 × 200 ms = 20 s before the fallbacks; the file list and
        // the final object then get one attempt each, with no wait.
        if (Try(fileDropObject, 100, 200, sleep)) return true;
        if (bitmapFallback?.Invoke() == true) return true;
        if (Try(fileDropList, 1, 0, _ => { })) return true;
        return Try(finalFileObject, 1, 0, _ => { });
    }

    /// <summary>Run mixed recovery: ten file-drop object attempts, then SetFileDropList.</summary>
    internal static bool MixedFiles(Action fileDropObject, Action fileDropList, Action<int> sleep)
    {
        return Try(fileDropObject, 10, 200, sleep) || Try(fileDropList, 1, 0, _ => { });
    }
}
