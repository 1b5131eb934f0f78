/*
 * Wraps SharpZipLib for zip and gzip work. Zip packs a folder into an archive. UnZip and
 * UnZipFilesByMask stream entries out of an archive one at a time and check each target path with
 * IsInsideDir, so no entry lands outside the extract folder. GZipBytes and UnGZipBytes compress
 * and expand whole byte arrays in memory. An error on a single entry is logged and skipped, so
 * extraction carries on with the rest.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;


namespace lanvaria.Objects
{

    public class ZipLib
    {
        /// <summary>
        /// The true argument recurses into subdirectories. Any failure is logged here and not
        /// passed on to the caller.
        /// </summary>
        static public void Zip(string ZipFile, string SourceDir)
        {
            try
            {
                ICSharpCode.SharpZipLib.Zip.FastZip z = new FastZip();
                z.CreateZip(ZipFile, SourceDir, true, "");
            }
            catch (Exception ex) { LogServer.Log.Write(ex.ToString()); }
        }

        /// <summary>
        /// Extracts every entry whose path resolves inside ExtractDir and keeps the entry
        /// timestamps; entries that would resolve elsewhere are skipped without logging.
        /// </summary>
        static public void UnZip(string ZipFile, string ExtractDir)
        {
            int BUFFER_SIZE = 1024;

            DirectoryInfo di = Directory.CreateDirectory(ExtractDir);
            if (!di.Exists) return;

            FileStream fileStreamIn = new FileStream(ZipFile, FileMode.Open, FileAccess.Read);
            ZipInputStream zipInStream = new ZipInputStream(fileStreamIn);

            ZipEntry entry = zipInStream.GetNextEntry();
            while (entry != null)
            {
                // The try wraps each entry on its own, so a failing entry is logged and the loop
                // moves on to the next one.
                try
                {   
                    if (entry.IsDirectory)
                    {
                        string name = ExtractDir + @"\" + entry.Name;
                        if (IsInsideDir(ExtractDir, name))
                        {
                            Directory.CreateDirectory(name);
                            Directory.SetLastWriteTime(name, entry.DateTime);
                        }
                        
                    }
                    else if (IsInsideDir(ExtractDir, ExtractDir + @"\" + entry.Name))
                    {

                        string FileName = ExtractDir + @"\" + entry.Name;

                        // Creates the parent folders, since an archive need not hold a separate
                        // directory entry for each of them.
                        Directory.CreateDirectory(Path.GetDirectoryName(FileName));

                        // creating new file output stream
                        FileStream fileStreamOut = new FileStream(FileName, FileMode.Create, FileAccess.Write);

                        byte[] buffer = new byte[BUFFER_SIZE];
                        int size;

                        // Read on the zip stream returns only the current entry's bytes and 0 at
                        // its end; the last Write of 0 bytes writes nothing.
                        do
                        {
                            size = zipInStream.Read(buffer, 0, buffer.Length);
                            fileStreamOut.Write(buffer, 0, size);
                        } while (size > 0);

                        fileStreamOut.Close();
                        File.SetLastWriteTime(FileName, entry.DateTime);
                    }
                } catch (Exception ex) {
                    LogServer.Log.Write(ex.ToString());
                }

                entry = zipInStream.GetNextEntry();
            }

            zipInStream.Close();
            fileStreamIn.Close();
        }


        /// <summary>
        /// Works like UnZip, but writes only files where some segment of the entry path matches
        /// some mask. Directory entries are ignored, and folders are created only as matched files
        /// need them.
        /// </summary>
        static public void UnZipFilesByMask(string ZipFile, string ExtractDir, string[] Masks)
        {
            int BUFFER_SIZE = 1024;

            DirectoryInfo di = Directory.CreateDirectory(ExtractDir);
            if (!di.Exists) return;


            FileStream fileStreamIn = new FileStream(ZipFile, FileMode.Open, FileAccess.Read);

            Regex[] rxs = new Regex[Masks.Length];
            for (int i = 0; i < Masks.Length; i++)
            {
                // Turns a wildcard into an anchored regex. The order matters: dots are escaped
                // before * becomes .*, or the new dot would be escaped too. Example: *.txt gives
                // ^*\.txt$, then ^.*\.txt$.
                string m = "^" + Masks[i] + "$";
                m = m.Replace(".", "\\.");
                m = m.Replace("?", ".");
                m = m.Replace("*", ".*");
                rxs[i] = new Regex(m, RegexOptions.IgnoreCase);
            }
            
            
            
            ZipInputStream zipInStream = new ZipInputStream(fileStreamIn);
  
            ZipEntry entry = zipInStream.GetNextEntry();
            while (entry != null)
            {
                try
                {
                    if (!entry.IsDirectory)
                    {

                        string FileName = ExtractDir + @"\" + entry.Name;


                        bool Match = false;

                        // Each folder name and file name is tested on its own, so the mask docs
                        // matches docs/a.bin and pulls in every file under that folder.
                        foreach (string fileNamePart in entry.Name.Split('\\', '/'))
                        {
                            for (int i = 0; i < rxs.Length; i++)
                            {
                                if (rxs[i].IsMatch(fileNamePart))
                                {
                                    Match = true;
                                    break;
                                }
                            }
                        }
                      

                        if (Match && IsInsideDir(ExtractDir, FileName))
                        {
                            

                            Directory.CreateDirectory(Path.GetDirectoryName(FileName));

                            // creating new file output stream
                            FileStream fileStreamOut = new FileStream(FileName, FileMode.Create, FileAccess.Write);

                            byte[] buffer = new byte[BUFFER_SIZE];
                            int size;

                            do
                            {
                                size = zipInStream.Read(buffer, 0, buffer.Length);
                                fileStreamOut.Write(buffer, 0, size);
                            } while (size > 0);

                            fileStreamOut.Close();
                            File.SetLastWriteTime(FileName, entry.DateTime);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogServer.Log.Write(ex.ToString());
                }
                entry = zipInStream.GetNextEntry();
            }

            zipInStream.Close();
            fileStreamIn.Close();
        }

        /// <summary>
        /// Resolves both paths and compares the prefix ignoring case. The added separator keeps
        /// C:\out from accepting C:\outside\x, and the trim avoids a doubled separator when baseDir
        /// already ends in one. An entry named ..\x under C:\out resolves to C:\x and fails.
        /// </summary>
        private static bool IsInsideDir(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decompresses a gzip byte array by reading blocks of up to 100000 bytes into a growing
        /// memory stream until Read returns 0.
        /// </summary>
        static public byte[] UnGZipBytes(byte[] bytes)
        {

           
            
            
            MemoryStream ms = new MemoryStream(bytes);
            Stream s = new GZipInputStream(ms);

          
            int size = 100000;
            int BODY_SIZE = size;
            int BUF_SIZE = size;

            MemoryStream ms2 = new MemoryStream();


           
            int block;
            byte[] buff = new byte[BUF_SIZE];
            do
            {
                block = s.Read(buff, 0, BUF_SIZE);
                if (block > 0) ms2.Write(buff, 0, block);
            } while (block > 0);

          


            byte[] b = ms2.ToArray();
            s.Close();
            ms.Close();
            ms2.Close();

            return b;
           
            
        }

        /// <summary>
        /// Closing the gzip stream writes its final bytes into ms; setting IsStreamOwner to false
        /// keeps that close from also closing ms, which is then read with ToArray.
        /// </summary>
        static public byte[] GZipBytes(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream();
            Stream s = new GZipOutputStream(ms);
            ((DeflaterOutputStream)s).IsStreamOwner = false;
            s.Write(bytes, 0, bytes.Length);
            s.Close();

            byte[] b = ms.ToArray();
            ms.Close();
            return b;
        }
      
    }


}
