using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Shared.Tags;

/// <summary>
/// A tag that is empty or holds a separator; a validation error of the request that sent it.
/// </summary>
public class InvalidTagNameException(string tagName) : ValidationException($"Invalid tag name '{tagName}'.")
{
    public string TagName { get; } = tagName;
}
