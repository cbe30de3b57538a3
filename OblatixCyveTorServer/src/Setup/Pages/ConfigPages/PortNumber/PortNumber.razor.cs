/*
 * Backs the setup page for the web host port, with an option to open that port in the Windows
 * firewall. On start, when the setup database is ready, it loads the translation and the current
 * port from the settings file. OnChange records whether the firewall should be set. OnOk writes
 * the port and, if asked, runs netsh through an elevated cmd. Navigation back to the index happens
 * only when no firewall error was recorded in ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;

public partial class PortNumber : ComponentBase
{
    public Translation Translation = default!;

    /// <summary>
    /// Default port, kept when the settings file supplies no parseable value.
    /// </summary>
    private string _portInput = "8080";
    [Inject]
    public NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = default!;

    [Inject]
    public ILogger<PortNumber> Logger { get; set; } = default!;

    [Inject]
    public TranslationCache TranslationCache { get; set; } = default!;

    [Inject]
    public SettingsFileUpdater SettingsFileUpdater { get; set; } = default!;

    public bool IsLoading;

    public string? ErrorMessage;

    private bool _setFirewall;

    private string PortInput
    {
        get => _portInput;
        set
        {
            // Only numeric text is accepted. "80a" or null leaves the old value, so a missing
            // setting keeps "8080".
            if (int.TryParse(value, out _))
            {
                _portInput = value;
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        if (!SetupDatabaseServiceProvider.IsInitialized)
        {
            // Translation stays unset here, which is why SetFirewall reads it with a null check.
            return;
        }

        IsLoading = true; 
        await InvokeAsync(StateHasChanged);

        Translation = await TranslationCache.GetTranslationAsync(cancellationToken: CancellationToken.None);
        PortInput = SettingsFileUpdater.GetSnapshot().Get<string>("web.host.portNumber");
        
        IsLoading = false; 
        await base.OnInitializedAsync();
    }

    private void OnChange(ChangeEventArgs args)
    {
        if (args.Value != null)
        {
            // Only the exact value "yes" turns the firewall step on; any other value turns it off.
            _setFirewall = args.Value.ToString() == "yes"; 
        }
    }

    private void SetFirewall(string portNumber, string description = "CyveTorServer", string protocol = "TCP")
    {
        try
        {
            // The old rule with the same name is deleted first, so repeated runs do not pile up
            // duplicate rules.
            var resetRuleCmd = $"netsh advfirewall firewall delete rule name=\"{description}\"";
            var addRuleCmd = $" & netsh advfirewall firewall add rule" +
                             $" name={description}" +
                             $" protocol={protocol}" +
                             $" dir=in" +
                             $" localport={portNumber}" +
                             $" action=allow";
            
            var command = resetRuleCmd + addRuleCmd;
            // This call blocks until the elevated cmd exits.
            ExecuteCmdCommand(command);
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
            ErrorMessage = Translation?.Mapper.GetValueOrDefault("setup.errorSettingFirewall");
        }
    }

    /// <summary>
    /// When a process is passed in, its own StartInfo is used as it stands and command and
    /// workingDir are ignored.
    /// </summary>
    public static void ExecuteCmdCommand(string command, string workingDir = "", Process? process = null)
    {
        var myProcess = process ?? new System.Diagnostics.Process
        {
            StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                UseShellExecute = true,
                Verb = "runas",
                Arguments = @" /K " + command + " & exit",
                WorkingDirectory = workingDir,
            }
        };
        myProcess.Start();
        myProcess.WaitForExit();
    }

    private async Task OnOk()
    {
        IsLoading = true; 
        await InvokeAsync(StateHasChanged);

        try
        {
            using var updater = await SettingsFileUpdater.GetUpdaterAsync();         
            updater.Update(
                "web.host.portNumber", 
                PortInput,
                UpdateOptions.OnlyEmpty);

            // The port is committed before the firewall step, so a firewall failure does not undo
            // the saved setting.
            await updater.CommitAsync();
            if (_setFirewall)
            {
                SetFirewall(PortInput);
            }
            // A firewall error keeps the user on the page to see the message.
            if (string.IsNullOrEmpty(ErrorMessage))
            {
                NavigationManager.NavigateTo(Urls.Index());
            }
        }
        finally
        {
            IsLoading = false;
        }
    }
}
