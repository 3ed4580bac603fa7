// Stand-in for the device's MemoryMappedFileStream (Windows CE named shared memory): a named
// buffer backed by a file named after the map in the temp folder, so that EvneRio.exe and
// RPMServices.exe really share it.
using System;
using System.IO;

/// <summary>
/// Page protection of a map.
/// </summary>
internal enum MemoryProtection
{
    PageReadOnly = 2,
    PageReadWrite = 4,
}

/// <summary>
/// A named shared buffer.
/// </summary>
internal class MemoryMappedFileStream : IDisposable
{
    private FileStream file_;

    public MemoryMappedFileStream(string name, long maxSize, MemoryProtection protection)
    {
        file_ = new FileStream(Path.Combine(Path.GetTempPath(), name), FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        if (file_.Length < maxSize)
        {
            file_.SetLength(maxSize);
        }
    }

    public void MapViewToProcessMemory(long offset, long size)
    {
        file_.Position = offset;
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        return file_.Read(buffer, offset, count);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        file_.Write(buffer, offset, count);
        file_.Flush();
    }

    public void CloseMapHandle()
    {
    }

    public void Dispose()
    {
        file_.Dispose();
    }
}
