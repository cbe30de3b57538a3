/*
 * Builds an OData entity data model once per process. It exposes TeamModel records as the "Teams"
 * entity set and carries each team's UserModel members as complex values. Callers can then filter
 * in-memory team sequences with an OData filter string against that model. The static constructor
 * fills both shared fields before any ApplyODataFilter call can read them.
 */
using System.Collections.Generic;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mcp.Tools;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetTeams;

internal class TeamModelOData
{
	public static readonly IEdmModel EdmModel;
	public static readonly IEdmEntitySet EntitySet;

	static TeamModelOData()
	{
		// Lower camel case means filters must name properties as name or externalSourceName, not
		// Name or ExternalSourceName.
		var builder = new ODataConventionModelBuilder()
				.EnableLowerCamelCase();

		// Map TeamModel (C# class) to Teams (OData entity set)
		var teamsSet = builder.EntitySet<TeamModel>("Teams");

		var teamType = teamsSet.EntityType;
		teamType.HasKey(x => x.Id);
		teamType.Property(x => x.Name);
		teamType.Property(x => x.ExternalSourceName);
		teamType.CollectionProperty(x => x.Members);

		// Map UserModel as a complex type
		builder.EnumType<UserStatusModel>();
		var userType = builder.ComplexType<UserModel>();
		userType.Property(x => x.Id);
		userType.Property(x => x.Username);
		userType.Property(x => x.Name);
		userType.Property(x => x.DisplayName);
		userType.Property(x => x.Email);
		userType.EnumProperty(x => x.Status);
		userType.Property(x => x.PrimaryTeamId);

		EdmModel = builder.GetEdmModel();
		EntitySet = EdmModel.EntityContainer.FindEntitySet("Teams").MustNotBeNull();
	}
}

public static class TeamModelODataExtensions
{
	public static IEnumerable<TeamModel> ApplyODataFilter(this IEnumerable<TeamModel> teams, string filter) =>
		teams.ApplyODataFilter(filter, TeamModelOData.EdmModel, TeamModelOData.EntitySet);
}
