using Microsoft.AspNetCore.WebUtilities;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// A seekable buffer of a request body that reports the declared length before it is read.
/// </summary>
public class FileBufferingReadLengthStream : FileBufferingReadStream
{
    private readonly long _length;

    public FileBufferingReadLengthStream(Stream inner, long length, int memoryThreshold)
        : base(inner, memoryThreshold)
    {
        _length = length;
    }

    public override long Length => _length;
}
