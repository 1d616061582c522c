using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// Zips and unzips single files in memory with SharpZipLib. CreateZipForThread is the
/// thread-start form of CreateZip: set Content and EntryName, run it on a thread, then read
/// Result.
/// </summary>
public static class SharpZipWrapper
{
    public static byte[] Content { get; set; }

    public static string EntryName { get; set; }

    public static byte[] Result { get; private set; }

    /// <summary>
    /// A zip archive holding content as one entry named entryName.
    /// </summary>
    public static byte[] CreateZip(byte[] content, string entryName)
    {
        var memoryStream = new MemoryStream();
        using (var zipStream = new ZipOutputStream(memoryStream))
        {
            zipStream.PutNextEntry(new ZipEntry(entryName) { DateTime = DateTime.Now, Size = content.Length });
            zipStream.Write(content, 0, content.Length);
            zipStream.CloseEntry();
        }

        // Closing the zip stream closes the memory stream; ToArray still works on it.
        return memoryStream.ToArray();
    }

    public static void CreateZipForThread()
    {
        Result = CreateZip(Content, EntryName);
    }

    /// <summary>
    /// The contents of the entry named entryName. An archive that cannot be read, or has no
    /// such entry, gives an empty array (logged).
    /// </summary>
    public static byte[] GetFileInZip(byte[] zip, string entryName)
    {
        try
        {
            using (var zipFile = new ZipFile(new MemoryStream(zip)))
            {
                var entry = zipFile.GetEntry(entryName);
                if (entry == null)
                {
                    Debug.LogWarning("The zip archive has no entry " + entryName + ".");
                    return new byte[0];
                }

                using (var entryStream = zipFile.GetInputStream(entry))
                using (var contents = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    int count;
                    while ((count = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        contents.Write(buffer, 0, count);
                    }
                    return contents.ToArray();
                }
            }
        }
        catch (ZipException exception)
        {
            Debug.LogWarning("Could not read the zip archive." + Environment.NewLine + exception);
            return new byte[0];
        }
    }
}
