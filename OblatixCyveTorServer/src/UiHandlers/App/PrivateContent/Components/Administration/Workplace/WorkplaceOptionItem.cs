/*
 * Pairs an option id with the translation key shown for it.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace;

public record WorkplaceOptionItem(string Id, string TranslationKey);
