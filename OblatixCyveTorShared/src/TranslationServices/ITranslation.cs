namespace Oblatix.CyveTor.Shared.TranslationServices;

public interface ITranslation
{
    /// <summary>
    /// The text of the key, or the key itself when there is none.
    /// </summary>
    string Translate(string key);
}
