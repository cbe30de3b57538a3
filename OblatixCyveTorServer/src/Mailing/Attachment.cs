/*
 * Describes one mail attachment: its file path, optional content type and id, and whether it is
 * shown inline.
 */
namespace Oblatix.CyveTor.Server.Mailing;


public class Attachment
{
    public string FileName { get; set; } = null!;

    public string? ContentType { get; set; }

    public string? ContentId { get; set; }

    private string? _name;

    public string Name
    {
        get => _name ?? Path.GetFileName(FileName);
        set => _name = value;
    }

    public bool IsInline { get; set; }
}
