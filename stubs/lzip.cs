// Stand-in of the lzip plug-in: the zip members the scripts call, on System.IO.Compression.
#pragma warning disable CS8981
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public class lzip
{
    // Entry names, uncompressed sizes and compressed sizes of the last archive decompress_File read.
    public static List<string> ninfo;
    public static List<long> uinfo;
    public static List<long> cinfo;

    // zipArchive is a zip file path, null means FileBuffer. Null when the archive can't be read.
    static ZipArchive Open(string zipArchive, byte[] FileBuffer)
    {
        Stream s = null;
        try { s = zipArchive != null ? File.OpenRead(zipArchive) : new MemoryStream(FileBuffer); return new ZipArchive(s); }
        catch { if (s != null) s.Dispose(); return null; }
    }

    // 1 on success, -1 when the archive can't be read, -2 when writing fails.
    public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer = null, int[] proc = null)
    {
        ZipArchive zip = Open(zipArchive, FileBuffer);
        if (zip == null) return -1;
        using (zip)
        {
            try
            {
                string root = Path.GetFullPath(outPath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
                ninfo = new List<string>(); uinfo = new List<long>(); cinfo = new List<long>();
                if (progress != null) progress[0] = 0;
                if (proc != null) proc[0] = 0;
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    string dest = Path.GetFullPath(Path.Combine(root, e.FullName));
                    ninfo.Add(e.FullName);
                    uinfo.Add(e.Length);
                    cinfo.Add(e.CompressedLength);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    if (!e.FullName.EndsWith("/"))
                        e.ExtractToFile(dest, true);
                    if (proc != null) proc[0] += (int)e.Length;
                    if (progress != null) progress[0]++;
                }
                return 1;
            }
            catch { return -2; }
        }
    }

    public static bool entryExists(string zipArchive, string entry, byte[] FileBuffer = null)
    {
        ZipArchive zip = Open(zipArchive, FileBuffer);
        if (zip == null) return false;
        using (zip) return zip.GetEntry(entry) != null;
    }

    // 1 on success, -1 when the archive can't be read, -2 when writing fails, -3 when the entry is missing.
    public static int extract_entry(string zipArchive, string entry, string outFile, byte[] FileBuffer = null, int[] proc = null)
    {
        ZipArchive zip = Open(zipArchive, FileBuffer);
        if (zip == null) return -1;
        using (zip)
        {
            ZipArchiveEntry e = zip.GetEntry(entry);
            if (e == null) return -3;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outFile)));
                e.ExtractToFile(outFile, true);
                if (proc != null) proc[0] = (int)e.Length;
                return 1;
            }
            catch { return -2; }
        }
    }

    // The entry's bytes, null when the archive can't be read or the entry is missing.
    public static byte[] entry2Buffer(string zipArchive, string entry, byte[] FileBuffer = null)
    {
        ZipArchive zip = Open(zipArchive, FileBuffer);
        if (zip == null) return null;
        using (zip)
        {
            ZipArchiveEntry e = zip.GetEntry(entry);
            if (e == null) return null;
            MemoryStream ms = new MemoryStream();
            try { using (Stream s = e.Open()) s.CopyTo(ms); }
            catch { return null; }
            return ms.ToArray();
        }
    }
}
