/*
 * Allocates chunks only when a write reaches them. Each new chunk starts zeroed, so writing past
 * the end leaves a gap that reads as zeros. Length is the logical end and can sit below the
 * allocated size, and Read never goes past it. The position may go beyond Length.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// A seekable read/write stream held in memory as a list of fixed-size chunks, so that a large
  /// stream needs no single large array.
  /// </summary>
  public class ChunkedMemoryStream : Stream
  {
    private readonly int _chunkSize;
    private readonly List<byte[]> _chunks = new List<byte[]>();
    private long _length;
    private long _position;

    public ChunkedMemoryStream(int chunkSize)
    {
      if (chunkSize <= 0)
        throw new ArgumentOutOfRangeException("chunkSize");
      _chunkSize = chunkSize;
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return true; } }
    public override bool CanWrite { get { return true; } }
    public override long Length { get { return _length; } }

    public override long Position
    {
      get { return _position; }
      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException("value");
        // A position past Length is allowed: reading there returns 0, and writing there extends
        // the stream.
        _position = value;
      }
    }

    public override void Flush()
    {
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      switch (origin)
      {
        // SeekOrigin.Begin takes the offset as it is; a result below zero throws in the Position
        // setter.
        case SeekOrigin.Current:
          offset += _position;
          break;
        case SeekOrigin.End:
          offset += _length;
          break;
      }
      Position = offset;
      return _position;
    }

    public override void SetLength(long value)
    {
      if (value < 0)
        throw new ArgumentOutOfRangeException("value");
      // Bytes past the old length read as zero once the stream grows again.
      for (long p = value; p < Math.Min(_length, (long)_chunks.Count * _chunkSize); p++)
        _chunks[(int)(p / _chunkSize)][p % _chunkSize] = 0;
      _length = value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int read = 0;
      while (read < count && _position < _length)
      {
        int inChunk = (int)(_position % _chunkSize);
        // Each step is limited by what is still requested, the room left in the chunk and the
        // bytes before Length. Take chunk size 4, position 6, length 9 and count 10: the first
        // step copies 2 bytes, the next copies 1, and Read returns 3.
        int n = (int)Math.Min(Math.Min(count - read, _chunkSize - inChunk), _length - _position);
        Array.Copy(_chunks[(int)(_position / _chunkSize)], inChunk, buffer, offset + read, n);
        read += n;
        _position += n;
      }
      return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      while (count > 0)
      {
        // Adds every missing chunk up to the one holding the position, so skipped chunks exist and
        // are zero.
        while (_chunks.Count <= _position / _chunkSize)
          _chunks.Add(new byte[_chunkSize]);
        int inChunk = (int)(_position % _chunkSize);
        int n = Math.Min(count, _chunkSize - inChunk);
        Array.Copy(buffer, offset, _chunks[(int)(_position / _chunkSize)], inChunk, n);
        offset += n;
        count -= n;
        _position += n;
      }
      // A write never shortens the stream; only SetLength does.
      _length = Math.Max(_length, _position);
    }
  }
}
