using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// A user's auto-tag settings: the auto tags with their rules, and the global settings. They are
/// kept as JSON in the property "autoTagSettings" of the user's auto-tag timeline.
/// </summary>
public record AutoTagSettingsModel(AutoTagModel[] AutoTags, AutoTagGlobalSettingsModel GlobalSettings)
{
    public const string PropertyName = "autoTagSettings";

    public static readonly AutoTagSettingsModel Empty = new([], new AutoTagGlobalSettingsModel());

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(null, false) },
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
    };

    public string ToJson() => JsonSerializer.Serialize(this, Options);

    /// <summary>
    /// Throws JsonException or ArgumentException saying what is wrong with the JSON.
    /// </summary>
    public static AutoTagSettingsModel Parse(string json)
    {
        var settings = JsonSerializer.Deserialize<AutoTagSettingsModel>(json, Options) ?? throw new ArgumentException("The settings are null.");
        if (settings.AutoTags == null || settings.GlobalSettings == null)
        {
            throw new ArgumentException("autoTags and globalSettings are required.");
        }

        if (settings.GlobalSettings.MinDurationSeconds < 0)
        {
            throw new ArgumentException("globalSettings.minDurationSeconds must not be negative.");
        }

        foreach (var autoTag in settings.AutoTags)
        {
            if (string.IsNullOrWhiteSpace(autoTag?.TagCombination) || autoTag.Rules == null)
            {
                throw new ArgumentException("Each auto tag needs a tagCombination and rules.");
            }

            foreach (var rule in autoTag.Rules)
            {
                if (string.IsNullOrEmpty(rule?.Value))
                {
                    throw new ArgumentException($"A rule of the auto tag '{autoTag.TagCombination}' has no value.");
                }

                if (rule.MatchType == AutoTagRuleMatchType.Regex)
                {
                    _ = new Regex(rule.Value);
                }
            }
        }

        var duplicate = settings.AutoTags.GroupBy(a => a.TagCombination.Trim(), StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (duplicate != null)
        {
            throw new ArgumentException($"The auto tag '{duplicate.Key}' stands more than once.");
        }

        return settings;
    }
}

/// <summary>
/// An auto tag: the tag combination ("Tag A, Tag B") and notes its activities get, and the rules
/// that pick the activities.
/// </summary>
public record AutoTagModel(string TagCombination, AutoTagRuleModel[] Rules, string? Notes = null);

/// <summary>
/// Picks activities of the timelines of a type whose name matches Value.
/// </summary>
public record AutoTagRuleModel(AutoTagRuleTimelineType TimelineType, AutoTagRuleMatchType MatchType, string Value, bool CaseSensitive = false);

public enum AutoTagRuleTimelineType
{
    Application,
    Document,
    ComputerUsage,
}

public enum AutoTagRuleMatchType
{
    Contains,
    Equals,
    StartsWith,
    EndsWith,
    Regex,
}

/// <summary>
/// Enabled turns auto tagging on or off; activities shorter than MinDurationSeconds get no auto tag.
/// </summary>
public record AutoTagGlobalSettingsModel(bool Enabled = true, int MinDurationSeconds = 0);
