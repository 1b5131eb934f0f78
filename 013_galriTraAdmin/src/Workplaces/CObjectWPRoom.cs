/*
 * Models a room on the workplace plan: a CObjectWP with a fill colour, a collection of contained
 * objects and a ParentRegion reference. Serialization writes the colour as an ARGB integer and the
 * object list under "Objects" after the base fields, and reading must take them back in that
 * order. UpdateRelationObjects then swaps each stored object for the script's object with the same
 * id and drops any entry it cannot find. ParentRegion is neither written nor read here.
 */
using System;
using System.Drawing;
using System.Xml;

namespace galriTra.Admin.Workplaces
{
	[Serializable]
	public class CObjectWPRoom : CObjectWP
	{
		private Color m_BackColor;

		private CObjectWPRegion m_ParentRegion;

		private ObjectWPItemCollection m_ObjectColl;

		public Color BackColor
		{
			get
			{
				return m_BackColor;
			}
			set
			{
				m_BackColor = value;
			}
		}

		public CObjectWPRegion ParentRegion
		{
			get
			{
				return m_ParentRegion;
			}
			set
			{
				m_ParentRegion = value;
			}
		}

		public ObjectWPItemCollection ObjectColl
		{
			get
			{
				return m_ObjectColl;
			}
			set
			{
				m_ObjectColl = value;
			}
		}

		public CObjectWPRoom()
		{
			m_Type = EObjectWPType.wptypeRoom;
			m_ObjectColl = new ObjectWPItemCollection();
			m_BackColor = StaticWP.m_ColorRoomDefault;
		}

		public CObjectWPRoom(int id, string name, int top, int left, int layer)
			: base(id, name, top, left, layer)
		{
			m_Type = EObjectWPType.wptypeRoom;
			m_ObjectColl = new ObjectWPItemCollection();
			m_BackColor = StaticWP.m_ColorRoomDefault;
		}

		/// <summary>
		/// The copy gets the base fields and the colour, and its object list is emptied rather than
		/// filled, so it starts with no contained objects.
		/// </summary>
		public void CopyTo(ref CObjectWPRoom obj)
		{
			CObjectWP obj2 = obj;
			base.CopyTo(ref obj2);
			obj.BackColor = m_BackColor;
			obj.ObjectColl.Clear();
		}

		public override void WriteToXml(XmlTextWriter writer, double version)
		{
			base.WriteToXml(writer, version);
			writer.WriteElementString("Color", m_BackColor.ToArgb().ToString());
			ObjectWPItemCollection.WriteToXml(writer, m_ObjectColl, "Objects");
			writer.WriteEndElement();
		}

		/// <summary>
		/// Mirrors WriteToXml: two reads reach the colour text and one steps off it. The collection
		/// reader then consumes the Objects block, and a last read advances once more.
		/// </summary>
		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			reader.Read();
			reader.Read();
			m_BackColor = Color.FromArgb(int.Parse(reader.Value));
			reader.Read();
			m_ObjectColl = ObjectWPItemCollection.ReadFromXml(reader, version);
			reader.Read();
		}

		public override void UpdateRelationObjects(CWPScript script)
		{
			base.UpdateRelationObjects(script);
			// A missing object is removed and i is stepped back, so the next entry, now at index
			// i, is still checked. Null entries stay in place.
			for (int i = 0; i < m_ObjectColl.Count; i++)
			{
				if (m_ObjectColl[i] != null)
				{
					CObjectWP cObjectWP = script.FindObjectById(m_ObjectColl[i].Id);
					if (cObjectWP != null)
					{
						m_ObjectColl[i] = cObjectWP;
					}
					else
					{
						m_ObjectColl.RemoveAt(i);
						i--;
					}
				}
			}
		}

		/// <summary>
		/// True only when the collection has no entries; null entries still count toward Count.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return m_ObjectColl.Count == 0;
			}
		}
	}
}
