/*
 * Supplies one set of dynamic settings; MemorySettingsSource keeps its set in memory.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public interface ISettingsSource
{
    DynamicSettings Settings { get; }
}
