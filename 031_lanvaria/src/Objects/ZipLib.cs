/*
 * Wraps SharpZipLib for zip archives and in-memory GZip data. Zip packs a directory tree into one
 * archive. UnZip extracts every entry, and UnZipFilesByMask extracts only entries whose name
 * segments match wildcard masks. UnZip rewrites target paths with CheckUpdateFilepath, and both
 * extractors test each target with CheckEntryInsideDirectory before writing; a failing entry is
 * logged and extraction goes on with the next. GZipBytes and UnGZipBytes compress and expand whole
 * byte arrays.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
    public class ZipLib
    {
        public static void Zip(string ZipFile, string SourceDir)
        {
            // Any failure is logged but not rethrown, so a missing or partial archive is not
            // reported to the caller as an exception.
            try
            {
                // A negative setting, including the -1 fallback, leaves the library's code page
                // for entry names as it is. A zero or positive setting is stored in the static
                // ZipStrings.CodePage, which affects every later zip operation in the process.
                int oemcp = Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings["ZipOemCodepage"], -1);

                if (oemcp >= 0)
                    ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = oemcp;

                FastZip z = new FastZip();
                // Zip64 headers are written only where an entry needs them. Recursion is on, and
                // empty folders are kept as directory entries.
                z.UseZip64 = UseZip64.Dynamic;
                z.RestoreDateTimeOnExtract = true;
                z.RestoreAttributesOnExtract = true;
                z.CreateEmptyDirectories = true;

                z.CreateZip(ZipFile, SourceDir, true, "");
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the path untouched when it holds no invalid path or file-name character. The
        /// file-name set includes directory separators, so any path with a folder in it goes on to
        /// the rewrite below. That rewrite turns '&lt;' and '&gt;' into '«' and '»' and other
        /// invalid characters into '_'.
        /// </summary>
        private static string CheckUpdateFilepath(string filepath)
        {
            if (filepath.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0 && filepath.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0)
                return filepath;

            filepath = filepath.Replace("<", "«").Replace(">","»");

            System.Text.StringBuilder csbFilename = new System.Text.StringBuilder();
            char[]	chars = System.IO.Path.GetInvalidPathChars();
            int startIndex =0;
            int foundIndex= filepath.IndexOfAny(chars,startIndex);
            while(foundIndex > 0)
            {
                csbFilename.Append(filepath.Substring(startIndex, foundIndex - startIndex));
                csbFilename.Append('_');

                startIndex = foundIndex+1;
                foundIndex= filepath.IndexOfAny(chars,startIndex);
             }
            csbFilename.Append(filepath.Substring(startIndex, filepath.Length - startIndex));

            // The string is split on the path-list separator and the pieces are appended back to
            // back. Rooted pieces are kept whole. In the other pieces, invalid file-name
            // characters become '_', but directory separators are spared so the folder structure
            // survives. For example, on Windows C:\out\a<b>.txt becomes C:\out\a«b».txt and is
            // then kept as it is because it is rooted.
            string[] arrayPaths = csbFilename.ToString().Split(System.IO.Path.PathSeparator);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            chars = new string(System.IO.Path.GetInvalidFileNameChars()).Replace(System.IO.Path.DirectorySeparatorChar.ToString(), "").Replace(System.IO.Path.AltDirectorySeparatorChar.ToString(), "").ToCharArray();

            for(int i=0;i<arrayPaths.Length;i++)
            {
                String pathname = arrayPaths[i];

                // Rooted paths are taken as they are
                if (System.IO.Path.IsPathRooted(pathname))
                    sb.Append(pathname);
                else	// Not rooted, check for invalid characters
                {
                    startIndex =0;
                    foundIndex= pathname.IndexOfAny(chars,startIndex);
                    while(foundIndex > 0)
                    {
                        sb.Append(pathname.Substring(startIndex, foundIndex - startIndex));
                        sb.Append('_');
                        startIndex = foundIndex+1;
                        foundIndex= pathname.IndexOfAny(chars,startIndex);
                    }
                    sb.Append(pathname.Substring(startIndex, pathname.Length - startIndex));
                }
            }

            return sb.ToString();
        }

        private static void CheckEntryInsideDirectory(string entryPath, string baseDir, string entryName)
        {
            // The root gets a trailing separator so that a sibling such as C:\outside is not taken
            // as lying inside C:\out. Both sides are made absolute, which resolves .. segments,
            // and they are compared case-insensitively.
            string root = System.IO.Path.GetFullPath(baseDir);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;

            string full = System.IO.Path.GetFullPath(entryPath);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry lies outside the extraction directory: " + entryName);
        }


        public static void UnZip(string ZipFile, string ExtractDir)
        {
            // Each file is copied through a 1024-byte buffer.
            int size = 1024;

            // CreateDirectory returns the existing folder or creates it, including any parents.
            DirectoryInfo di = Directory.CreateDirectory(ExtractDir);
            if (!di.Exists)
                return;

            FileStream fs = new FileStream(ZipFile, FileMode.Open, FileAccess.Read);
            ZipInputStream zipStream = new ZipInputStream(fs);
            ZipEntry zipEntry = zipStream.GetNextEntry();
            while (zipEntry != null)
            {
                try
                {
                    if (zipEntry.IsDirectory)
                    {
                        string fdir1 = Path.Combine(ExtractDir, zipEntry.Name);
                        // An entry whose name climbs out of ExtractDir throws here; the catch
                        // below logs it, and only that entry is skipped.
                        CheckEntryInsideDirectory(fdir1, ExtractDir, zipEntry.Name);

                        Directory.CreateDirectory(fdir1);
                        Directory.SetLastWriteTime(fdir1, zipEntry.DateTime);
                    }
                    else
                    {
                        string fpath = Path.Combine(ExtractDir, zipEntry.Name);
                        // The sanitized path is the one that gets checked and written, so the
                        // containment test sees the final name.
                        fpath = CheckUpdateFilepath(fpath);
                        CheckEntryInsideDirectory(fpath, ExtractDir, zipEntry.Name);

                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fpath));

                        FileStream streamWriter = null;
                        // An existing file is left untouched. Its data is still read to the end
                        // but is not written.
                        if (!File.Exists(fpath))
                            streamWriter = new FileStream(fpath, FileMode.Create, FileAccess.Write);

                        int bytesRead;
                        byte[] data = new byte[size];
                        do
                        {
                            bytesRead = zipStream.Read(data, 0, data.Length);
                            if (streamWriter != null)
                                streamWriter.Write(data, 0, bytesRead);
                        }
                        while (bytesRead > 0);

                        if (streamWriter != null)
                        {
                            streamWriter.Close();
                            File.SetLastWriteTime(fpath, zipEntry.DateTime);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are handled per entry. A failure opening the archive or reading the
                    // next entry header is outside this try and propagates to the caller.
                    Log.Write(ex.ToString());
                }

                zipEntry = zipStream.GetNextEntry();
            }

            zipStream.Close();
            fs.Close();
        }

        /// <summary>
        /// Extracts only files where any path segment of the entry name matches one of the
        /// wildcard masks. Existing files are overwritten.
        /// </summary>
        public static void UnZipFilesByMask(string ZipFile, string ExtractDir, string[] Masks)
        {
            int size = 1024;

            DirectoryInfo di = Directory.CreateDirectory(ExtractDir);
            if (!di.Exists)
                return;

            // An empty Masks array extracts nothing, because no segment can match.
            FileStream fs = new FileStream(ZipFile, FileMode.Open, FileAccess.Read);

            Regex[] patterns = new Regex[Masks.Length];

            for (int i = 0; i < Masks.Length; i++)
            {
                // Escaping '.' first matters, because the dots produced for '?' and '*' must stay
                // regex wildcards. For example, *.txt becomes ^.*\.txt$ and a?c becomes ^a.c$,
                // both matched case-insensitively.
                string pattern = "^" + Masks[i] + "$";
                pattern = pattern.Replace(".", "\\.");
                pattern = pattern.Replace("?", ".");
                pattern = pattern.Replace("*", ".*");
                patterns[i] = new Regex(pattern, RegexOptions.IgnoreCase);
            }

            ZipInputStream zipStream = new ZipInputStream(fs);
            ZipEntry zipEntry = zipStream.GetNextEntry();
            while (zipEntry != null)
            {
                try
                {
                    if (!zipEntry.IsDirectory)
                    {
                        string fdir = Path.Combine(ExtractDir, zipEntry.Name);
                        bool matched = false;
                        string filename = Path.GetFileName(fdir);
                        // Segments come from the entry name only, so a mask matching a folder
                        // name in the archive selects every entry beneath it.
                        string[] arr_fpath = zipEntry.Name.Split(new char[]{'\\','/'});
                        // matched stays true once any segment matches any mask. Directory entries
                        // are never extracted themselves, but their files are, because the parent
                        // folder is created on demand.
                        for (int i = 0; i < arr_fpath.Length; i++)
                        {
                            for (int p = 0; p < patterns.Length; p++)
                            {
                                if (patterns[p].IsMatch(arr_fpath[i]))
                                {
                                    matched = true;
                                    break;
                                }
                            }
                        }

                        if (matched)
                        {
                            CheckEntryInsideDirectory(fdir, ExtractDir, zipEntry.Name);
                            Directory.CreateDirectory(Path.GetDirectoryName(fdir));
                            // FileMode.Create truncates an existing file, whereas UnZip keeps an
                            // existing file.
                            FileStream streamWriter = new FileStream(fdir, FileMode.Create, FileAccess.Write);
                            int bytesRead;
                            byte[] data = new byte[size];
                            do
                            {
                                bytesRead = zipStream.Read(data, 0, data.Length);
                                streamWriter.Write(data, 0, bytesRead);
                            }
                            while (bytesRead > 0);
                            streamWriter.Close();
                            File.SetLastWriteTime(fdir, zipEntry.DateTime);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }

                zipEntry = zipStream.GetNextEntry();
            }

            zipStream.Close();
            fs.Close();
        }

        /// <summary>
        /// Reads the decompressed stream in 100000-byte chunks until Read returns 0, so the output
        /// length does not need to be known beforehand.
        /// </summary>
        public static byte[] UnGZipBytes(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream(bytes);
            Stream s = new GZipInputStream(ms);

            MemoryStream nms = new MemoryStream();

            int len = 0;
            byte[] bytes2 = new byte[100000];
            do
            {
                len = s.Read(bytes2, 0, 100000);
                if (len > 0)
                {
                    nms.Write(bytes2, 0, len);
                }
            }
            while (len > 0);

            byte[] ret = nms.ToArray();

            s.Close();
            ms.Close();
            nms.Close();

            return ret;
        }

        public static byte[] GZipBytes(byte[] bytes)
        {

            MemoryStream ms = new MemoryStream();
            GZipOutputStream s = new GZipOutputStream(ms);
            // Close writes the remaining compressed data and the trailer, so it must come before
            // ToArray. With IsStreamOwner off, Close leaves ms open until it is closed below.
            s.IsStreamOwner = false;
            s.Write(bytes, 0, bytes.Length);
            s.Close();

            byte[] ret = ms.ToArray();

            ms.Close();

            return ret;
        }

    }

}
