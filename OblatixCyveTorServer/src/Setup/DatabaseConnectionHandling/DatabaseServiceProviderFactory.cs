/*
 * Builds a small dependency-injection container that holds only the ISetupDatabaseProvider for the
 * named database provider; the caller owns the returned ServiceProvider and disposes it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

/// <summary>
/// The setup services of one database provider (MsSql or PostgreSql).
/// </summary>
public class DatabaseServiceProviderFactory
{
    public ServiceProvider Create(string databaseProvider)
    {
        var services = new ServiceCollection();

        switch (databaseProvider)
        {
            case "MsSql":
                services.AddSingleton<ISetupDatabaseProvider, MsSqlSetupDatabaseProvider>();
                break;
            case "PostgreSql":
                services.AddSingleton<ISetupDatabaseProvider, PostgreSqlSetupDatabaseProvider>();
                break;
            default:
                // Names are matched exactly, so any other spelling or casing ends here.
                throw new NotSupportedException($"Database provider not supported: {databaseProvider}");
        }

        return services.BuildServiceProvider();
    }
}
