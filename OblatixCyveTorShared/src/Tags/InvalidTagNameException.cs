namespace Oblatix.CyveTor.Shared.Tags;

public class InvalidTagNameException(string tagName) : Exception($"Invalid tag name '{tagName}'.")
{
    public string TagName { get; } = tagName;
}
