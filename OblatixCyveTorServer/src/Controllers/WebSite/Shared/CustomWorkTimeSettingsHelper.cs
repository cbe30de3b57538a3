/*
 * Builds per-user lookups of expected work seconds and required presence windows from a settings
 * snapshot, then reads single users out of them. GetExpectedWorkHoursByUser and
 * GetExpectedPresenceByUser produce dictionaries keyed by owner id. The Get...ForUser methods take
 * those dictionaries and return null, or the global value, for users that have no key. Both
 * builders return an empty dictionary when their global feature is off or custom work time cannot
 * be updated, so every lookup then falls back.
 */
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared;

public static class CustomWorkTimeSettingsHelper
{
	#region Methods

	/// <summary>
	/// Returns null whenever the user has no key, which is every user when
	/// GetExpectedWorkHoursByUser returned an empty dictionary.
	/// </summary>
	public static int? GetExpectedDurationForUser(int userId,
		Dictionary<int, int> expectedUserWorkHoursInSecondsByUser)
	{
		var exists = expectedUserWorkHoursInSecondsByUser.TryGetValue(userId, out var expectedUserWorkHoursInSeconds);
		return exists ? expectedUserWorkHoursInSeconds : null;
	}

	/// <summary>
	/// Falls back to the global window when the user has no entry. Otherwise it returns a new
	/// RequiredPresence copied from the stored From and To, not the dictionary's own instance.
	/// </summary>
	public static RequiredPresence GetRequiredPresenceForUser(int userId,
		RequiredPresence globalRequiredPresence,
		Dictionary<int, RequiredPresence> expectedPresenceByUser)
	{
		var exists = expectedPresenceByUser.TryGetValue(userId, out var customWorkTime);
		if (!exists)
		{
			return globalRequiredPresence;
		}

		return new RequiredPresence(customWorkTime!.From, customWorkTime.To);
	}

	/// <summary>
	/// Returns null for users without an entry, otherwise the stored window's start as
	/// FromTotalSeconds.
	/// </summary>
	public static int? GetRequiredPresenceFromForUser(int userId,
		Dictionary<int, RequiredPresence> expectedPresenceByUser)
	{
		var exists = expectedPresenceByUser.TryGetValue(userId, out var customWorkTime);
		return exists ? customWorkTime!.FromTotalSeconds : null;
	}

	/// <summary>
	/// Returns null for users without an entry, otherwise the stored window's end as
	/// ToTotalSeconds.
	/// </summary>
	public static int? GetRequiredPresenceToForUser(int userId,
		Dictionary<int, RequiredPresence> expectedPresenceByUser)
	{
		var exists = expectedPresenceByUser.TryGetValue(userId, out var customWorkTime);
		return exists ? customWorkTime!.ToTotalSeconds : null;
	}

	public static Dictionary<int, int> GetExpectedWorkHoursByUser(IGlobalAppSettingsSnapshot settingsSnapshot)
	{
		var expectedWorkHoursSettings = settingsSnapshot.GetWorkTimeExpectedWorkHours();
		// Both the global expected-hours setting and the right to update custom work time must
		// hold, or no user gets a value.
		if (!expectedWorkHoursSettings.Enabled || !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime())
		{
			return new Dictionary<int, int>();
		}

		return settingsSnapshot
			.GetWorkTimeCustomWorkTime()
			.ToDictionary(x => x.OwnerId,
				x => x.ExpectedWorkHours?.Enabled == true
					? Convert.ToInt32(TimeSpan
						.FromHours(x.ExpectedWorkHours.Hours!.MustNotBeNull("x.ExpectedWorkHours.Hours"))
						.TotalSeconds)
					: expectedWorkHoursSettings.Hours!.ExpectedWorkHoursToSeconds());
	}

	public static Dictionary<int, RequiredPresence> GetExpectedPresenceByUser(
		IGlobalAppSettingsSnapshot settingsSnapshot)
	{
		var workTimeRequiredPresence = settingsSnapshot.GetWorkTimeRequiredPresence();
		if (!workTimeRequiredPresence.Enabled || !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime())
		{
			return new Dictionary<int, RequiredPresence>();
		}

		return settingsSnapshot
			.GetWorkTimeCustomWorkTime()
			.ToDictionary(ws => ws.OwnerId,
				ws => ws.RequiredPresence?.Enabled == true
					? new RequiredPresence(
						ws.RequiredPresence.StartTimeOfDay!.MustNotBeNull("ws.RequiredPresence.StartTimeOfDay"),
						ws.RequiredPresence.EndTimeOfDay!.MustNotBeNull("ws.RequiredPresence.EndTimeOfDay"))
					: new RequiredPresence(workTimeRequiredPresence.StartTimeOfDay,
						workTimeRequiredPresence.EndTimeOfDay));
	}

	#endregion
}
