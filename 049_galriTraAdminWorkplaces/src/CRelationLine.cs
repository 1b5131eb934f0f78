using System;
using System.Drawing;
using System.Xml;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
	/// <summary>
	/// Связующая линия в схеме, соединяющая объекты
	/// </summary>	
	[Serializable]
	public class CRelationLine
	{
		//этаж начала линии
		private int m_Layer1;
		public int Layer1
		{
			get { return m_Layer1; }
			set { m_Layer1 = value; }
		}

		//этаж конца линии
		private int m_Layer2;
		public int Layer2
		{
			get { return m_Layer2; }
			set { m_Layer2 = value; }
		}

		//тип связи
		private ERelationType m_Type;
		public ERelationType Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		//графический тип
		private EGraphicType m_GraphicType;
		public EGraphicType GraphicType
		{
			get { return m_GraphicType; }
			set { m_GraphicType = value; }
		}

		//заголовок
		private string m_Title = "";
		public string Title
		{
			get { return m_Title; }
			set { m_Title = value; }
		}

		//начальный объект
		private CObjectWP m_Object1;
		public CObjectWP Object1
		{
			get { return m_Object1; }
			set { m_Object1 = value; }
		}

		//конечный объект
		private CObjectWP m_Object2;
		public CObjectWP Object2
		{
			get { return m_Object2; }
			set { m_Object2 = value; }
		}

		//координаты точек
		private System.Collections.ArrayList m_Points;
		public System.Collections.ArrayList Points
		{
			get { return m_Points; }
			set { m_Points = value; }
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public CRelationLine()
		{
			// Lines made with this constructor have no end objects; WriteToXml dereferences
			// Object1 and Object2, so both must be set before saving.
			m_Layer1 = 0;
			m_Layer2 = 0;
			m_Object1 = null;
			m_Object2 = null;
			m_Title = "";
			m_Type = ERelationType.rtypeTCP;
			// Capacity only; the list starts empty and InSelectionInterval reads index 0, so at
			// least one point must be added before hit-testing intervals.
			m_Points = new System.Collections.ArrayList(5);
			m_GraphicType = EGraphicType.gtStraight;
		}

		public CRelationLine(ERelationType type, CObjectWP obj1, CObjectWP obj2)
		{
			m_Layer1 = obj1.Layer;
			m_Layer2 = obj2.Layer;
			m_Object1 = obj1;
			m_Object2 = obj2;
			m_Title = "";
			m_Type = type;
			this.Points = new System.Collections.ArrayList(5);
			m_GraphicType = EGraphicType.gtStraight;
		}

		/// <summary>
		/// Запись объекта в Xml
		/// </summary>
		/// <param name="writer">Писатель.</param>
		/// <param name="RL">Объект для записи</param>
		public static void WriteToXml(XmlTextWriter writer, double version, CRelationLine RL)
		{
			writer.WriteStartElement("RelationLine");
			writer.WriteAttributeString("Layer1", RL.Layer1.ToString());
			writer.WriteAttributeString("Layer2", RL.Layer2.ToString());
			writer.WriteElementString("Type", ((int)RL.Type).ToString());
			// The title is written with a leading underscore so an empty title still yields a text
			// node; ReadFromXml strips the first character back off.
			writer.WriteElementString("Title", "_" + RL.Title);
			writer.WriteElementString("StartObject", RL.Object1.Id.ToString());
			writer.WriteElementString("EndObject", RL.Object2.Id.ToString());
			writer.WriteElementString("GraphicType", ((int)RL.GraphicType).ToString());
			writer.WriteStartElement("Points");
			writer.WriteAttributeString("Quantity", RL.Points.Count.ToString());
			for (int i = 0; i < RL.Points.Count; i++)
			{
				// Points holds boxed System.Drawing.Point values; anything else in the list throws
				// here.
				Point pt = (Point)RL.Points[i];
				writer.WriteStartElement("Point" + i.ToString());
				writer.WriteAttributeString("X", pt.X.ToString());
				writer.WriteAttributeString("Y", pt.Y.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Метод загрузки из Xml.
		/// </summary>
		/// <param name="reader">Читатель.</param>
		public static void ReadFromXml(XmlTextReader reader, double version, CRelationLine RL, CScript script)
		{
			/*
			 * Этот метод вызывается, когда текущей позицией читателя
			 * является в нода Relation - на Line1
			 */
			reader.Read(); //перешли на Line1
			// Attributes are read by position, not by name: Layer1 must be written before Layer2,
			// as WriteToXml does.
			reader.MoveToNextAttribute();
			RL.Layer1 = int.Parse(reader.Value);
			reader.MoveToNextAttribute();
			RL.Layer2 = int.Parse(reader.Value);
			// Each Read steps over exactly one node, so this relies on whitespace being skipped by
			// the caller's reader and on the element order written by WriteToXml.
			reader.Read(); //перешли на line2
			reader.Read(); //перешли на Type
			RL.Type = (ERelationType)int.Parse(reader.Value);
			reader.Read();

			reader.Read();
			reader.Read();
			RL.Title = reader.Value;
			// Drops the underscore prefix added on write, e.g. "_Hall" becomes "Hall" and "_"
			// becomes an empty title.
			RL.Title = RL.Title.Substring(1, RL.Title.Length - 1);

			reader.Read();
			// This returns an object carrying only the id; the caller later replaces it with the
			// real object via FindObjectById.
			RL.Object1 = CObjectWP.ReadObjectCodeFromXml(reader, version);
			RL.Object2 = CObjectWP.ReadObjectCodeFromXml(reader, version);
			reader.Read();
			reader.Read();
			RL.GraphicType = (EGraphicType)int.Parse(reader.Value);
			reader.Read();

			//читаем точки
			reader.Read(); //переходим на Points
			bool pointsEmpty = reader.IsEmptyElement;
			reader.MoveToNextAttribute();
			// The point count comes from the Quantity attribute, so the loop reads exactly that
			// many Point elements; a wrong count desynchronises the rest of the file.
			int Points_quant = int.Parse(reader.Value);
			for (int i = 0; i < Points_quant; i++)
			{
				reader.Read(); //переходим на Point
				Point pt = new Point(0, 0);
				reader.MoveToNextAttribute();
				pt.X = int.Parse(reader.Value);
				reader.MoveToNextAttribute();
				pt.Y = int.Parse(reader.Value);
				// Points are appended, so RL should come in with an empty list, as the default
				// constructor gives.
				RL.Points.Add(pt);
			}
			if (!pointsEmpty)
				reader.Read(); //на endelement Points
			reader.Read(); //на endelement relation
		}

		/// <summary>
		/// Определить - попали ли мы на точку, выполняется последовательно, пока не найдется объект, на который попали
		/// </summary>
		/// <param name="offsetx">Отступ по оси x.</param>
		/// <param name="offsety">Отступ по оси y.</param>
		/// <param name="x">Координаты x.</param>
		/// <param name="y">Координаты y.</param>
		/// <returns>В случае попадания возвращяется индекс точки, иначе - -1.</returns>
		public int InSelectionPoint(int offsetx, int offsety, int x, int y)
		{
			for (int i = 0; i < m_Points.Count; i++)
			{
				Point pt = (Point)this.m_Points[i];
				// Uses a square hit box of half-size m_PointRadius around each point, not a
				// circle; the first matching point in list order wins. The offset arguments are
				// not used.
				if (Math.Abs(pt.X - x) <= StaticWP.m_PointRadius
					&& Math.Abs(pt.Y - y) <= StaticWP.m_PointRadius)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Определить - попали ли мы на промежуток между двумя опорными точками, выполняется
		/// последовательно, пока не найдется объект, на который попали
		/// </summary>
		/// <param name="offsetx">Отступ по оси x.</param>
		/// <param name="offsety">Отступ по оси y.</param>
		/// <param name="x">Координаты x.</param>
		/// <param name="y">Координаты y.</param>
		/// <returns></returns>
		public int InSelectionInterval(int offsetx, int offsety, int x, int y)
		{
			Point pt1 = (Point)this.m_Points[0];
			for (int i = 1; i < this.m_Points.Count; i++)
			{
				Point pt2 = (Point)this.m_Points[i];
				int x1 = pt1.X;
				int y1 = pt1.Y;
				int x2 = pt2.X;
				int y2 = pt2.Y;
				// Squared length of the segment; for two equal consecutive points it is 0 and both
				// res and t below divide by zero.
				double d = (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
				double r = Math.Sqrt(d);
				//версия с векторным произведением
				double res = ((y - y2) * (x1 - x2) - (x - x2) * (y1 - y2)) / r;
				// Projection parameter along the segment from pt2 (t = 0) to pt1 (t = 1); |t -
				// 0.5| < 0.5 keeps only clicks strictly between the ends. E.g. pt2 = (0,0), pt1 =
				// (10,0), click (4,1): t = 0.4, res = 1, a hit.
				double t = ((x - x2) * (x1 - x2) + (y - y2) * (y1 - y2)) / d;
				if (Math.Abs(res) < 3 && Math.Abs(t - 0.5) < 0.5)
				{
					// Returns the index of the segment's first point, so segment 0 joins points 0
					// and 1.
					return i - 1;
				}
				pt1 = pt2;
			}
			return -1;
		}

		/// <summary>
		/// Вычислить точку нового опорного пункта с учетом огибающих контуров 
		/// объектов и заданной глубины цепляемости
		/// </summary>
		/// <param name="pt">В качестве параметра передается координата, изначально сгенерированная по положению мыши в методе curved.</param>
		/// <param name="attachdepth">Глубина поиска.</param>
		/// <returns>Если найдена точка, пригодная к сдвигу, функция возвращает true, и записывает в
		///  pt возвращаемую точку, иначе - false, и pt остается неизменной</returns>
		public bool AttachToPoint(ref Point pt, int attachdepth)
		{
			// The first and last points are skipped, so only inner bend points attract; a line
			// with two or fewer points never attaches.
			for (int i = 1; i < this.m_Points.Count - 1; i++)
			{
				Point pt2 = (Point)this.m_Points[i];
				int x2 = pt2.X - pt.X;
				int y2 = pt2.Y - pt.Y;
				// Squared comparison avoids Sqrt: with attachdepth 5, an offset of (3,4) gives 25,
				// not below 25, so it does not attach.
				if (x2 * x2 + y2 * y2 < attachdepth * attachdepth)
				{
					pt = pt2;
					return true;
				}
			}
			return false;
		}
	}
}
