/*
 * Represents a connection line between two plan objects. It holds both endpoints with their
 * layers, a relation type, a graphic style, a title and a list of bend points. The static
 * WriteToXml and ReadFromXml store a line as a RelationLine element; the endpoints are written as
 * ids and read back through CObjectWP.ReadObjectCodeFromXml. InSelectionPoint and
 * InSelectionInterval test a cursor position against the points and the segments between them.
 * AttachToPoint snaps a point onto a nearby interior bend point.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
	[Serializable]
	public class CRelationLine
	{
		private int m_Layer1;

		private int m_Layer2;

		private ERelationType m_Type;

		private EGraphicType m_GraphicType;

		private CObjectWP m_Object1;

		private CObjectWP m_Object2;

		private ArrayList m_Points;

		private string m_Title = "";

		public int Layer1
		{
			get
			{
				return m_Layer1;
			}
			set
			{
				m_Layer1 = value;
			}
		}

		public int Layer2
		{
			get
			{
				return m_Layer2;
			}
			set
			{
				m_Layer2 = value;
			}
		}

		public ERelationType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}

		public EGraphicType GraphicType
		{
			get
			{
				return m_GraphicType;
			}
			set
			{
				m_GraphicType = value;
			}
		}

		public string Title
		{
			get
			{
				return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		public CObjectWP Object1
		{
			get
			{
				return m_Object1;
			}
			set
			{
				m_Object1 = value;
			}
		}

		public CObjectWP Object2
		{
			get
			{
				return m_Object2;
			}
			set
			{
				m_Object2 = value;
			}
		}

		public ArrayList Points
		{
			get
			{
				return m_Points;
			}
			set
			{
				m_Points = value;
			}
		}

		public CRelationLine()
		{
			m_Layer1 = 0;
			m_Layer2 = 0;
			m_Object1 = null;
			m_Object2 = null;
			m_Title = "";
			m_Type = ERelationType.rtypeTCP;
			m_Points = new ArrayList(5);
			m_GraphicType = EGraphicType.gtStraight;
		}

		/// <summary>
		/// The layers are taken from the two objects at creation, so obj1 and obj2 must not be
		/// null.
		/// </summary>
		public CRelationLine(ERelationType type, CObjectWP obj1, CObjectWP obj2)
		{
			m_Layer1 = obj1.Layer;
			m_Layer2 = obj2.Layer;
			m_Object1 = obj1;
			m_Object2 = obj2;
			m_Title = "";
			m_Type = type;
			Points = new ArrayList(5);
			m_GraphicType = EGraphicType.gtStraight;
		}

		public static void WriteToXml(XmlTextWriter writer, double version, CRelationLine RL)
		{
			writer.WriteStartElement("RelationLine");
			writer.WriteAttributeString("Layer1", RL.Layer1.ToString());
			writer.WriteAttributeString("Layer2", RL.Layer2.ToString());
			writer.WriteElementString("Type", ((int)RL.Type).ToString());
			// The title is prefixed with an underscore; ReadFromXml drops the first character to
			// restore it.
			writer.WriteElementString("Title", "_" + RL.Title);
			writer.WriteElementString("StartObject", RL.Object1.Id.ToString());
			writer.WriteElementString("EndObject", RL.Object2.Id.ToString());
			writer.WriteElementString("GraphicType", ((int)RL.GraphicType).ToString());
			writer.WriteStartElement("Points");
			writer.WriteAttributeString("Quantity", RL.Points.Count.ToString());
			for (int i = 0; i < RL.Points.Count; i++)
			{
				Point point = (Point)RL.Points[i];
				writer.WriteStartElement("Point" + i.ToString());
				writer.WriteAttributeString("X", point.X.ToString());
				writer.WriteAttributeString("Y", point.Y.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public static void ReadFromXml(XmlTextReader reader, double version, CRelationLine RL, CScript script)
		{
			reader.Read();
			// Layer1 and Layer2 are read as the first and second attributes by position, so their
			// order on the element must match WriteToXml.
			reader.MoveToNextAttribute();
			RL.Layer1 = int.Parse(reader.Value);
			reader.MoveToNextAttribute();
			RL.Layer2 = int.Parse(reader.Value);
			reader.Read();
			reader.Read();
			RL.Type = (ERelationType)int.Parse(reader.Value);
			// These reads pass the Type end tag and the Title start tag and land on the title
			// text.
			reader.Read();
			reader.Read();
			reader.Read();
			RL.Title = reader.Value;
			RL.Title = RL.Title.Substring(1, RL.Title.Length - 1);
			reader.Read();
			RL.Object1 = CObjectWP.ReadObjectCodeFromXml(reader, version);
			RL.Object2 = CObjectWP.ReadObjectCodeFromXml(reader, version);
			reader.Read();
			reader.Read();
			RL.GraphicType = (EGraphicType)int.Parse(reader.Value);
			reader.Read();
			reader.Read();
			// An empty Points element has no end tag, so the read that skips it after the loop is
			// made only when the element had content.
			bool pointsEmpty = reader.IsEmptyElement;
			reader.MoveToNextAttribute();
			int num = int.Parse(reader.Value);
			for (int i = 0; i < num; i++)
			{
				// Each Point element carries only attributes and is written self-closing, so a
				// single read reaches the next one.
				reader.Read();
				Point item = new Point(0, 0);
				reader.MoveToNextAttribute();
				item.X = int.Parse(reader.Value);
				reader.MoveToNextAttribute();
				item.Y = int.Parse(reader.Value);
				RL.Points.Add(item);
			}
			if (!pointsEmpty)
				reader.Read();
			reader.Read();
		}

		/// <summary>
		/// Returns the index of the first point within m_PointRadius of (x, y) on both axes, which
		/// is a square test. With a radius of 4, a point at (10,10) and a click at (13,6), the
		/// differences are 3 and 4, so that index is returned.
		/// </summary>
		public int InSelectionPoint(int offsetx, int offsety, int x, int y)
		{
			for (int i = 0; i < m_Points.Count; i++)
			{
				Point point = (Point)m_Points[i];
				if (Math.Abs(point.X - x) <= StaticWP.m_PointRadius && Math.Abs(point.Y - y) <= StaticWP.m_PointRadius)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// For each segment, distance is the perpendicular distance from (x, y) to the segment's
		/// line. Projection places the foot of that perpendicular along the segment: 0 at the end
		/// point and 1 at the start. A hit needs a distance under 3 and a projection strictly
		/// between 0 and 1. The result is the index of the segment's first point. m_Points must
		/// hold at least one point.
		/// </summary>
		public int InSelectionInterval(int offsetx, int offsety, int x, int y)
		{
			Point segmentStart = (Point)m_Points[0];
			for (int i = 1; i < m_Points.Count; i++)
			{
				Point segmentEnd = (Point)m_Points[i];
				int startX = segmentStart.X;
				int startY = segmentStart.Y;
				int endX = segmentEnd.X;
				int endY = segmentEnd.Y;
				// A segment whose two ends are equal makes lengthSquared zero and the division give
				// NaN, so that segment never matches.
				double lengthSquared = (startX - endX) * (startX - endX) + (startY - endY) * (startY - endY);
				double length = Math.Sqrt(lengthSquared);
				// For start (0,0), end (10,0) and click (5,2): distance = (2*(-10) - (-5)*0)/10 =
				// -2 and projection = ((-5)*(-10))/100 = 0.5, so segment 0 is hit.
				double distance = ((y - endY) * (startX - endX) - (x - endX) * (startY - endY)) / length;
				double projection = ((x - endX) * (startX - endX) + (y - endY) * (startY - endY)) / lengthSquared;
				if (Math.Abs(distance) < 3.0 && Math.Abs(projection - 0.5) < 0.5)
				{
					return i - 1;
				}
				segmentStart = segmentEnd;
			}
			return -1;
		}

		/// <summary>
		/// Only interior points are checked, so the first and last are never snap targets. The
		/// squared distance must be strictly below attachdepth squared. With attachdepth 5, an
		/// offset of 3 across and 4 down gives 25, which is not below 25, so no snap happens. On a
		/// match, pt is moved onto that point.
		/// </summary>
		public bool AttachToPoint(ref Point pt, int attachdepth)
		{
			for (int i = 1; i < m_Points.Count - 1; i++)
			{
				Point point = (Point)m_Points[i];
				int num = point.X - pt.X;
				int num2 = point.Y - pt.Y;
				int num3 = num * num + num2 * num2;
				if (num3 < attachdepth * attachdepth)
				{
					pt = point;
					return true;
				}
			}
			return false;
		}
	}
}
