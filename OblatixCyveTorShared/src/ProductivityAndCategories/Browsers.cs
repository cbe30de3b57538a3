namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// Web browsers, whose time counts by the sites visited rather than by the application.
/// </summary>
public static class Browsers
{
    private static readonly HashSet<string> Names = new(StringComparer.OrdinalIgnoreCase)
    {
        "chrome", "chrome.exe", "firefox", "firefox.exe", "msedge", "msedge.exe", "safari", "opera", "opera.exe", "brave", "brave.exe", "vivaldi", "vivaldi.exe", "iexplore.exe"
    };

    public static bool IsBrowser(string groupKey) => Names.Contains(groupKey);
}
