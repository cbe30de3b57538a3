/*
 * Builds an OData EDM model for UserModel once, in the static constructor, with lower-camel-case
 * property names and a Users entity set. An extension method then applies an OData filter string
 * to an in-memory user sequence using that model.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Microsoft.OData.UriParser;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetUsers;

internal class UserModelOData
{
    public static readonly IEdmModel EdmModel;

    public static readonly IEdmEntitySet EntitySet;

    static UserModelOData()
    {
        var builder = new ODataConventionModelBuilder();
        // Lower camel case makes filter expressions use names such as displayName and
        // primaryTeamId, the same names UsersTable uses for its columns.
        builder.EnableLowerCamelCase();
        builder.EnumType<UserStatusModel>();

        var users = builder.EntitySet<UserModel>("Users");

        var type = users.EntityType;

        type.HasKey(x => x.Id);
        type.Property(x => x.Username);
        type.Property(x => x.Name);
        type.Property(x => x.DisplayName);
        type.Property(x => x.Email);
        type.EnumProperty(x => x.Status);
        type.Property(x => x.PrimaryTeamId);

        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("Users")
            .MustNotBeNull();
    }

    public UserModelOData()
    {
    }
}

public static class UserModelODataExtensions
{
    public static IEnumerable<UserModel> ApplyODataFilter(this IEnumerable<UserModel> users, string filter)
    {
        // Delegates to the shared filter helper with this file's model and entity set, so field
        // names in the filter must match the properties registered in the static constructor.
        return McpModelODataExtensions.ApplyODataFilter(users, filter, UserModelOData.EdmModel, UserModelOData.EntitySet);
    }
}
