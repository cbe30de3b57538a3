namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Settings that live only in memory, such as values the program learns while it runs.
/// </summary>
public class MemorySettingsSource : ISettingsSource
{
    public MemorySettingsSource(DynamicSettings settings)
    {
        Settings = settings;
    }

    public DynamicSettings Settings { get; }
}
