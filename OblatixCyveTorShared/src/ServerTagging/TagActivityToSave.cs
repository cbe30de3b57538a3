using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Shared.ServerTagging;

/// <summary>
/// A tag to save: its combination and notes over a time (an existing tag activity when ActivityId
/// is set).
/// </summary>
public record TagActivityToSave(int? ActivityId, string TagCombination, string? Notes, ActivityTimeInterval? TimeInterval);
