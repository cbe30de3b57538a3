using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Shared.DataExport.File;

/// <summary>
/// The folder export files are written to before they are sent: "temp" in the data folder.
/// </summary>
public class TempFileHandler
{
    private static string Folder => Path.Combine(HostEnvironment.DataFolder, "temp");

    public void EnsureTempDirectoryExists() => Directory.CreateDirectory(Folder);

    public string GetFullPath(string fileName) => Path.Combine(Folder, fileName);
}
