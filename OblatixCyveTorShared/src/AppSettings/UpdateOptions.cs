namespace Oblatix.CyveTor.Shared.AppSettings;

public enum UpdateOptions
{
    None,

    /// <summary>
    /// The value goes to the settings file alone (the server has one settings file).
    /// </summary>
    SingleFile,

    /// <summary>
    /// An empty value removes the key, so the default applies, instead of storing "".
    /// </summary>
    OnlyEmpty
}
