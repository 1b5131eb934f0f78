/*
 * Models a region on the workplace plan: a CObjectWP with a fill colour and a collection of room
 * objects. WriteToXml and ReadFromXml add the colour and then the room list after the base fields,
 * in that same order. WriteToXml ends with WriteEndElement, which closes an element that was
 * opened before its own writes. After loading, UpdateRelationObjects replaces each stored room
 * entry with the object the script finds under the same id.
 */
using System;
using System.Drawing;
using System.Xml;

namespace galriTra.Admin.Workplaces
{
	[Serializable]
	public class CObjectWPRegion : CObjectWP
	{
		private Color m_BackColor;

		private ObjectWPItemCollection m_RoomColl;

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

		public ObjectWPItemCollection RoomColl
		{
			get
			{
				return m_RoomColl;
			}
			set
			{
				m_RoomColl = value;
			}
		}

		public CObjectWPRegion()
		{
			m_Type = EObjectWPType.wptypeRegion;
			m_BackColor = StaticWP.m_ColorRegionDefault;
			m_RoomColl = new ObjectWPItemCollection();
		}

		public CObjectWPRegion(int id, string name, int top, int left, int layer)
			: base(id, name, top, left, layer)
		{
			m_Type = EObjectWPType.wptypeRegion;
			m_BackColor = StaticWP.m_ColorRegionDefault;
			m_RoomColl = new ObjectWPItemCollection();
		}

		/// <summary>
		/// Only the base fields and the colour are copied; the target's room collection is left as
		/// it was.
		/// </summary>
		public void CopyTo(ref CObjectWPRegion obj)
		{
			CObjectWP obj2 = obj;
			base.CopyTo(ref obj2);
			obj.BackColor = m_BackColor;
		}

		public override void WriteToXml(XmlTextWriter writer, double version)
		{
			base.WriteToXml(writer, version);
			// The colour is stored as its signed ARGB integer, so opaque white is written as -1.
			writer.WriteElementString("Color", m_BackColor.ToArgb().ToString());
			ObjectWPItemCollection.WriteToXml(writer, m_RoomColl, "RoomObjects");
			writer.WriteEndElement();
		}

		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			// Two reads reach the text inside Color so it can be parsed, and the read after
			// parsing steps off it before the collection reader takes over.
			reader.Read();
			reader.Read();
			m_BackColor = Color.FromArgb(int.Parse(reader.Value));
			reader.Read();
			m_RoomColl = ObjectWPItemCollection.ReadFromXml(reader, version);
			reader.Read();
		}

		public override void UpdateRelationObjects(CWPScript script)
		{
			base.UpdateRelationObjects(script);
			// An entry with no match is removed and i is decremented, so the entry that shifts
			// into slot i is not skipped. Null entries are kept. With three entries and the second
			// unmatched, i runs 0, 1, then drops back to 1 for the former third.
			for (int i = 0; i < m_RoomColl.Count; i++)
			{
				if (m_RoomColl[i] != null)
				{
					CObjectWP cObjectWP = script.FindObjectById(m_RoomColl[i].Id);
					if (cObjectWP != null)
					{
						m_RoomColl[i] = cObjectWP;
					}
					else
					{
						m_RoomColl.RemoveAt(i);
						i--;
					}
				}
			}
		}
	}
}
