using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace galriTra.Admin.Workplaces
{
	#region Типы рабочих мест

	///<summary>
	///Тип объекта на панели рабочих мест 
	///</summary>
	///
	public enum EObjectWPPanelType
	{
		///<summary>
		///Выбор объекта
		///</summary>
		pt_Select = 1,
		///<summary>
		///Обычная линия
		///</summary>
		ptGeneralLine = 5,
		///<summary>
		///Линия - виртуальный порт
		///</summary>
		ptVirtualLine = 6,
		///<summary>
		///Линия - TCP/IP порт
		///</summary>
		ptTCPLine = 7,
		///<summary>
		///Линия - FXS порт
		///</summary>
		ptFXSLine = 8,
		///<summary>
		///Линия - USB порт
		///</summary>
		ptUSBLine = 9,
		///<summary>
		///Логическая сопряженность
		///</summary>
		ptLogicLine = 10,
		///<summary>
		///Регион (подразделение)
		///</summary>
		ptRegion = 50,
		///<summary>
		///Комната
		///</summary>
		ptRoom = 60,
		///<summary>
		///Сервер
		///</summary>
		ptServer = 100,
		///<summary>
		///SIP шлюз
		///</summary>
		ptSipGate = 200,
		///<summary>
		///Компьютера с приложениями
		///</summary>
		ptComputer = 300,
		///<summary>
		///Аналоговый телефон
		///</summary>
		ptAnalogPhone = 400,
		///<summary>
		///Телефон USB
		///</summary>
		ptUSBPhone = 500,
		///<summary>
		///IP телефон
		///</summary>
		ptIpPhone = 600,
		///<summary>
		///Виртуальный телефон
		///</summary>
		ptVirtualPhone = 700
	}

	///<summary>
	///Тип объекта рабочего места
	///</summary>
	public enum EObjectWPType
	{
		///<summary>
		///Не определен
		///</summary>
		wptypeNone = 0,
		///<summary>
		///Регион (подразделение)
		///</summary>
		wptypeRegion = 50,
		///<summary>
		///Комната
		///</summary>
		wptypeRoom = 60,
		///<summary>
		///Сервер
		///</summary>
		wptypeServer = 100,
		///<summary>
		///SIP шлюз
		///</summary>
		wptypeSipGate = 200,
		///<summary>
		///Компьютер с приложениями
		///</summary>
		wptypeComputer = 300,
		///<summary>
		///Аналоговый телефон
		///</summary>
		wptypeAnalogPhone = 400,
		///<summary>
		///Телефон USB
		///</summary>
		wptypeUSBPhone = 500,
		///<summary>
		///IP телефон
		///</summary>
		wptypeIpPhone = 600,
		///<summary>
		///Виртуальный телефон
		///</summary>
		wptypeVirtualPhone = 700
	}

	///<summary>
	///Тип объекта рабочего места (используется до версии 81222)
	///</summary>
	public enum EObjectWPTypeOld
	{
		///<summary>
		///Регион (подразделение)
		///</summary>
		wptypeRegion = 1,
		///<summary>
		///Комната
		///</summary>
		wptypeRoom = 2,
		///<summary>
		///Сервер
		///</summary>
		wptypeServer = 3,
		///<summary>
		///Компьютер с приложениями
		///</summary>
		wptypeComputer = 4,
		///<summary>
		///Аналоговый телефон
		///</summary>
		wptypeAnalogPhone = 5,
		///<summary>
		///Телефон USB
		///</summary>
		wptypeUSBPhone = 6,
		///<summary>
		///IP телефон
		///</summary>
		wptypeIpPhone = 11,
		///<summary>
		///SIP шлюз
		///</summary>
		wptypeSipGate = 12
	}

	///<summary>
	///Тип соединительной линии
	///</summary>
	public enum ERelationType
	{
		///<summary>
		///Обычная линия
		///</summary>
		rtypeGeneral = 5,
		///<summary>
		///Линия - виртуальный порт
		///</summary>
		rtypeVirtual = 6,
		///<summary>
		///Линия - TCP/IP порт
		///</summary>
		rtypeTCP = 7,
		///<summary>
		///Линия - FXS порт
		///</summary>
		rtypeFXS = 8,
		///<summary>
		///Линия - USB порт
		///</summary>
		rtypeUSB = 9,
		///<summary>
		///Логическая сопряженность
		///</summary>
		rtypeLogic = 10,
	}

	///<summary>
	///Способ передачи DTMF в трунке
	///</summary>
	public enum ESipStreamDtmfType
	{
		///<summary>
		///RFC 2833
		///</summary>
		RFC2833 = 0,
		///<summary>
		///SIP INFO
		///</summary>
		SipInfo = 1,
		///<summary>
		///В голосовом канале
		///</summary>
		InBandAudio = 2
	}
	#endregion

	#region Коллекции и контейнеры

	///<summary>
	///Коллекция соединительных линий
	///</summary>
	///
	[Serializable]
	public class RelationLineItemCollection : IList, ICollection, IEnumerable
	{
		/// <summary>
		/// This is an untyped store. The typed members and the IList members keep it limited to
		/// non-null CRelationLine items.
		/// </summary>
		ArrayList list;

		///<summary>
		///Конструктор
		///</summary>
		///
		public RelationLineItemCollection()
		{
			// The initial capacity of 100 only reserves space. Count starts at 0.
			list = new ArrayList(100);
		}

		///<summary>
		///Добавляет элемент в коллекцию
		///</summary>
		///
		public int Add(CRelationLine value)
		{
			if (value == null)
				throw new ArgumentNullException();
			return list.Add(value);
		}
		///<summary>
		///Вставляет элемент в коллекцию 
		///</summary>
		///
		public void Insert(int index, CRelationLine value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Insert(index, value);
		}
		///<summary>
		///Удаляет элемент из коллекции 
		///</summary>
		///
		public void Remove(CRelationLine value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Remove(value);
		}
		///<summary>
		///Удаляет элемент из коллекции по индексу
		///</summary>
		///
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		///<summary>
		///Определяет содержит ли коллекция указанный элемент
		///</summary>
		///
		public bool Contains(CRelationLine value)
		{
			if (value == null)
				return false;
			return list.Contains(value);
		}

		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="o">Объект для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///
		public int GetIndexByObject(CObjectWP o, int startindex)
		{
			// The search starts at startindex, so callers can find every line touching an object
			// by passing the previous result plus one. The result is -1 when none is left.
			for (int i = startindex; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				if ((item.Object2 == o) || (item.Object1 == o))
					return i;
			}
			return -1;
		}
		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="id">Идентификатор объекта для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///
		public int GetIndexByObjectId(int id, int startindex)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				// Both ends must be non-null. A line with a missing Object1 or Object2 throws
				// NullReferenceException here.
				if ((item.Object1.Id == id) || (item.Object2.Id == id))
					return i;
			}
			return -1;
		}

		///<summary>
		///Определяет местоположение элемента коллекции с указанным типом и указанным объектом
		///</summary>
		///<param name="o">Объект для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///<param name="type">Тип соединительной линии</param>
		///
		public int GetIndexByObject(CObjectWP o, int startindex, ERelationType type)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				// The object is matched by reference at either end, so the direction of the line
				// does not matter.
				if ((item.Object2 == o) ||
					(item.Object1 == o))
					if (item.Type == type)
						return i;
			}
			return -1;
		}
		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="id">Идентификатор объекта для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///<param name="type">Тип соединительной линии</param>
		///
		public int GetIndexByObjectId(int id, int startindex, ERelationType type)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				if ((item.Object1.Id == id) ||
					(item.Object2.Id == id))
					if (item.Type == type)
						return i;
			}
			return -1;
		}

		///<summary>
		///Определяет возвращается объект, ближайший к осталным объектам с учетом смещения для координат
		///</summary>
		///<param name="offsetx">Смещение оси X</param>
		///<param name="offsety">Смещение оси Y</param>
		///<param name="x">Координата X</param>
		///<param name="y">Координата Y</param>
		///
		public CRelationLine GetByCoordinates(int offsetx, int offsety, int x, int y)
		{
			// Selection points, such as line ends and bends, take priority over line bodies: all
			// points are tested before any interval, so an overlapping line's point beats another
			// line's segment.
			for (int i = 0; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				if (item.InSelectionPoint(offsetx, offsety, x, y) >= 0)
					return item;
			}
			for (int i = 0; i < list.Count; i++)
			{
				CRelationLine item = (CRelationLine)list[i];
				if (item.InSelectionInterval(offsetx, offsety, x, y) >= 0)
					return item;
			}
			return null;
		}

		///<summary>
		///Очищает коллекцию
		///</summary>
		///
		public void Clear()
		{
			list.Clear();
		}
		///<summary>
		///Возвращает индекс указанного элемента в коллекции или -1, если элемент не найден
		///</summary>
		///
		public int IndexOf(CRelationLine value)
		{
			if (value == null)
				return -1;
			return list.IndexOf(value);
		}
		///<summary>
		///Здесь вы указываете метод доступа для элемента коллекции
		///</summary>
		///
		public CRelationLine this[int index]
		{
			get
			{
				return (CRelationLine)list[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				list[index] = value;
			}
		}

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, имеет ли доступ к коллекции синхронизация (поточно-бездопасная)
		///</summary>
		///
		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		///<summary>
		///Возвращает количество элементов, содержащихся в объекте ICollection
		///</summary>
		///
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		///<summary>
		///Копирует элементы ICollection в Array, начиная с определенного элемента массива
		///</summary>
		///
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		///<summary>
		///Возвращает ссылку на объект, используемый для синхронизации доступа к ICollection
		///</summary>
		///
		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		///<summary>
		///Возвращает итератор IEnumerator для IList
		///</summary>
		///
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		///<summary>
		///Возвращает или задает элемент по указанному индексу
		///</summary>
		///
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				if (!(value is CRelationLine))
					throw new ArgumentException();
				this[index] = (CRelationLine)value;
			}
		}

		///<summary>
		///Вставляет элемент IList по указанному индексу
		///</summary>
		///
		void IList.Insert(int index, object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CRelationLine))
				throw new ArgumentException();
			Insert(index, (CRelationLine)value);
		}

		///<summary>
		///Удаляет первый элемент IList, соответствующий указанному объекту
		///</summary>
		///
		void IList.Remove(object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CRelationLine))
				throw new ArgumentException();
			Remove((CRelationLine)value);
		}

		///<summary>
		///Определяет, содержит ли IList определенный значение
		///</summary>
		///
		bool IList.Contains(object value)
		{
			// Null is reported as not contained, but a value of any other type throws
			// ArgumentException.
			if (value == null)
				return false;
			if (!(value is CRelationLine))
				throw new ArgumentException();
			return Contains((CRelationLine)value);
		}

		///<summary>
		///Возвращает позицию индекса, занятую определенным value в объекте IList
		///</summary>
		///
		int IList.IndexOf(object value)
		{
			if (value == null)
				return -1;
			if (!(value is CRelationLine))
				throw new ArgumentException();
			return IndexOf((CRelationLine)value);
		}

		///<summary>
		///Добавляет объект в объект IList
		///</summary>
		///
		int IList.Add(object value)
		{
			// A null value is not an instance of the type, so a null here throws ArgumentException
			// instead of ArgumentNullException.
			if (!(value is CRelationLine))
				throw new ArgumentException();
			return Add((CRelationLine)value);
		}

		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
	///<summary>
	///Коллекция объектов рабочего места
	///</summary>
	///
	[Serializable]
	public class ObjectWPItemCollection : IList, ICollection, IEnumerable
	{
		/// <summary>
		/// This is an untyped store. The typed members and the IList members keep it limited to
		/// non-null CObjectWP items.
		/// </summary>
		ArrayList list;

		///<summary>
		///Конструктор 
		///</summary>
		///
		public ObjectWPItemCollection()
		{
			list = new ArrayList(100);
		}

		///<summary>
		///Добавляет элемент в коллекцию
		///</summary>
		///
		public int Add(CObjectWP value)
		{
			if (value == null)
				throw new ArgumentNullException();
			return list.Add(value);
		}
		///<summary>
		///Вставляет элемент в коллекцию 
		///</summary>
		///
		public void Insert(int index, CObjectWP value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Insert(index, value);
		}
		///<summary>
		///Удаляет элемент из коллекции 
		///</summary>
		///
		public void Remove(CObjectWP value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Remove(value);
		}
		///<summary>
		///Удаляет элемент из коллекции по индексу
		///</summary>
		///
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		///<summary>
		///Определяет содержит ли коллекция указанный элемент
		///</summary>
		///
		public bool Contains(CObjectWP value)
		{
			if (value == null)
				return false;
			return list.Contains(value);
		}
		///<summary>
		///Определяет содержит ли коллекция элемент с указанным идентификатором
		///</summary>
		///<param name="id">Уникальный идентификатор объекта</param>
		///
		public bool Contains(Guid id)
		{
			// Guid.Empty is treated as "no identifier" and never matches, even if an item carries
			// it.
			if (id.CompareTo(Guid.Empty) == 0)
				return false;
			for (int i = 0; i < list.Count; i++)
			{
				CObjectWP item = (CObjectWP)list[i];
				// This overload compares WorkPlaceId, as GetById does.
				if (item.WorkPlaceId.CompareTo(id) == 0)
					return true;
			}
			return false;
		}
		///<summary>
		///Определяет содержит ли коллекция элемент с указанным идентификатором
		///</summary>
		///<param name="id">Идентификатор объекта</param>
		///
		public bool Contains(int id)
		{
			// An Id of 0 is treated as "no identifier" and never matches.
			if (id == 0)
				return false;
			for (int i = 0; i < list.Count; i++)
			{
				CObjectWP item = (CObjectWP)list[i];
				if (item.Id == id)
					return true;
			}
			return false;
		}

		///<summary>
		///Определяет возвращается объект, ближайший к осталным объектам с учетом смещения для координат
		///</summary>
		///<param name="offsetx">Смещение оси X</param>
		///<param name="offsety">Смещение оси Y</param>
		///<param name="x">Координата X</param>
		///<param name="y">Координата Y</param>
		///
		public CObjectWP GetTopByCoordinates(int offsetx, int offsety, int x, int y)
		{
			// Returns the hit object with the highest Layer. Objects at Layer 0 or below are never
			// returned, and when layers are equal the first one in list order wins.
			CObjectWP result = null;
			int min_distx = 0;
			for (int i = 0; i < list.Count; i++)
			{
				CObjectWP item = (CObjectWP)list[i];
				if (item.InSelection(offsetx, offsety, x, y))
				{
					if (item.Layer > min_distx)
					{
						result = item;
						min_distx = item.Layer;
					}
				}
			}
			return result;
		}

		///<summary>
		///Определяет возвращается группа объектов, включающих заданные координаты
		///</summary>
		///<param name="offsetx">Смещение оси X</param>
		///<param name="offsety">Смещение оси Y</param>
		///<param name="x1">Координата X1</param>
		///<param name="y1">Координата Y1</param>
		///<param name="x2">Координата X2</param>
		///<param name="y2">Координата Y2</param>
		///
		public ObjectWPItemCollection GetSelectedByCoordinates(int offsetx, int offsety, int x1, int y1, int x2, int y2)
		{
			ObjectWPItemCollection result = new ObjectWPItemCollection();
			for (int i = 0; i < list.Count; i++)
			{
				CObjectWP item = (CObjectWP)list[i];
				if (item.InSelection(offsetx, offsety, x1, y1, x2, y2))
				{
					result.Add(item);
				}
			}
			return result;
		}

		///<summary>
		///Определяет, возвращается ли из коллекции объект по его идентификатору
		///</summary>
		///<param name="Id">Уникальный идентификатор объекта</param>
		///
		public CObjectWP GetById(Guid Id)
		{
			if (Id.CompareTo(Guid.Empty) == 0)
				return null;
			for (int i = 0; i < list.Count; i++)
			{
				CObjectWP item = (CObjectWP)list[i];
				if (item.WorkPlaceId.CompareTo(Id) == 0)
					return item;
			}
			return null;
		}
		///<summary>
		///Очищает коллекцию
		///</summary>
		///
		public void Clear()
		{
			list.Clear();
		}
		///<summary>
		///Возвращает индекс указанного элемента в коллекции или -1, если элемент не найден
		///</summary>
		///
		public int IndexOf(CObjectWP value)
		{
			if (value == null)
				return -1;
			return list.IndexOf(value);
		}
		///<summary>
		///Здесь вы указываете метод доступа для элемента коллекции
		///</summary>
		///
		public CObjectWP this[int index]
		{
			get
			{
				return (CObjectWP)list[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				list[index] = value;
			}
		}

		//сохранение коллекции 
		///<summary>
		///Метод, записывает в объекта XmlWriter данные объекта
		///</summary>
		///<param name="writer">Указатель на записываемый поток XML</param>
		///<param name="coll">Записываемый объект</param>
		///<param name="name">Имя объекта при записи в XML</param>
		///
		public static void WriteToXml(XmlTextWriter writer, ObjectWPItemCollection coll, string name)
		{
			writer.WriteStartElement(name);
			int c = 0;
			if (coll != null)
				c = coll.Count;
			// A null collection is written as Quantity="0" with no children.
			writer.WriteAttributeString("Quantity", c.ToString());
			for (int i = 0; i < c; i++)
			{
				CObjectWP obj = coll[i];
				// Only an identifying code of each object is written, not its full data. Reading
				// it back depends on CObjectWP.ReadObjectCodeFromXml.
				writer.WriteElementString("Object", CObjectWP.GetIdCode(obj));
			}
			writer.WriteEndElement();
		}
		///<summary>
		///Метод, читает из объекта XmlReader данные объекта 
		///</summary>
		///<param name="reader">Указатель читаемого потока XML</param>
		///<param name="version">Версия сборки</param>
		///
		public static ObjectWPItemCollection ReadFromXml(XmlTextReader reader, double version)
		{
			ObjectWPItemCollection coll = new ObjectWPItemCollection();
			reader.Read();
			// Reads the Quantity attribute, which must be the first attribute of the element
			// written by WriteToXml.
			reader.MoveToNextAttribute();
			int c = int.Parse(reader.Value);
			// With a count of 0 no closing-tag Read is done. This matches WriteToXml, whose
			// element with no children is written as an empty element.
			if (c > 0)
			{
				for (int i = 0; i < c; i++)
				{
					// Each child is read with ReadObjectCodeFromXml, matching the GetIdCode
					// strings that WriteToXml writes.
					CObjectWP obj = CObjectWP.ReadObjectCodeFromXml(reader, version);
					coll.Add(obj);
				}
				reader.Read();//закрыли тэг
			}
			return coll;
		}

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, имеет ли доступ к коллекции синхронизация (поточно-бездопасная)
		///</summary>
		///
		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		///<summary>
		///Возвращает количество элементов, содержащихся в объекте ICollection
		///</summary>
		///
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		///<summary>
		///Копирует элементы ICollection в Array, начиная с определенного элемента массива
		///</summary>
		///
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		///<summary>
		///Возвращает ссылку на объект, используемый для синхронизации доступа к ICollection
		///</summary>
		///
		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		///<summary>
		///Возвращает итератор IEnumerator для IList
		///</summary>
		///
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		///<summary>
		///Возвращает или задает элемент по указанному индексу
		///</summary>
		///
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				if (!(value is CObjectWP))
					throw new ArgumentException();
				this[index] = (CObjectWP)value;
			}
		}

		///<summary>
		///Вставляет элемент IList по указанному индексу
		///</summary>
		///
		void IList.Insert(int index, object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CObjectWP))
				throw new ArgumentException();
			Insert(index, (CObjectWP)value);
		}

		///<summary>
		///Удаляет первый элемент IList, соответствующий указанному объекту
		///</summary>
		///
		void IList.Remove(object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CObjectWP))
				throw new ArgumentException();
			Remove((CObjectWP)value);
		}

		///<summary>
		///Определяет, содержит ли IList определенный значение
		///</summary>
		///
		bool IList.Contains(object value)
		{
			if (value == null)
				return false;
			if (!(value is CObjectWP))
				throw new ArgumentException();
			return Contains((CObjectWP)value);
		}

		///<summary>
		///Возвращает позицию индекса, занятую определенным value в объекте IList
		///</summary>
		///
		int IList.IndexOf(object value)
		{
			if (value == null)
				return -1;
			if (!(value is CObjectWP))
				throw new ArgumentException();
			return IndexOf((CObjectWP)value);
		}

		///<summary>
		///Добавляет объект в объект IList
		///</summary>
		///
		int IList.Add(object value)
		{
			// A null value fails the type test and throws ArgumentException here, unlike the typed
			// Add.
			if (!(value is CObjectWP))
				throw new ArgumentException();
			return Add((CObjectWP)value);
		}

		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
	///<summary>
	///Тип создаваемых графических объектов
	///</summary>
	///
	public enum EGraphicType
	{
		///<summary>
		///Прямая линия
		///</summary>
		///
		gtStraight = 1,
		///<summary>
		///Ломанная линия под 120 градусов
		///</summary>
		///
		gt3x = 2,
		///<summary>
		///Ломанная линия под 60 градусов и 120 градусов
		///</summary>
		///
		gtUserDefine = 3
	}

	//---------------------SIP Трунки
	[Serializable]
	public class CSipChannelStream
	{
		private Guid m_Id = Guid.Empty;
		private string m_Name = "";
		private string m_DisplayName = "";
		private string m_UserName = "";
		private string m_Login = "";
		private string m_Password = "";
		private string m_DefaultCallerId = "";
		private bool m_Enabled = true;
		private lanvaria.Objects.ESipStreamLineType m_LineType = 0;
		private int m_TrunkCount = 1;
		private ESipStreamDtmfType m_DtmfType = ESipStreamDtmfType.RFC2833;
		private lanvaria.Objects.ESipStreamDialMode m_DialMode = 0;
		/// <summary>
		/// Holds codec identifiers as boxed ints. WriteToXml casts every item to int.
		/// </summary>
		private ArrayList m_CodecList = null;
		private CObjectWPSipGate m_ParentGate = null;
		private lanvaria.Objects.ExtLineItemCollection m_ExtLines = null;
		private lanvaria.Objects.IntLineItemCollection m_IntLines = null;
		/// <summary>
		/// Null until it is assigned, or until Copy or ReadFromXml (for version 120327 or later)
		/// create it. WriteToXml accepts null and writes an empty list.
		/// </summary>
		private ArrayList m_NumAliases = null;

		public CSipChannelStream()
		{
			// A new stream starts with one codec, 0, in its list.
			m_CodecList = new ArrayList();
			m_CodecList.Add(0);
			m_IntLines = new lanvaria.Objects.IntLineItemCollection();
			m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();
		}

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		public string UserName
		{
			get { return m_UserName; }
			set { m_UserName = value; }
		}

		public string Login
		{
			get { return m_Login; }
			set { m_Login = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		public string DefaultCallerId
		{
			get { return m_DefaultCallerId; }
			set { m_DefaultCallerId = value; }
		}

		public bool Enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public lanvaria.Objects.ESipStreamLineType LineType
		{
			get { return m_LineType; }
			set { m_LineType = value; }
		}

		public int TrunkCount
		{
			get { return m_TrunkCount; }
			set { m_TrunkCount = value; }
		}

		public ESipStreamDtmfType DtmfType
		{
			get { return m_DtmfType; }
			set { m_DtmfType = value; }
		}

		public lanvaria.Objects.ESipStreamDialMode DialMode
		{
			get { return m_DialMode; }
			set { m_DialMode = value; }
		}

		public ArrayList CodecList
		{
			get { return m_CodecList; }
			set { m_CodecList = value; }
		}

		public CObjectWPSipGate ParentGate
		{
			get { return m_ParentGate; }
			set { m_ParentGate = value; }
		}

		public lanvaria.Objects.ExtLineItemCollection ExtLines
		{
			get { return m_ExtLines; }
			set { m_ExtLines = value; }
		}

		public lanvaria.Objects.IntLineItemCollection IntLines
		{
			get { return m_IntLines; }
			set { m_IntLines = value; }
		}

		public ArrayList NumAliases
		{
			get { return m_NumAliases; }
			set { m_NumAliases = value; }
		}
		///<summary>
		///Создает копию объекта
		///</summary>
		///
		public CSipChannelStream Copy()
		{
			// The new instance already has codec 0 from its constructor, which is why CodecList is
			// cleared before the codecs are copied.
			CSipChannelStream p = new CSipChannelStream();
			p.Id = m_Id;
			p.Name = m_Name;
			p.DisplayName = m_DisplayName;
			p.UserName = m_UserName;
			p.Login = m_Login;
			p.Password = m_Password;
			p.DefaultCallerId = m_DefaultCallerId;
			p.LineType = m_LineType;
			p.TrunkCount = m_TrunkCount;
			p.DtmfType = m_DtmfType;
			// ParentGate, and the codec and alias items, are shared references with the source.
			// ExtLines and IntLines are not copied, so the copy keeps the fresh empty collections
			// from its constructor.
			p.ParentGate = m_ParentGate;
			p.Enabled = m_Enabled;
			p.DialMode = m_DialMode;
			p.CodecList.Clear();
			p.CodecList.AddRange(m_CodecList);
			// The copy always gets a non-null NumAliases, even when the source has null.
			p.NumAliases = new ArrayList();
			if (m_NumAliases != null)
			{
				p.NumAliases.AddRange(m_NumAliases);
			}
			return p;
		}

		///<summary>
		///Метод, записывает в объекта XmlWriter данные объекта
		///</summary>
		///<param name="writer">Указатель на записываемый поток XML</param>
		///<param name="stream">Записываемый объект</param>
		///
		public static void WriteToXml(XmlTextWriter writer, CSipChannelStream stream)
		{
			writer.WriteStartElement("group");
			writer.WriteAttributeString("type", "SipChannelStream");
			if (stream == null)
				writer.WriteAttributeString("IsNull", "1");
			else
				writer.WriteAttributeString("IsNull", "0");
			//данные объекта
			if (stream != null)
			{
				writer.WriteElementString("Id", stream.Id.ToString());
				// The "_" prefix keeps the element non-empty even for an empty string. ReadFromXml
				// always strips exactly one leading character.
				writer.WriteElementString("Name", "_" + stream.Name);// используем символ, чтобы пустое значение тэга не считалось null
				writer.WriteElementString("DisplayName", "_" + stream.DisplayName);
				writer.WriteElementString("UserName", "_" + stream.UserName);
				writer.WriteElementString("Login", "_" + stream.Login);
				writer.WriteElementString("Password", "_" + stream.Password);
				writer.WriteElementString("DefaultCallerId", "_" + stream.DefaultCallerId);
				writer.WriteElementString("Enabled", (stream.Enabled == true ? "1" : "0"));
				writer.WriteElementString("LineType", ((int)stream.LineType).ToString());
				writer.WriteElementString("TrunkCount", stream.TrunkCount.ToString());
				writer.WriteElementString("DtmfType", ((int)stream.DtmfType).ToString());
				writer.WriteElementString("DialMode", ((int)stream.DialMode).ToString());
				// This requires ParentGate to be set. A stream with a null ParentGate throws
				// NullReferenceException here.
				writer.WriteElementString("ParentGate", stream.ParentGate.Id.ToString());
				// Each item is followed by ";", for example codecs 0 and 8 are written as "_0;8;".
				// An empty list is written as "_".
				string templist = "_";
				for (int i = 0; i < stream.CodecList.Count; i++)
				{
					// The cast to int throws InvalidCastException if CodecList holds anything
					// other than boxed ints.
					int codecid = (int)stream.CodecList[i];
					templist = templist + codecid.ToString() + ";";
				}
				writer.WriteElementString("CodecList", templist);
				templist = "_";
				if (stream.NumAliases != null)
				{
					for (int i = 0; i < stream.NumAliases.Count; i++)
					{
						string item = (string)stream.NumAliases[i];
						templist = templist + item + ";";
					}
				}
				writer.WriteElementString("NumAliases", templist);
				lanvaria.Objects.ExtLineItemCollection.WriteToXml(writer, stream.ExtLines, "ExtLines");
				lanvaria.Objects.IntLineItemCollection.WriteToXml(writer, stream.IntLines, "IntLines");
			}
			writer.WriteEndElement();
		}
		///<summary>
		///Метод, читает из объекта XmlReader данные объекта 
		///</summary>
		///<param name="reader">Указатель читаемого потока XML</param>
		///<param name="version">Версия сборки</param>
		///
		public static CSipChannelStream ReadFromXml(XmlTextReader reader, double version)
		{
			CSipChannelStream stream = null;
			// The reader is positional: it relies on the exact element order and whitespace that
			// WriteToXml produces, so each Read() steps over one start tag, text node or end tag.
			// Reordering, adding or removing an element in WriteToXml shifts every later field
			// read here.
			reader.Read();
			//смотрим атрибут IsNull (если IsNull=false, создаем объект)
			if (reader.MoveToAttribute("IsNull"))
			{
				// When IsNull is "1", no child data follows and the method returns null. The
				// caller collection skips null results.
				if (reader.Value == "0")
				{
					stream = new CSipChannelStream();
					// This first Read() moves past the group element to the Id start tag. The next
					// one lands on the Id text node.
					reader.Read();// переходим к следующему элементу				
					//---- Данные объекта ---//
					reader.Read();
					stream.Id = new Guid(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					// Every string value is written with a leading "_" so that an empty value
					// still produces a text node. Remove(0, 1) strips that marker again, for
					// example "_trunk1" becomes "trunk1" and "_" becomes "".
					stream.Name = reader.Value.Remove(0, 1);
					reader.Read();
					// DisplayName and UserName exist only in files of version 80615 or later.
					// Older files go straight from Name to Login.
					if (version >= 80615)
					{
						reader.Read();
						reader.Read();
						stream.DisplayName = reader.Value.Remove(0, 1);
						reader.Read();
						reader.Read();
						reader.Read();
						stream.UserName = reader.Value.Remove(0, 1);
						reader.Read();
					}
					reader.Read();
					reader.Read();
					stream.Login = reader.Value.Remove(0, 1);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.Password = reader.Value.Remove(0, 1);
					reader.Read();
					// Files older than 80615 have no DisplayName or UserName, so both are filled
					// from Login to keep them non-empty.
					if (version < 80615)
					{
						stream.DisplayName = stream.Login;
						stream.UserName = stream.Login;
					}
					// DefaultCallerId is present only from version 80616. For older files it keeps
					// its initial empty value.
					if (version >= 80616)
					{
						reader.Read();
						reader.Read();
						stream.DefaultCallerId = reader.Value.Remove(0, 1);
						reader.Read();
					}
					// Enabled is present only from version 80612. For older files it keeps its
					// default of true.
					if (version >= 80612)
					{
						reader.Read();
						reader.Read();
						stream.Enabled = (reader.Value == "1");
						reader.Read();
					}
					reader.Read();
					reader.Read();
					stream.LineType = (lanvaria.Objects.ESipStreamLineType)int.Parse(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.TrunkCount = int.Parse(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.DtmfType = (ESipStreamDtmfType)int.Parse(reader.Value);
					reader.Read();
					// DialMode is present only from version 91224. For older files it stays at 0.
					if (version >= 91224)
					{
						reader.Read();
						reader.Read();
						stream.DialMode = (lanvaria.Objects.ESipStreamDialMode)int.Parse(reader.Value);
						reader.Read();
					}
					reader.Read();
					reader.Read();
					// The ParentGate element is skipped and its stored Id is not resolved here, so
					// a stream read from XML has no gate until the caller assigns one.
					stream.ParentGate = null;
					reader.Read();
					reader.Read();
					reader.Read();
					// CodecList is stored as "_" followed by items that each end in ";", for
					// example "_0;8;" is read back as codecs 0 and 8. An empty segment (";;") is
					// skipped.
					string codeclist = reader.Value.Remove(0, 1);
					stream.CodecList.Clear();
					while (codeclist.Length > 0)
					{
						int currindex = codeclist.IndexOf(";");
						if (currindex > 0)
						{
							int currval = int.Parse(codeclist.Substring(0, currindex));
							stream.CodecList.Add(currval);
						}
						// Text after the last ";" has no terminator, so the loop stops there and
						// that text is dropped.
						if (currindex < 0)
							break;
						codeclist = codeclist.Remove(0, currindex + 1);
					}
					reader.Read();

					// NumAliases are present only from version 120327. For older files the
					// property stays null, because the constructor does not create it.
					if (version >= 120327)
					{
						reader.Read();
						reader.Read();
						string tmp_aliaslist = reader.Value.Remove(0, 1);
						stream.NumAliases = new ArrayList();
						while (tmp_aliaslist.Length > 0)
						{
							int currindex = tmp_aliaslist.IndexOf(";");
							if (currindex > 0)
							{
								// Aliases are trimmed, so "_ 100 ;200;" gives "100" and "200".
								string currval = tmp_aliaslist.Substring(0, currindex).Trim();
								stream.NumAliases.Add(currval);
							}
							if (currindex < 0)
								break;
							tmp_aliaslist = tmp_aliaslist.Remove(0, currindex + 1);
						}
						reader.Read();
					}

					// Both line collections are present only from version 80529. Older files keep
					// the empty collections created by the constructor.
					if (version >= 80529)
					{
						stream.ExtLines = lanvaria.Objects.ExtLineItemCollection.ReadFromXml(reader, version);
						stream.IntLines = lanvaria.Objects.IntLineItemCollection.ReadFromXml(reader, version);
					}

					// Consumes the closing tag of the group element so the next reader call starts
					// at the following sibling.
					reader.Read();// закрываем тэг
				}
			}
			return stream;
		}
	}
	///<summary>
	///Коллекция трунков
	///</summary>
	///
	[Serializable]
	public class CSipChannelStreamCollection : IList, ICollection, IEnumerable
	{
		/// <summary>
		/// This is an untyped store. The typed members and the IList members keep it limited to
		/// non-null CSipChannelStream items.
		/// </summary>
		ArrayList list;

		///<summary>
		///Конструктор 
		///</summary>
		///
		public CSipChannelStreamCollection()
		{
			list = new ArrayList(100);
		}

		///<summary>
		///Добавляет элемент в коллекцию
		///</summary>
		///
		public int Add(CSipChannelStream value)
		{
			if (value == null)
				throw new ArgumentNullException();
			return list.Add(value);
		}
		///<summary>
		///Вставляет элемент в коллекцию 
		///</summary>
		///
		public void Insert(int index, CSipChannelStream value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Insert(index, value);
		}
		///<summary>
		///Удаляет элемент из коллекции 
		///</summary>
		///
		public void Remove(CSipChannelStream value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Remove(value);
		}
		///<summary>
		///Удаляет элемент из коллекции по индексу
		///</summary>
		///
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		///<summary>
		///Определяет содержит ли коллекция указанный элемент
		///</summary>
		///
		public bool Contains(CSipChannelStream value)
		{
			if (value == null)
				return false;
			return list.Contains(value);
		}

		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="o">Объект для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///
		public int GetIndexByObject(CSipChannelStream o, int startindex)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CSipChannelStream item = (CSipChannelStream)list[i];
				// Equals is not overridden in the shown code, so this is a reference match like
				// IndexOf, but starting at startindex.
				if (item.Equals(o))
					return i;
			}
			return -1;
		}
		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="id">Идентификатор объекта для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///
		public CSipChannelStream GetObjectById(Guid id, int startindex)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CSipChannelStream item = (CSipChannelStream)list[i];
				// Matches by stream Id. A search for Guid.Empty can match streams whose Id was
				// never set.
				if (item.Id.Equals(id))
					return item;
			}
			return null;
		}
		///<summary>
		///Определяет местоположение элемента коллекции с указанным объектом
		///</summary>
		///<param name="id">Идентификатор объекта для поиска</param>
		///<param name="startindex">Индекс, начиная с которого производить поиск</param>
		///
		public int GetIndexById(Guid id, int startindex)
		{
			for (int i = startindex; i < list.Count; i++)
			{
				CSipChannelStream item = (CSipChannelStream)list[i];
				if (item.Id.Equals(id))
					return i;
			}
			return -1;
		}

		///<summary>
		///Очищает коллекцию
		///</summary>
		///
		public void Clear()
		{
			list.Clear();
		}
		///<summary>
		///Возвращает индекс указанного элемента в коллекции или -1, если элемент не найден
		///</summary>
		///
		public int IndexOf(CSipChannelStream value)
		{
			if (value == null)
				return -1;
			return list.IndexOf(value);
		}
		///<summary>
		///Здесь вы указываете метод доступа для элемента коллекции
		///</summary>
		///
		public CSipChannelStream this[int index]
		{
			get
			{
				return (CSipChannelStream)list[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				list[index] = value;
			}
		}

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, имеет ли доступ к коллекции синхронизация (поточно-бездопасная)
		///</summary>
		///
		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		///<summary>
		///Возвращает количество элементов, содержащихся в объекте ICollection
		///</summary>
		///
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		///<summary>
		///Копирует элементы ICollection в Array, начиная с определенного элемента массива
		///</summary>
		///
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		///<summary>
		///Возвращает ссылку на объект, используемый для синхронизации доступа к ICollection
		///</summary>
		///
		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		///<summary>
		///Возвращает итератор IEnumerator для IList
		///</summary>
		///
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion

		#region Члены IList
		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		///<summary>
		///Возвращает или задает элемент по указанному индексу
		///</summary>
		///
		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				if (!(value is CSipChannelStream))
					throw new ArgumentException();
				this[index] = (CSipChannelStream)value;
			}
		}

		///<summary>
		///Вставляет элемент IList по указанному индексу
		///</summary>
		///
		void IList.Insert(int index, object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CSipChannelStream))
				throw new ArgumentException();
			Insert(index, (CSipChannelStream)value);
		}

		///<summary>
		///Удаляет первый элемент IList, соответствующий указанному объекту
		///</summary>
		///
		void IList.Remove(object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is CSipChannelStream))
				throw new ArgumentException();
			Remove((CSipChannelStream)value);
		}

		///<summary>
		///Определяет, содержит ли IList определенный значение
		///</summary>
		///
		bool IList.Contains(object value)
		{
			if (value == null)
				return false;
			if (!(value is CSipChannelStream))
				throw new ArgumentException();
			return Contains((CSipChannelStream)value);
		}

		///<summary>
		///Возвращает позицию индекса, занятую определенным value в объекте IList
		///</summary>
		///
		int IList.IndexOf(object value)
		{
			if (value == null)
				return -1;
			if (!(value is CSipChannelStream))
				throw new ArgumentException();
			return IndexOf((CSipChannelStream)value);
		}

		///<summary>
		///Добавляет объект в объект IList
		///</summary>
		///
		int IList.Add(object value)
		{
			// A null value fails the type test and throws ArgumentException here, unlike the typed
			// Add.
			if (!(value is CSipChannelStream))
				throw new ArgumentException();
			return Add((CSipChannelStream)value);
		}

		///<summary>
		///Возвращает значение, определяющее, является ли размер IList неизменяемым
		///</summary>
		///
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		#endregion
		///<summary>
		///Метод, записывает в объекта XmlWriter данные объекта
		///</summary>
		///<param name="writer">Указатель на записываемый поток XML</param>
		///<param name="coll">Записываемый объект</param>
		///<param name="name">Имя объекта при записи в XML</param>
		///
		public static void WriteToXml(XmlTextWriter writer, CSipChannelStreamCollection coll, string name)
		{
			writer.WriteStartElement(name);
			int c = 0;
			if (coll != null)
				c = coll.Count;
			// Quantity counts every item, but null items are not written. The collection's own Add
			// rejects null, so the count and the written children match.
			writer.WriteAttributeString("Quantity", c.ToString());
			for (int i = 0; i < c; i++)
			{
				CSipChannelStream obj = coll[i];
				if (obj != null)
					CSipChannelStream.WriteToXml(writer, obj);
			}
			writer.WriteEndElement();
		}
		///<summary>
		///Метод, читает из объекта XmlReader данные объекта 
		///</summary>
		///<param name="reader">Указатель читаемого потока XML</param>
		///<param name="version">Версия сборки</param>
		///
		public static CSipChannelStreamCollection ReadFromXml(XmlTextReader reader, double version)
		{
			CSipChannelStreamCollection coll = new CSipChannelStreamCollection();
			reader.Read();
			reader.MoveToNextAttribute();
			int c = int.Parse(reader.Value);
			if (c > 0)
			{
				for (int i = 0; i < c; i++)
				{
					CSipChannelStream obj = CSipChannelStream.ReadFromXml(reader, version);
					// Null streams (IsNull="1") are dropped, so the loaded collection can hold
					// fewer items than Quantity.
					if (obj != null)
						coll.Add(obj);
				}
				// As in ObjectWPItemCollection, the closing tag is consumed only when Quantity is
				// above zero.
				reader.Read();//закрыли тэг
			}
			return coll;
		}
	}
	#endregion

	#region Делегаты и Интерфейсы
	///<summary>
	///Делегат обработчика закрытия
	///</summary>
	///<param name="Save">Установить в true, если необходимо сохранение</param>
	///
	public delegate bool ClosingHandler(bool Save);
	///<summary>
	///Интерфейс для объектов, которые могут содержать ссылку на объект IWP
	///</summary>
	///
	public interface IWPDefaultUser
	{
		///<summary>
		///Свойство для получения и установки значения переменной сохраняемого элемента
		///</summary>
		///
		lanvaria.Objects.CGuidString DefaultUser { get; set; }
	}
	///<summary>
	///Интерфейс для объектов, которые могут содержать ссылку на IWP
	///</summary>
	///
	public interface IWP
	{
		///<summary>
		///Свойство для получения и установки значения переменной контейнера "комната"
		///</summary>
		///
		CObjectWPRoom ParentRoom { get; set; }
	}
	///<summary>
	///Интерфейс для объектов, которые могут содержать ссылку на IWPParentLAN
	///</summary>
	///
	public interface IWPLAN
	{
		///<summary>
		///Свойство для получения и установки значения переменной сохраняемого элемента
		///</summary>
		///
		string Address { get; set; }
		///<summary>
		///Свойство для получения и установки значения переменной контейнера
		///</summary>
		///
		IWPParentLAN ParentLAN { get; set; }
	}
	///<summary>
	///Интерфейс для компьютеров
	///</summary>
	///
	public interface IWPPC
	{
		///<summary>
		///Свойство для получения и установки значения логического множества
		///</summary>
		///
		ObjectWPItemCollection LogicColl { get; set; }
	}

	///<summary>
	///Интерфейс родительского компонента для объектов рабочего места при добавлении новых объектов
	///</summary>
	///
	public interface IWPEditorParent
	{
		///<summary>
		///Метод, вызываемй при установке объекта на панель рабочих мест
		///</summary>
		///
		void SetObjectCreated();

		///<summary>
		///Метод, вызываемй при уничтожении объекта
		///</summary>
		///
		void SetSelection();

		///<summary>
		///Свойство, возвращает тип текущего создаваемого объекта
		///</summary>
		///
		EObjectWPPanelType CurrentType { get; }
	}
	#endregion
}
