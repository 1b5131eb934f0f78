using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// A script as the editors hold it: its objects, its transfer lines, its variables, where its
	/// file is, and the script's settings. It reads and writes the script file: JSON (what the
	/// editor saves: the objects with the properties their kinds mark with InspectorParams, by
	/// their JsonKey, an object held by a property written as its id; the lines; the variables)
	/// and the same in XML.
	/// </summary>
	public partial class CScriptHandle : IDisposable
	{
		private ArrayList m_ObjectList = new ArrayList();
		private ArrayList m_LineList = new ArrayList();
		private int m_MaxId;
		private int m_MaxLayer;
		private string m_LocalAddress = "";
		private string m_Name = "";
		private bool m_IsDebug;
		private bool m_IsLog;
		private string m_LastWriteUser = "";
		[NonSerialized]
		private bool m_ErrorOnOpening;

		/// <summary>The kind of the script.</summary>
		public virtual EScriptType ScriptType { get { return EScriptType.None; } }

		/// <summary>The script's objects (CObjectH).</summary>
		public ArrayList ObjectList { get { return m_ObjectList; } }
		/// <summary>The script's transfer lines (CTransferLine).</summary>
		public ArrayList LineList { get { return m_LineList; } }
		public int MaxId { get { return m_MaxId; } set { m_MaxId = value; } }
		public int MaxLayer { get { return m_MaxLayer; } set { m_MaxLayer = value; } }
		/// <summary>The script's file here; its folder is the script's name.</summary>
		public string LocalAddress { get { return m_LocalAddress; } set { m_LocalAddress = value ?? ""; if (m_LocalAddress != "") m_Name = System.IO.Path.GetFileName(LocalDirectory); } }
		/// <summary>The folder of the script's file (the script's folder).</summary>
		public string LocalDirectory { get { return m_LocalAddress == "" ? "" : System.IO.Path.GetDirectoryName(m_LocalAddress); } }
		public string Name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public bool IsDebug { get { return m_IsDebug; } set { m_IsDebug = value; } }
		public bool IsLog { get { return m_IsLog; } set { m_IsLog = value; } }
		/// <summary>Who saved the script last.</summary>
		public string LastWriteUser { get { return m_LastWriteUser; } set { m_LastWriteUser = value ?? ""; } }
		public bool ErrorOnOpening { get { return m_ErrorOnOpening; } set { m_ErrorOnOpening = value; } }

		public virtual void Dispose()
		{
			m_ObjectList.Clear();
			m_LineList.Clear();
		}

		/// <summary>The name of a script kind as the editors show it.</summary>
		public static string GetScriptTypeName(EScriptType type)
		{
			switch (type)
			{
				case EScriptType.IVR: return Lang.Get("cli.modules.admin.scripts.types.ivr", "IVR");
				case EScriptType.Talk: return Lang.Get("cli.modules.admin.scripts.types.talk", "Диалог");
				case EScriptType.SVC: return Lang.Get("cli.modules.admin.scripts.types.svc", "Служебный");
			}
			return type.ToString();
		}

		#region Object kinds

		private static readonly Hashtable s_Kinds = new Hashtable();

		static CScriptHandle()
		{
			s_Kinds[(int)EObjectH.Comment] = typeof(CObjectH_Comment);
			s_Kinds[(int)EObjectH.Start] = typeof(CObjectHStart);
			s_Kinds[(int)EObjectH.Stop] = typeof(CObjectHStop);
			s_Kinds[(int)EObjectH.Condition] = typeof(CObjectHCondition);
			s_Kinds[(int)EObjectH.Assign] = typeof(CObjectHAssign);
			s_Kinds[(int)EObjectH.RunScript] = typeof(CObjectHRunScript);
			s_Kinds[(int)EObjectH.SendEmail] = typeof(CObjectHSendEmail);
			s_Kinds[(int)EObjectH.Menu] = typeof(CObjectHMenu);
			s_Kinds[(int)EObjectH.HangUp] = typeof(CObjectHHangUp);
			s_Kinds[(int)EObjectH.HangOn] = typeof(CObjectHHangOn);
			s_Kinds[(int)EObjectH.Switch] = typeof(CObjectHSwitch);
			s_Kinds[(int)EObjectH.IVRMenu] = typeof(CObjectHMenu);
			s_Kinds[(int)EObjectH.PlayFile] = typeof(CObjectHPlayFile);
			s_Kinds[(int)EObjectH.PlayInput] = typeof(CObjectHPlayInput);
			s_Kinds[(int)EObjectH.DlgText] = typeof(CObjectHDlgText);
			s_Kinds[(int)EObjectH.DlgRadio] = typeof(CObjectHDlgRadio);
			s_Kinds[(int)EObjectH.DlgCheck] = typeof(CObjectHDlgCheck);
			s_Kinds[(int)EObjectH.DlgSimple] = typeof(CObjectHDlgSimple);
			s_Kinds[(int)EObjectH.DlgForm] = typeof(CObjectHDlgForm);
			s_Kinds[(int)EObjectH.DlgWebForm] = typeof(CObjectHDlgWebForm);
			s_Kinds[(int)EObjectH.DlgPluginForm] = typeof(CObjectHDlgPluginForm);
			s_Kinds[(int)EObjectH.VisualForm] = typeof(CObjectHVisualForm);
			s_Kinds[(int)EObjectH.DlgMenu] = typeof(CObjectHMenu);
			s_Kinds[(int)EObjectH.Plugin] = typeof(CObjectHPlugin);
			s_Kinds[(int)EObjectH.MSPlugin] = typeof(CObjectHPlugin);
			s_Kinds[(int)EObjectH.ValueGrouping] = typeof(CObjectHValueGrouping);
			s_Kinds[(int)EObjectH.MultipleAssign] = typeof(CObjectHMultipleAssign);
			s_Kinds[(int)EObjectH.Routes] = typeof(CObjectHRoutes);
			s_Kinds[(int)EObjectH.XMLQuery] = typeof(CObjectHXMLQuery);
			s_Kinds[(int)EObjectH.SaveFile] = typeof(CObjectHSaveFile);
			s_Kinds[(int)EObjectH.Record] = typeof(CObjectHRecord);
			s_Kinds[(int)EObjectH.PluginQuery] = typeof(CObjectHPluginQuery);
		}

		/// <summary>A new object of a kind (its Type2 set); null for no kind (0 and below).</summary>
		public static CObject static_GetObjectByType(int type2)
		{
			if (type2 <= 0) return null;
			Type t = s_Kinds[type2] as Type;
			if (t == null)
			{
				if (type2 < 100 && type2 != (int)EObjectH.Comment) return null;
				t = type2 == (int)EObjectH.Stop ? typeof(CObjectHStop) : typeof(CObjectHSimple);
			}
			CObjectH o = (CObjectH)Activator.CreateInstance(t);
			o.Type2 = type2;
			return o;
		}

		public CObject GetObjectByType(int type2)
		{
			return static_GetObjectByType(type2);
		}

		public CObjectH GetObjectById(int id)
		{
			foreach (CObjectH o in m_ObjectList)
				if (o.Id == id) return o;
			return null;
		}

		#endregion

		#region JSON

		/// <summary>The script as JSON values (Hashtable, ArrayList, strings, numbers), saved by user.</summary>
		public virtual object GetJson(string user)
		{
			m_LastWriteUser = user ?? "";
			Hashtable root = new Hashtable();
			root["type"] = (int)ScriptType;
			root["name"] = m_Name;
			root["debug"] = m_IsDebug;
			root["log"] = m_IsLog;
			root["user"] = m_LastWriteUser;
			root["maxid"] = m_MaxId;
			root["maxlayer"] = m_MaxLayer;

			ArrayList vars = new ArrayList();
			foreach (CVariable v in Variables)
			{
				Hashtable hv = new Hashtable();
				hv["name"] = v.Name;
				hv["type"] = (int)v.VarType;
				hv["loc"] = (int)v.VarLocation;
				vars.Add(hv);
			}
			root["variables"] = vars;

			ArrayList objs = new ArrayList();
			foreach (CObjectH o in m_ObjectList)
			{
				Hashtable ho = new Hashtable();
				ho["id"] = o.Id;
				ho["type"] = o.Type2;
				ho["name"] = o.Name;
				ho["left"] = o.Left;
				ho["top"] = o.Top;
				ho["width"] = o.Width;
				ho["height"] = o.Height;
				ho["layer"] = o.Layer;
				ho["tableid"] = o.TableId.ToString();
				Hashtable props = new Hashtable();
				foreach (PropertyInfo pi in o.GetType().GetProperties())
				{
					InspectorParams ip = GetParams(pi);
					if (ip == null || !pi.CanWrite) continue;
					props[ip.JsonKey] = ValueToJson(pi.GetValue(o, null));
				}
				ho["properties"] = props;
				objs.Add(ho);
			}
			root["objects"] = objs;

			ArrayList lines = new ArrayList();
			foreach (CTransferLine l in m_LineList)
			{
				if (l.object1 == null || l.object2 == null) continue;
				Hashtable hl = new Hashtable();
				hl["from"] = l.object1.Id;
				hl["to"] = l.object2.Id;
				hl["sense"] = l.Sense.ToString();
				hl["title"] = l.Title;
				hl["property"] = l.PropertyName;
				hl["linetype"] = (int)l.Type;
				lines.Add(hl);
			}
			root["lines"] = lines;
			return root;
		}

		/// <summary>Reads the script from JSON values as GetJson makes them (ParserJSON.Parse of a saved file).</summary>
		public virtual void ParseJson(object json)
		{
			IDictionary root = json as IDictionary;
			if (root == null) throw new FormatException("The script file holds no object.");
			m_ObjectList.Clear();
			m_LineList.Clear();
			Variables.Clear();
			m_Name = Str(root["name"]);
			m_IsDebug = Bool(root["debug"]);
			m_IsLog = Bool(root["log"]);
			m_LastWriteUser = Str(root["user"]);
			m_MaxId = Int(root["maxid"]);
			m_MaxLayer = Int(root["maxlayer"]);

			IList vars = root["variables"] as IList;
			if (vars != null)
				foreach (IDictionary hv in vars)
				{
					CVariable v = new CVariable(Str(hv["name"]), (EVarType)Int(hv["type"]));
					v.VarLocation = (EVarLoc)Int(hv["loc"]);
					Variables.Add(v);
				}

			// First the objects, then the properties (which may name objects by their ids).
			ArrayList pending = new ArrayList();
			IList objs = root["objects"] as IList;
			if (objs != null)
				foreach (IDictionary ho in objs)
				{
					CObjectH o = static_GetObjectByType(Int(ho["type"])) as CObjectH;
					if (o == null) continue;
					o.Id = Int(ho["id"]);
					o.Name = Str(ho["name"]);
					o.Left = Int(ho["left"]);
					o.Top = Int(ho["top"]);
					o.Width = Int(ho["width"]);
					o.Height = Int(ho["height"]);
					o.Layer = Int(ho["layer"]);
					Guid tableid;
					o.TableId = Guid.TryParse(Str(ho["tableid"]), out tableid) ? tableid : Guid.Empty;
					m_ObjectList.Add(o);
					m_MaxId = Math.Max(m_MaxId, o.Id);
					m_MaxLayer = Math.Max(m_MaxLayer, o.Layer);
					pending.Add(new object[] { o, ho["properties"] as IDictionary });
				}
			foreach (object[] p in pending)
			{
				CObjectH o = (CObjectH)p[0];
				IDictionary props = (IDictionary)p[1];
				if (props == null) continue;
				foreach (PropertyInfo pi in o.GetType().GetProperties())
				{
					InspectorParams ip = GetParams(pi);
					if (ip == null || !pi.CanWrite || !props.Contains(ip.JsonKey)) continue;
					pi.SetValue(o, JsonToValue(props[ip.JsonKey], pi.PropertyType, pi.GetValue(o, null)), null);
				}
			}

			IList lines = root["lines"] as IList;
			if (lines != null)
				foreach (IDictionary hl in lines)
				{
					CObjectH o1 = GetObjectById(Int(hl["from"]));
					CObjectH o2 = GetObjectById(Int(hl["to"]));
					if (o1 == null || o2 == null) continue;
					ETransferLineSense sense = ETransferLineSense.Unknown;
					try { sense = (ETransferLineSense)Enum.Parse(typeof(ETransferLineSense), Str(hl["sense"])); }
					catch (ArgumentException) { }
					CTransferLine l = new CTransferLine(o1, o2, sense, Str(hl["title"]), Str(hl["property"]));
					l.Type = (ETransferLineType)Int(hl["linetype"]);
					m_LineList.Add(l);
				}
		}

		/// <summary>Reads a script file in XML: the root element holds one "json" element with the script's JSON text.</summary>
		public virtual void ReadFromXml(XmlTextReader reader)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(reader);
			XmlNode node = doc.DocumentElement == null ? null : doc.DocumentElement.SelectSingleNode("json");
			if (node == null) throw new FormatException("The script file holds no script.");
			ParseJson(ParserJSON.Parse(node.InnerText));
		}

		private static InspectorParams GetParams(PropertyInfo pi)
		{
			object[] attrs = pi.GetCustomAttributes(typeof(InspectorParams), true);
			return attrs.Length == 0 ? null : (InspectorParams)attrs[0];
		}

		/// <summary>
		/// A value as JSON: an object of the script as its id; a variable as its name; an enum, a number, a string, a date as
		/// themselves; a list item by item; any other (serialisable) value as a table of its public
		/// read-write properties with its type's name.
		/// </summary>
		private object ValueToJson(object v)
		{
			if (v == null) return null;
			if (v is CObject) return ((CObject)v).Id;
			if (v is CVariable) return ((CVariable)v).Name;
			if (v is string || v is bool || v is int || v is long || v is double || v is decimal) return v;
			if (v is float) return (double)(float)v;
			if (v is Enum) return v.ToString();
			if (v is DateTime) return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture);
			if (v is Guid) return v.ToString();
			if (v is System.Drawing.Color) return ((System.Drawing.Color)v).ToArgb();
			if (v is IList)
			{
				ArrayList l = new ArrayList();
				foreach (object i in (IList)v) l.Add(ValueToJson(i));
				return l;
			}
			Hashtable h = new Hashtable();
			h["$type"] = v.GetType().FullName;
			foreach (PropertyInfo pi in v.GetType().GetProperties())
			{
				if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0) continue;
				h[pi.Name] = ValueToJson(pi.GetValue(v, null));
			}
			return h;
		}

		private object JsonToValue(object j, Type t, object current)
		{
			if (j == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(CObject).IsAssignableFrom(t)) return GetObjectById(Int(j));
			if (t == typeof(CVariable))
			{
				// A variable is named; it is the script's own of that name.
				foreach (CVariable cv in Variables)
					if (cv.Name == Str(j)) return cv;
				return new CVariable(Str(j), EVarType.String);
			}
			if (t == typeof(string)) return Str(j);
			if (t == typeof(bool)) return Bool(j);
			if (t == typeof(int)) return Int(j);
			if (t == typeof(long)) return Convert.ToInt64(j, CultureInfo.InvariantCulture);
			if (t == typeof(double)) return Convert.ToDouble(j, CultureInfo.InvariantCulture);
			if (t == typeof(float)) return Convert.ToSingle(j, CultureInfo.InvariantCulture);
			if (t == typeof(decimal)) return Convert.ToDecimal(j, CultureInfo.InvariantCulture);
			if (t.IsEnum) return Enum.Parse(t, Str(j));
			if (t == typeof(DateTime)) return DateTime.Parse(Str(j), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (t == typeof(Guid)) return new Guid(Str(j));
			if (t == typeof(System.Drawing.Color)) return System.Drawing.Color.FromArgb(Int(j));
			if (t == typeof(object))
			{
				if (j is IDictionary) t = FindType(Str(((IDictionary)j)["$type"])) ?? typeof(Hashtable);
				else if (j is IList) t = typeof(ArrayList);
				else return j;
			}
			if (j is IList)
			{
				IList list = (current as IList) ?? (IList)Activator.CreateInstance(t);
				list.Clear();
				foreach (object i in (IList)j)
				{
					Type it = typeof(object);
					if (t.IsGenericType) it = t.GetGenericArguments()[0];
					list.Add(JsonToValue(i, it, null));
				}
				return list;
			}
			IDictionary h = j as IDictionary;
			if (h == null) return current;
			Type real = FindType(Str(h["$type"]));
			if (real != null && t.IsAssignableFrom(real)) t = real;
			object v = (current != null && current.GetType() == t) ? current : Activator.CreateInstance(t, true);
			foreach (PropertyInfo pi in t.GetProperties())
			{
				if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0 || !h.Contains(pi.Name)) continue;
				pi.SetValue(v, JsonToValue(h[pi.Name], pi.PropertyType, pi.GetValue(v, null)), null);
			}
			return v;
		}

		private static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type t = typeof(CScriptHandle).Assembly.GetType(name);
			if (t != null) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(name);
				if (t != null) return t;
			}
			return null;
		}

		private static string Str(object o)
		{
			return o == null ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		private static int Int(object o)
		{
			if (o == null) return 0;
			if (o is string)
			{
				int i;
				return int.TryParse((string)o, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
			}
			return Convert.ToInt32(o, CultureInfo.InvariantCulture);
		}

		private static bool Bool(object o)
		{
			if (o is bool) return (bool)o;
			return o != null && Str(o).ToLower() == "true";
		}

		#endregion
	}

	/// <summary>The name the script editor's files give a script of their own kind.</summary>
	public class CScript : CScriptHandle
	{
	}
}

namespace lanvaria.Service.ScriptLogicSpace.IVR
{
	/// <summary>An IVR (voice menu) script.</summary>
	public class CIVRScript : CScript
	{
		public override EScriptType ScriptType { get { return EScriptType.IVR; } }
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk
{
	/// <summary>A talk (operator dialogue) script.</summary>
	public class CTalkScript : CScript
	{
		public override EScriptType ScriptType { get { return EScriptType.Talk; } }
	}
}

namespace lanvaria.Service.ScriptLogicSpace.SVC
{
	/// <summary>A service script.</summary>
	public class CSVCScript : CScript
	{
		public override EScriptType ScriptType { get { return EScriptType.SVC; } }
	}
}
