/*
 * Turns a translation key and optional placeholder values into display text.
 */
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

public class NotificationExtensions
{
    public static string GetTranslatedMessageFromValues(Translation translation, string contentTranslationKey,
        IReadOnlyDictionary<string, string>? translationValues)
    {
        // An unknown key falls back to the key itself as the text.
        var translatedMessage = translation.Mapper.GetValueOrDefault(contentTranslationKey) ?? contentTranslationKey;

        if (translationValues != null)
        {
            // Every occurrence of each dictionary key is replaced by its value, one entry after
            // another.
            translatedMessage = translationValues.Aggregate(translatedMessage,
                (current, values) => current.Replace(values.Key, values.Value));
        }

        return translatedMessage;
    }
}
