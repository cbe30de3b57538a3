namespace Oblatix.CyveTor.Server.Setup.Pages;

/// <summary>
/// The addresses of the setup pages.
/// </summary>
public static class Urls
{
    public static string Index() => "/setup";

    public static string DatabaseProviders(string? query = null) => WithQuery("/databaseProviders", query);

    public static string DatabaseAdministratorCredentials() => "/databaseAdminCredentials";

    /// <summary>
    /// After the administrator's credentials the databases are new; the provider page leads to
    /// existing ones.
    /// </summary>
    public static string DatabaseSettings(bool newDatabase = true) => newDatabase ? "/databaseSettings?newDb=true" : "/databaseSettings";

    public static string ConnectionStrings(string? query) => WithQuery("/connectionStrings", query);

    public static string Authentication() => "/authentication";

    public static string Language() => "/language";

    public static string PortNumber() => "/portNumber";

    private static string WithQuery(string path, string? query) => string.IsNullOrEmpty(query) ? path : path + "?" + query;
}
