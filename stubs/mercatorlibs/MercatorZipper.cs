/*
 * Stands in for the maker's MercatorZipper library: unpacks zip files with System.IO.Compression,
 * reporting the progress in percent.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace MercatorZipper
{
    public delegate void ZipProgressDelegate(int current, int max);

    public static class Unzipper
    {
        // Gives true once the zip's one file entry is written as file.
        public static bool UnzipToOneFile(string zip, string file, ZipProgressDelegate progress)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(MercatorApi.Api.NativePath(zip)))
                {
                    ZipArchiveEntry entry = null;
                    foreach (ZipArchiveEntry e in archive.Entries)
                    {
                        if (e.Name == "")
                            continue;
                        if (entry != null)
                            return false;
                        entry = e;
                    }
                    if (entry == null)
                        return false;
                    long done = 0;
                    Extract(entry, MercatorApi.Api.NativePath(file), ref done, entry.Length, progress);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Extracts every entry under directory, overwriting files already there.
        public static bool UnzipToDirectory(string directory, string zip, ZipProgressDelegate progress)
        {
            try
            {
                string root = MercatorApi.Api.NativePath(directory);
                using (ZipArchive archive = ZipFile.OpenRead(MercatorApi.Api.NativePath(zip)))
                {
                    long total = 0, done = 0;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                        total += entry.Length;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(root, MercatorApi.Api.NativePath(entry.FullName));
                        if (entry.Name == "")
                            Directory.CreateDirectory(target);
                        else
                            Extract(entry, target, ref done, total, progress);
                    }
                }
                if (progress != null)
                    progress(100, 100);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void Extract(ZipArchiveEntry entry, string target, ref long done, long total, ZipProgressDelegate progress)
        {
            string dir = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            byte[] buffer = new byte[81920];
            int last = -1;
            using (Stream input = entry.Open())
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                int n;
                do
                {
                    n = input.Read(buffer, 0, buffer.Length);
                    output.Write(buffer, 0, n);
                    done += n;
                    int percent = total > 0 ? (int)(done * 100 / total) : 100;
                    if (progress != null && percent != last)
                        progress(percent, 100);
                    last = percent;
                }
                while (n > 0);
            }
        }
    }
}
