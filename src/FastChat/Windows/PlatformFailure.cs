/*
 * Exception carrying a short machine-readable Code alongside its message, plus a count of payloads
 * already delivered, which stays 0 when the thrower passes none, as LegacyClipboard does.
 */
namespace FastChat.Windows;

/// <summary>
/// A stable, non-sensitive Windows platform failure code.
/// </summary>
internal sealed class PlatformFailure : Exception
{
    /// <summary>
    /// Initializes a failure with its code and the number of completed payloads.
    /// </summary>
    public PlatformFailure(string code, string message, int completed = 0) : base(message)
    {
        Code = code;
        Completed = completed;
    }

    /// <summary>
    /// Gets the stable machine-readable code.
    /// </summary>
    public string Code { get; }

    /// <summary>
    /// Gets the number of fully delivered payloads when interruption occurred before all delivery completed.
    /// </summary>
    public int Completed { get; }
}
