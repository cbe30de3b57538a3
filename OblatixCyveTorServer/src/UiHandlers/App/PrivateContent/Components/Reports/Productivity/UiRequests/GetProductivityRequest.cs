/*
 * Defines the view-access UI request for the productivity report, filtered by date range, optional
 * users, team, weekdays and hours, and the response that bundles its hourly, per-user, per-team
 * and header parts.
 */
using System;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

[UiRequest(UiRequestAccess.View)]
public record GetProductivityRequest(DateOnly From, DateOnly To, string[]? UserIds, int? TeamId, string? DaysOfWeek, string? HoursOfDay) : IRequest<GetProductivityResponse>, IProductivityRequest;

public record GetProductivityResponse(ProductivityByHourModel ProductivityByHour, ProductivityByTeamsOrUsersModel[] ProductivityByUsers, ProductivityByTeamsOrUsersModel[] ProductivityByTeams, ProductivityHeaderModel Header);
