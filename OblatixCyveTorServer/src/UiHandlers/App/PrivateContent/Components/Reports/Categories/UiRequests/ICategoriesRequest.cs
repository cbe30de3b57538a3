namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// What a categories report page asks about: the days, the users (else the team, else everyone),
/// the days of the week and the hours of the day.
/// </summary>
public interface ICategoriesRequest
{
  DateOnly From { get; }

  DateOnly To { get; }

  string[] UserIds { get; }

  int? TeamId { get; }

  string? DaysOfWeek { get; }

  string? HoursOfDay { get; }
}
