/*
 * Builds a translated role label: the role's permission text alone, or, given a resource name,
 * that text followed by the translated team word and the name in brackets.
 */
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.TranslationServices;


namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.AdministrationModel
{
	public static class ResourceRoleHelper
	{
		public static string GetResourceRoleName(string resourceName, int roleId, Translation translation)
		{
			var resourceRoleName = translation.Mapper[$"administration.permissions.{ServerRole.Get(roleId).TranslationKey}"];
			if (string.IsNullOrEmpty(resourceName))
			{
				return resourceRoleName;
			}

			return $"{resourceRoleName} - [{translation.Mapper["administration.teams.team"]} {resourceName}]";
		}
	}
}
