namespace Oblatix.CyveTor.Shared;

public static class ResourceHelper
{
    /// <summary>
    /// Reads an embedded text resource by its full manifest name from whichever loaded assembly
    /// holds it.
    /// </summary>
    public static string GetStringResourceByFullName(string fullName)
    {
        var stream = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .Select(a => a.GetManifestResourceStream(fullName))
            .FirstOrDefault(s => s != null)
            ?? throw new InvalidOperationException($"Resource '{fullName}' not found.");

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
