/*
 * Packs every file under a folder tree into one archive file and unpacks it again, compressing
 * each file separately with the LZMA encoder. Encode walks the tree through FillFileList and
 * writes a 17-byte header (four 32-bit big-endian words and one byte) plus the coder properties.
 * It then writes one record per file: name, modification date and time, packed and unpacked sizes,
 * and the LZMA data. Decode reads the same layout back and checks the second header word against
 * the caller's code. It writes each entry under the destination folder once IsInsideFolder accepts
 * its path, restores the modification time and returns the third header word.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;

using SevenZip.Compression.LZMA;
using lanvaria.Objects.Static;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	/// Replacing System.IO.Compression
    public class FolderCompressor
    {
        private FolderCompressor()
        {
		}

        /// <summary>
        /// Resolves both paths to absolute form and tests for a case-insensitive prefix. The
        /// trailing separator added to the root keeps a sibling such as "outside" from matching a
        /// base folder named "out". An empty or null basedir means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string basedir)
        {
			string root = Path.GetFullPath(string.IsNullOrEmpty(basedir) ? "." : basedir);
			if(!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {root += Path.DirectorySeparatorChar;}
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

        /// <summary>
        /// Adds a {full path, path relative to basedir} pair for each file, listing a folder's own
        /// files before those of its subfolders. The relative name drops basedir plus one
        /// separator, so srcdir must lie inside basedir and basedir must have no trailing
        /// separator. For example, basedir C:\data and file C:\data\a\b.txt give a\b.txt.
        /// </summary>
        private static void FillFileList(ArrayList list, string srcdir, string basedir)
        {
			//flat list of all files
			foreach(string fname in Directory.GetFiles(srcdir))
			{
				string nname = fname.Remove(0, basedir.Length+1);
				list.Add(new string[] {fname, nname});
			}
			//walk dir structures
			foreach(string stemp in Directory.GetDirectories(srcdir)) {FillFileList(list, stemp, basedir);}
		}
        
        /// <summary>
        /// code and extra go into the header: Decode compares code with its own argument and
        /// returns extra.
        /// </summary>
        public static void Encode(string filedest, string srcdir, string basedir, int extra, int code)
        {
			// Written as the first header word; Decode reads these four bytes without comparing
			// them to anything.
			int fileheader = 70610;
            FileStream outStream = null; FileStream inStream = null;
			try
			{
				//prepare file list
				ArrayList fileList = new ArrayList();
				FillFileList(fileList, srcdir, basedir);

				// tmpSize is reused for every four-byte field. Each 32-bit value is written
				// big-endian by masking and shifting, so 66051 (0x00010203) becomes the bytes 0,
				// 1, 2, 3.
				long tmpSize = 0, curPos = 0, len = 0;
				//prepare file
				outStream = new FileStream(filedest, FileMode.Create,
						FileAccess.ReadWrite, FileShare.Read);
				//file header
				outStream.WriteByte((byte)(((uint)(fileheader) & 0xFF000000) >> 24));
				outStream.WriteByte((byte)(((uint)(fileheader) & 0xFF0000) >> 16));
				outStream.WriteByte((byte)(((uint)(fileheader) & 0xFF00) >> 8));
				outStream.WriteByte((byte)((uint)(fileheader) & 0xFF));

				outStream.WriteByte((byte)(((uint)(code) & 0xFF000000) >> 24));
				outStream.WriteByte((byte)(((uint)(code) & 0xFF0000) >> 16));
				outStream.WriteByte((byte)(((uint)(code) & 0xFF00) >> 8));
				outStream.WriteByte((byte)((uint)(code) & 0xFF));

				outStream.WriteByte((byte)(((uint)(extra) & 0xFF000000) >> 24));
				outStream.WriteByte((byte)(((uint)(extra) & 0xFF0000) >> 16));
				outStream.WriteByte((byte)(((uint)(extra) & 0xFF00) >> 8));
				outStream.WriteByte((byte)((uint)(extra) & 0xFF));

				// Always written as 1, whatever the number of files. Decode uses this word as the
				// number of bytes to skip before the coder properties, which skips exactly the one
				// compression-type byte written next.
				int n_files = 1;
				outStream.WriteByte((byte)(((uint)(n_files) & 0xFF000000) >> 24));
				outStream.WriteByte((byte)(((uint)(n_files) & 0xFF0000) >> 16));
				outStream.WriteByte((byte)(((uint)(n_files) & 0xFF00) >> 8));
				outStream.WriteByte((byte)((uint)(n_files) & 0xFF));

				outStream.WriteByte(0);//compression type

				//---
				//prepare coder
				SevenZip.Compression.LZMA.Encoder coder = new SevenZip.Compression.LZMA.Encoder();
				// The LZMA encoder writes its 5-byte property block here. Decode reads exactly 5
				// bytes back to configure its decoder, and all records share these properties.
				coder.WriteCoderProperties(outStream);

				//compression-5b
				for (int i = 0; i < fileList.Count; i++)
				{
					string[] names = fileList[i] as string[];
					string name = names[0];
					string nname = names[1];
						// UTF-16 uses two bytes per char, so the length field holds a byte count:
						// a 7-character name gives 14.
						tmpSize = nname.Length*2;//unicode
						byte[] tmp = new byte[tmpSize];
						tmp = Encoding.Unicode.GetBytes(nname);
						//filename size
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF000000) >> 24));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF0000) >> 16));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF00) >> 8));
						outStream.WriteByte((byte)((uint)(tmpSize) & 0xFF));
						//filename
						outStream.Write(tmp, 0, (int)tmpSize);
						//get file modify date
						DateTime dt = File.GetLastWriteTime(name);
						//put date YYYYMMDD
						tmpSize = dt.Year * 10000 + dt.Month * 100 + dt.Day;
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF000000) >> 24));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF0000) >> 16));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF00) >> 8));
						outStream.WriteByte((byte)((uint)(tmpSize) & 0xFF));
						//put time HHMMSS
						tmpSize = dt.Hour * 10000 + dt.Minute * 100 + dt.Second;
						// The time is packed as decimal digits in the same way as the date, so
						// 13:05:09 becomes 130509. Decode splits it back with /10000, %10000/100
						// and %100, and seconds are the finest unit kept.
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF000000) >> 24));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF0000) >> 16));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF00) >> 8));
						outStream.WriteByte((byte)((uint)(tmpSize) & 0xFF));
						//store current pos
						curPos = outStream.Position;//save pos for later update
						//write empty packed data size
						outStream.WriteByte(0);
						outStream.WriteByte(0);
						outStream.WriteByte(0);
						outStream.WriteByte(0);
						//open input file
						inStream = new FileStream(name, FileMode.Open,
							FileAccess.Read, FileShare.Read);
						//put unpacked data size
						tmpSize = inStream.Length;
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF000000) >> 24));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF0000) >> 16));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF00) >> 8));
						outStream.WriteByte((byte)((uint)(tmpSize) & 0xFF));
						//compress
						coder.Code(inStream, outStream, -1, -1, null);
						// Each input is closed before the next is opened. Clearing the field, here
						// and for outStream after the loop, leaves the finally block nothing to
						// close on success.
						inStream.Close(); inStream = null;
						//get current pos
						len = outStream.Position;
						//rewind back to update packed size
						outStream.Seek(curPos, System.IO.SeekOrigin.Begin);
						//update
						tmpSize = len - curPos - 4;
						// curPos points at the packed-size field, which is followed by the 4-byte
						// unpacked size and then the data. So len - curPos - 4 is the compressed
						// byte count plus 4: 1000 compressed bytes are recorded as 1004.
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF000000) >> 24));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF0000) >> 16));
						outStream.WriteByte((byte)(((uint)(tmpSize) & 0xFF00) >> 8));
						outStream.WriteByte((byte)((uint)(tmpSize) & 0xFF));
						//ready for next file
						outStream.Seek(len, System.IO.SeekOrigin.Begin);
				}
				outStream.Close(); outStream = null;
			}
			finally
			{
				// Closes only streams still open after an exception. A failure while closing is
				// logged and not rethrown, so the original exception keeps propagating.
				try
				{
					if (outStream != null) {outStream.Close();}
					if (inStream != null) {inStream.Close();}
				}
				catch(Exception e) {Log.Write(e.ToString());}
			}
        }

        /// <summary>
        /// Returns the extra word Encode stored. Throws when the second header word differs from
        /// code, when the property block is shorter than 5 bytes, or when an entry resolves outside
        /// destdir.
        /// </summary>
        public static int Decode(string filesrc, string destdir, int code)
        {
			FileStream inStream = null, outStream = null;
			try
			{
				inStream = new FileStream(filesrc, FileMode.Open,
						FileAccess.Read, FileShare.Read);
				//read file-header
				int tmpSize, curPos; 
				byte b0; byte b1; byte b2; byte b3;
				// The first four bytes are read and then overwritten by the next four, so only the
				// second word is compared with code.
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				// Reassembles a big-endian word: bytes 0, 1, 2, 3 give (0*256+1)*65536 + (2*256+3)
				// = 66051.
				int filecode = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				if(filecode != code) {throw new Exception("File is not recognized as a valid requested data");}

				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				int extra = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				int n_files = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);

				byte[] properties = new byte[5 /*properties*/];
				// n_files serves as a byte count here. With the 1 that Encode writes, one byte
				// (the compression-type marker) is read and ignored before the 5 property bytes.
				byte[] tempbuffer = new byte[n_files];
				inStream.Read(tempbuffer, 0, n_files);
				if (inStream.Read(properties, 0, 5) != 5) {throw (new Exception("input .lzma is too short"));}
				SevenZip.Compression.LZMA.Decoder coder = new SevenZip.Compression.LZMA.Decoder();
				// Records are read in the order Encode wrote them while more than eight bytes
				// remain after the current position.
				coder.SetDecoderProperties(properties);
				//compression-8b
				while(inStream.Position < inStream.Length-8)
				{
				//get file size
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				tmpSize = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				//get name
				byte[] tmp = new byte[tmpSize];
				inStream.Read(tmp, 0, tmpSize);
				string nname = Encoding.Unicode.GetString(tmp);
				//get modify date and time
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				tmpSize = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				int tmpSize2 = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				// Splits the decimal-packed date and time; time 130509 gives 13, 5 and 9. Digits
				// that do not form a valid date or time make the DateTime constructor throw.
				DateTime dtCreateDate = new DateTime(tmpSize/10000, (tmpSize%10000)/100, tmpSize%100, tmpSize2/10000, (tmpSize2%10000)/100, tmpSize2%100);
				//get packed size
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				tmpSize = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				//get unpacked size
				b0 = (byte)inStream.ReadByte();
				b1 = (byte)inStream.ReadByte();
				b2 = (byte)inStream.ReadByte();
				b3 = (byte)inStream.ReadByte();
				// curPos here holds the unpacked size, which tells the decoder how many output
				// bytes to produce.
				curPos = (b0 * 256 + b1) * 256 * 256 + (b2 * 256 + b3);
				
				//unpack to temp file
				string destname = Path.Combine(destdir, nname);
				// Checked before any folder or file is created. A name with .. segments, or a
				// rooted name that Path.Combine returns unchanged, resolves outside destdir and
				// stops the unpacking with an exception. Entries already written stay on disk.
				if(!IsInsideFolder(destname, destdir)) {throw new Exception("File entry is outside of the destination folder");}
				// Creates any subfolders named in the entry's relative path.
				Directory.CreateDirectory(Path.GetDirectoryName(destname));
				outStream = new FileStream(destname, FileMode.Create,
						FileAccess.ReadWrite, FileShare.Read);
				// Decoding continues from the current input position, so the next record is
				// expected to start right after this entry's compressed data.
				coder.Code(inStream, outStream, tmpSize, curPos, null);
				outStream.Close(); outStream = null;
				//restore modify date
				bool restoreDate = true;
				if(restoreDate)
				{
					//wait until file is created
					const int maxwaitInterval = 100;//to avoid infinite loop
					const int perwaitInterval = 40;//allow some operation time
					// Polls at most maxwaitInterval times, passing perwaitInterval to
					// ApiEvent.WaitForEventCtrl on an event that nothing here sets. The
					// modification time is restored only if the file is seen.
					int st = maxwaitInterval;
					ManualResetEvent tmp01 = new ManualResetEvent(false);
					while((!File.Exists(destname)) && (st > 0)) 
					{
						ApiEvent.WaitForEventCtrl(tmp01, perwaitInterval);
						st--;
					}
					tmp01.Close();
					if(File.Exists(destname)) {File.SetLastWriteTime(destname, dtCreateDate);}
				}
		        }
				inStream.Close(); inStream = null;
				return extra;
			}
			finally
			{
				try
				{
					if (inStream != null) {inStream.Close();}
					if (outStream != null) {outStream.Close();}
				}
				catch(Exception e) {Log.Write(e.ToString());}
			}
		}
    }
}
