namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// An answer sent as a file download; the stream is disposed once it is sent.
/// </summary>
public class FileStreamResponse(Stream stream)
{
    public Stream Stream { get; } = stream;

    /// <summary>
    /// The download's name: the file's own name for a file stream.
    /// </summary>
    public string FileName => Stream is FileStream fileStream ? Path.GetFileName(fileStream.Name) : "download";
}
