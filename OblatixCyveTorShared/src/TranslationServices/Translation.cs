namespace Oblatix.CyveTor.Shared.TranslationServices;

/// <summary>
/// The texts of one language: Mapper by key, and Content, the same as JSON.
/// </summary>
public class Translation(IReadOnlyDictionary<string, string> mapper, string content) : ITranslation
{
    public IReadOnlyDictionary<string, string> Mapper { get; } = mapper;

    public string Content { get; } = content;

    public string Translate(string key) => Mapper.GetValueOrDefault(key) ?? key;
}
