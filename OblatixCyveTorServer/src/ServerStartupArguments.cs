using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// The command line: --settings FILE (the settings file), --dataFolder FOLDER, and --addAdmin true
/// --username NAME --password PASSWORD to create an administrator at start.
/// </summary>
public class ServerStartupArguments
{
    public ServerStartupArguments(string[] commandLineArguments)
    {
        CommandLineArguments = commandLineArguments;
        var configuration = new ConfigurationBuilder().AddCommandLine(commandLineArguments).Build();
        SettingsFile = configuration["settings"];
        DataFolder = configuration["dataFolder"];
        AddAdmin = configuration.GetValue<bool>("addAdmin");
        Username = configuration["username"];
        Password = configuration["password"];
    }

    public string[] CommandLineArguments { get; }

    public string? SettingsFile { get; }

    public string? DataFolder { get; }

    public bool AddAdmin { get; }

    public string? Username { get; }

    public string? Password { get; }
}
