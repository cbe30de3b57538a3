/*
 * Lists every AssigneeType together with its translated display name.
 */
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

public static class AssigneeTypeNames
{
    /// <summary>
    /// The key comes from the lower-cased member name, e.g. Team gives
    /// productivity.assigneeType.team.
    /// </summary>
    public static AssigneeTypeName[] Get(ITranslation translation) =>
        Enum.GetValues<AssigneeType>().Select(t => new AssigneeTypeName(t, translation.Translate($"productivity.assigneeType.{t.ToString().ToLowerInvariant()}"))).ToArray();
}

public record AssigneeTypeName(AssigneeType Type, string Name);
