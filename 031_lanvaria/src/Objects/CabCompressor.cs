/*
 * Static helpers around CabLib: Compress packs the folder srcdir into the file filedest, Extract
 * unpacks the file filesrc into destdir, and the private constructor prevents instances.
 */
namespace lanvaria.Objects
{
	public class CabCompressor
	{
		private CabCompressor()
		{ 
		}

		public static void Compress(string filedest, string srcdir)
		{
			string key = "";
			CabLib.Compress cmp = new CabLib.Compress();
			cmp.SetEncryptionKey(key);			
			cmp.CompressFolder(srcdir, filedest, "", 0);
		}

		public static void Extract(string filesrc, string destdir)
		{
			string key = "";
			CabLib.Extract cmp = new CabLib.Extract();
			cmp.SetDecryptionKey(key);
			cmp.ExtractFile(filesrc, destdir);			
		}

	}
}
