/*
 * Decides whether a window may serve as a send target. Owned windows and windows under 300 pixels
 * in either dimension are rejected, and any other non-WeChat window passes. A WeChat window must
 * also carry one of two exact titles and be at least 650 by 560.
 */
namespace FastChat.Windows;

/// <summary>Target-window predicate copied from the original Windows send-mode selector.</summary>
internal static class AttachRules
{
    /// <summary>Return true when the window belongs to one of the original saved targets.</summary>
    internal static bool Qualifies(string processName, bool owned, int width, int height, string title)
    {
        if (owned || width < 300 || height < 300) return false;
        if (!SendPlan.IsWeChat(processName)) return true;
        if (title is not "微信" and not "Weixin") return false;
        string[] pageTitleParts = ["网页", "消息阅读", "公众号", "文章"];
        return pageTitleParts.All(part => !title.Contains(part, StringComparison.Ordinal)) && width >= 650 && height >= 560;
    }
}
