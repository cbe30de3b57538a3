/*
 * Holds the fixed option lists offered by the workplace settings UI, each pairing an id with a
 * translation key.
 */
using Oblatix.CyveTor.Shared.Workplaces.Settings;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace;

public class WorkplaceUiSettingsOptionValues
{
	public static WorkplaceOptionItem[] DefaultWorkplaceOptions =
	[
		new(Id: "Office", TranslationKey: "administration.workplace.office"),
		new(Id: "Remote", TranslationKey: "administration.workplace.remote"),
	];

	/// <summary>
	/// This field refers to the same array as DefaultWorkplaceOptions, so changing an element
	/// through one shows in the other.
	/// </summary>
	public static WorkplaceOptionItem[] RuleWorkplaceOption = DefaultWorkplaceOptions;
	public static WorkplaceOptionItem[] RuleWorkplaceTypeOption =
	[
		new(Id: WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.Ip), TranslationKey: "administration.workplace.externalIp"),
		new(Id: WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.LocalIp), TranslationKey: "administration.workplace.localIp"),
	];
}
