/*
 * Keeps a process-wide cache of bitmaps and cursors keyed by name, filled from an XML file in
 * which each Bitmap or Cursor element carries a Name attribute and base64 image data. Lookups call
 * TryInit, which on first use loads the file (by default lanvaria.res.xml in the startup
 * directory) into a Hashtable. ReInitFromXml disposes the cached objects and reloads,
 * UpdateFromXml merges another file over the current entries, and SaveToXml writes the bitmaps
 * back as PNG. Replacing an entry through SetToHash disposes the old object, and unknown names
 * yield a shared 1x1 bitmap instead of null.
 */
using System;
using System.Windows.Forms ;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// Summary description for XmlResource.
	/// </summary>
	public class XmlResource
	{
		#region Vars
		/// <summary>
		/// Name-to-object cache. It stays null until TryInit or ReInitFromXml creates it, which is
		/// how the class recognises first use.
		/// </summary>
		private static Hashtable Hash;

		/// <summary>
		/// Empty means no file chosen yet. TryInit then fills in the default path, and the
		/// argument-less SaveToXml does nothing while it stays empty.
		/// </summary>
		private static string m_FileName = string.Empty;
		public static string FileName {
			get
			{
				return m_FileName;
			}
			set
			{
				m_FileName = value;
			}
		}


		#endregion

		#region Ctor
		private XmlResource()
		{
		}

		/// <summary>
		/// Shared 1x1 bitmap that GetImageByName returns for missing keys, so callers never get
		/// null for an unknown name.
		/// </summary>
		private static Bitmap bmpempty=null;
		/// <summary>
		/// Creates and loads the cache on the first call of any accessor that uses it. Once Hash is
		/// set, later calls do nothing, even if the load failed and left the table empty.
		/// </summary>
		private static void TryInit()
		{
			if (Hash == null)
			{
				Hash = new Hashtable(100);
				if(m_FileName=="")
				{
					m_FileName=System.IO.Path.Combine(LanvariaApp.StartupDirectory, "lanvaria.res.xml");
				}
				LoadHash(m_FileName);

				bmpempty = new Bitmap(1,1);
			}

		}

		#endregion

		#region privates

		private static void LoadHash(string filename)
		{
			LoadHash(filename, "");
		}

		/// <summary>
		/// Reads the file node by node and adds each Bitmap or Cursor that passes the prefix filter
		/// through SetToHash, so a repeated name replaces and disposes the earlier object. A
		/// missing file is logged and skipped. An exception stops the read at that point, is
		/// logged, and keeps the entries already added. Example: with prefix "btn", "btnOk" is
		/// loaded and "icoOk" is skipped.
		/// </summary>
		private static void LoadHash(string filename, string prefix)
		{
			if (filename.Equals(string.Empty)) return;
			if(!File.Exists(filename))
			{
				lanvaria.LogServer.Log.Write("Lanvaria resource file not found");
				return;
			}
			XmlTextReader reader=null;
			try
			{
				reader = new XmlTextReader(filename);
				// With no resolver, external references in the document are not fetched.
				reader.XmlResolver = null;
				reader.WhitespaceHandling=WhitespaceHandling.None;
				while(reader.Read())
				{
					XmlNodeType type = reader.NodeType;
					if(type==XmlNodeType.Element)
					{
						switch(reader.Name)
						{
							case "Bitmap":
							case "Cursor":
							{
								string type_ob = reader.Name;
								string name_ob="";
								if(reader.AttributeCount>0)
									if(reader.MoveToAttribute("Name"))
										name_ob = reader.Value;
								// Skips each Bitmap or Cursor whose name lacks the prefix and goes
								// on with later entries; an empty or null prefix accepts every name.
								if ((!String.IsNullOrEmpty(prefix)) && (!name_ob.StartsWith(prefix)))
									continue;
												
								// Moves past the element start to its content. ReadString then
								// collects the text, whether it sits directly in the element or in
								// a child such as the Src element that SaveHash writes.
								reader.Read();
								string src  = reader.ReadString();
								MemoryStream ms = new MemoryStream(Convert.FromBase64String(src));
								switch(type_ob)
								{
									case "Bitmap":
									{
										Bitmap bmp = (Bitmap)Image.FromStream( ms );
										SetToHash(name_ob, bmp);
									}
										break;
									case "Cursor":
									{
										Cursor cur = new Cursor(ms);
										SetToHash(name_ob, cur);
									}
										break;
								}
							}
								break;
							default:break;
						}
					}//if(type==XmlNodeType.Element)
				}//while(reader.Read())
				reader.Close();
			}
			catch(System.Exception ex)
			{
				lanvaria.LogServer.Log.Write("XmlResource - LoadHash. "+ex.ToString());
			}
			finally
			{
				if(reader!=null)reader.Close();
			}
		}

		/// <summary>
		/// Writes an ImageResources root with one Bitmap element per bitmap entry, holding a Name
		/// attribute and a Src child with base64 PNG bytes, which is the layout LoadHash reads
		/// back. Errors are logged, not thrown.
		/// </summary>
		private static void SaveHash(string filename)
		{
			XmlTextWriter writer=null;
			try
			{
				writer = new XmlTextWriter(filename, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.Formatting = Formatting.Indented;
				writer.WriteStartElement("ImageResources");
				// Hashtable enumeration order is not fixed, so element order in the file can
				// differ between saves.
				foreach (DictionaryEntry kvp in Hash)
				{
					object ob=kvp.Value;
					string type="";
					MemoryStream ms=new MemoryStream();
					
					// Only bitmaps are written as PNG; a cursor leaves the type empty and the
					// stream empty, so it is skipped and not saved.
					if(ob is Bitmap)
					{
						type="Bitmap";
						Bitmap bmp = (Bitmap)ob;
						bmp.Save(ms,System.Drawing.Imaging.ImageFormat.Png);
					}
					
					if (type.Length == 0) continue;
					writer.WriteStartElement(type);
					writer.WriteAttributeString("Name", (string)kvp.Key);
					Convert.ToBase64String(ms.ToArray(), 0, (int)ms.Length);
					string str = Convert.ToBase64String(ms.ToArray(), 0, (int)ms.Length);
					writer.WriteElementString("Src", str);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
			catch(System.Exception ex)
			{
				lanvaria.LogServer.Log.Write("XmlResource - SaveHash. "+ex.ToString());
			}
		}

		#endregion

		#region Load and Save
		public static void InitFromXml(string filename)
		{
			InitFromXml(filename, "");
		}
		/// <summary>
		/// Reloads only when the path differs from the current one. A repeat call with the same
		/// path, even with another prefix, leaves the cache as it is.
		/// </summary>
		public static void InitFromXml(string filename, string prefix)
		{
			if (m_FileName!=filename)
			{
				m_FileName=filename;
				ReInitFromXml(m_FileName, prefix);
			}
		}

		public static void ReInitFromXml(string filename)
		{
			ReInitFromXml(filename, "");
		}
		/// <summary>
		/// Drops and disposes every cached object, then loads into a fresh table. A missing or
		/// unreadable file leaves an empty cache rather than the old entries.
		/// </summary>
		public static void ReInitFromXml(string filename, string prefix)
		{
			m_FileName=filename;
			if(Hash!=null)
			{
				Hashtable ht = Hash;
				Hash=null;
				foreach (DictionaryEntry d in ht)
				{
					if (d.Value is System.IDisposable)
						(d.Value as System.IDisposable).Dispose();
				}
				ht.Clear();
			}
			Hash = new Hashtable();
			LoadHash(m_FileName, prefix);
			
			// Created here because TryInit, which normally makes it, does nothing once Hash is
			// set.
			if (bmpempty == null)
				bmpempty = new Bitmap(1,1);
		}

		public static void UpdateFromXml(string filename)
		{
			UpdateFromXml(filename, "");
		}
		/// <summary>
		/// Merges a second file into the existing cache: same-named entries are replaced and the
		/// old objects disposed, while other entries are kept. With no cache yet, it does a full
		/// reload instead, and only then does m_FileName change.
		/// </summary>
		public static void UpdateFromXml(string filename, string prefix)
		{
			if (Hash == null)
			{
				m_FileName = filename;
				ReInitFromXml(filename, prefix);
				return;
			}
			if (File.Exists(filename))
				LoadHash(filename, prefix);
		}

		/// <summary>
		/// Saves only when the path has a directory part; a bare name such as "res.xml" gives an
		/// empty directory and returns without writing. A missing directory is created first.
		/// </summary>
		public static void SaveToXml(string filename)
		{
			string path=Path.GetDirectoryName(filename);
			if (path.Equals(string.Empty)) return;
			try
			{
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);

				SaveHash(filename);
				lanvaria.LogServer.Log.Write("XmlResource saved successfully into "+m_FileName);
			}
			catch(System.Exception ex)
			{
				lanvaria.LogServer.Log.Write("XmlResource error saving "+ex.ToString());
			}
		}
		/// <summary>
		/// Writes back to the file last loaded or set.
		/// </summary>
		public static void SaveToXml()
		{
			if(!m_FileName.Equals(string.Empty))
				SaveToXml(m_FileName);
		}
		/// <summary>
		/// Initializes the cache first, so adding a bitmap before any load still triggers the
		/// default file load.
		/// </summary>
		public static void SaveImageByName(string key, System.Drawing.Bitmap bmp)
		{
			TryInit();
			SetToHash(key, bmp);
		}

		/// <summary>
		/// Expects the cache to exist already, since it indexes Hash directly without calling
		/// TryInit.
		/// </summary>
		public static void SetToHash(string key, object val)
		{
			object item = Hash[key];
			if (item != null)
			{	// если будет замена объекта, обеспечим уничтожение старого, если реализуется IDisposable
				Hash.Remove(key);
				if (item is IDisposable)
					(item as IDisposable).Dispose();
			}
			Hash[key] = val;
		}

		/// <summary>
		/// The removed object is disposed, so any reference a caller still holds becomes unusable.
		/// An unknown key does nothing.
		/// </summary>
		public static void RemoveImageByName(string key)
		{
			object item = Hash[key];
			if (item != null)
			{
				Hash.Remove(key);
				if (item is IDisposable)
					(item as IDisposable).Dispose();
			}
		}

		public static bool ContainsImageByName(string key)
		{
			TryInit();
			return Hash.Contains(key);
		}
			
		/// <summary>
		/// Returns the cached object itself, so a caller that disposes it breaks later lookups of
		/// that key.
		/// </summary>
		public static Bitmap GetImageByName(string key)
		{
			TryInit();
			{
				if (Hash.Contains(key))
				{
					
						return (Bitmap)Hash[key];
				}
				else
				{
					if (bmpempty == null)
					{
						// Checks again inside the lock so that concurrent callers create at most
						// one empty bitmap.
						lock (Hash.SyncRoot)
						{
							if (bmpempty == null)
								bmpempty = new Bitmap(1,1);
						}
					}
					
					return bmpempty;
				}
			}
		}
		/// <summary>
		/// Snapshot of the current keys, cursor names included, in the table's enumeration order.
		/// </summary>
		public static string[] GetAllImageNames()
		{
			TryInit();
			string[] sl = new string[Hash.Count];
			int ix=0;
			foreach (DictionaryEntry dic in Hash)
			{
				sl[ix]=(string)dic.Key;
				ix++;
			}
			return sl;
		}

		#endregion
	}
}
