/*
 * Wraps the CabLib Compress and Extract classes in two static calls, one packing a source folder
 * into a cabinet file and one unpacking a cabinet file into a folder.
 */
using CabLib ;

namespace lanvaria.Objects
{
	public class CabCompressor
	{

		/// <summary>
		/// Private so the class is only used through its static methods.
		/// </summary>
		private CabCompressor()
		{
			
		}

		public static void Compress(string filedest ,string srcdir) 
		{ 

			string key="";
			Compress cabcompr = new Compress(); 
			cabcompr.SetEncryptionKey(key);
			cabcompr.CompressFolder(srcdir,filedest,"",0); 
		} 
		
		public static  void Extract(string filesrc ,string destdir) 
		{
			string key="";
			Extract cabex = new Extract(); 			
			cabex.SetDecryptionKey(key); 
			cabex.ExtractFile(filesrc,destdir); 
		} 


	}
}
