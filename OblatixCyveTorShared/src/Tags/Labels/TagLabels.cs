namespace Oblatix.CyveTor.Shared.Tags.Labels;

/// <summary>
/// Tags with a meaning of their own.
/// </summary>
public static class TagLabels
{
    public const string Billable = "Billable";
}
