/*
 * Saves and loads the indicator module's user settings as UTF-16 XML, either to a file path or to
 * a MemoryStream. IndicatorSettings holds a view mode and an IndicatorSettingCollection of
 * per-indicator entries. Each entry has an id, two flags, an interval and a list of selected
 * object ids. The private WriteToXml walks this tree into nested elements with "1"/"0" flags and
 * numbered child names. The read entry points pass a configured XmlTextReader to the reader-based
 * ReadFromXml. The collection is a typed IList over a synchronized ArrayList and rejects null
 * entries.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing.Imaging;
using System.Collections;

using lanvaria.Objects;

namespace galriTra.CallCenter.Indicators
{
	public partial class IndicatorSettings
	{
		/// <summary>
		/// Written out as the Version attribute of the root element.
		/// </summary>
		private static double m_Version = 70406;

		public EIndicatorPage ViewMode = EIndicatorPage.Values;
		public IndicatorSettingCollection Collection = new IndicatorSettingCollection();

		public IndicatorSettings()
		{
		}

		/// <summary>
		/// Layout: IndicatorModuleSettings with a Version attribute, then Settings with ViewMode as
		/// an int and a Collection element holding one child per entry. Returns false for a null
		/// value or when writing throws, in which case the exception is logged.
		/// </summary>
		private static bool WriteToXml(XmlTextWriter writer, IndicatorSettings val)
		{
			if (val == null)
				return false;

			try
			{
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.WriteStartDocument();

				writer.WriteStartElement("IndicatorModuleSettings");
				writer.WriteAttributeString("Version", m_Version.ToString()); 

				writer.WriteStartElement("Settings");
				writer.WriteElementString("ViewMode", ((int)val.ViewMode).ToString());

				writer.WriteStartElement("Collection");

				// IsNull and Count let a reader tell a null collection from an empty one; Count is
				// written only when the collection exists.
				writer.WriteAttributeString("IsNull", (val.Collection == null) ? "1" : "0");
				if (val.Collection != null)
				{
					writer.WriteAttributeString("Count", val.Collection.Count.ToString());
					#region Collection

					for (int i = 0; i < val.Collection.Count; i++)
					{
						IndicatorSetting item = val.Collection[i];
						// Names are zero-padded to at least three digits, e.g. index 7 gives
						// "iset007" and index 1234 gives "iset1234".
						writer.WriteStartElement("iset" + i.ToString("000"));

						writer.WriteElementString("Id", item.Id.ToString());
						writer.WriteElementString("Active", (item.Active) ? "1" : "0");
						writer.WriteElementString("Opened", (item.Opened) ? "1" : "0");
						writer.WriteElementString("Interval", item.Interval.ToString());

						writer.WriteStartElement("SelectedObjects");
						writer.WriteAttributeString("IsNull", (item.SelectedObjects == null) ? "1" : "0");
						if (item.SelectedObjects != null)
						{
							writer.WriteAttributeString("Count", item.SelectedObjects.Count.ToString());
							if (item.SelectedObjects.Count > 0)
							{
								// The Type attribute comes from the first element alone, Guid if
								// it is a Guid and Int otherwise; an empty list gets no Type, and
								// every element is written through ToString.
								object objid = item.SelectedObjects[0];
								EIdType idtype = EIdType.Int;
								if (objid.GetType() == typeof(Guid))
								{
									idtype = EIdType.Guid;
								}
								writer.WriteAttributeString("Type", ((int)idtype).ToString());

								for (int j = 0; j < item.SelectedObjects.Count; j++)
								{
									object o = item.SelectedObjects[j];
									writer.WriteElementString("idobj" + j.ToString("000"), o.ToString());
								}
							}
						}
						writer.WriteEndElement();

						writer.WriteEndElement();
					}
					#endregion
				}

				// Closes Collection and then Settings; the next call closes the root element.
				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndDocument();
				writer.Flush();
				writer.Close();

				return true;
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
				return false;
			}
		}

		/// <summary>
		/// Encodes as UTF-16 into a new MemoryStream and returns that same stream.
		/// </summary>
		public static MemoryStream WriteToXmlMemoryStream(IndicatorSettings val)
		{
			MemoryStream ms = new MemoryStream();
			XmlTextWriter writer = new XmlTextWriter(ms, System.Text.Encoding.Unicode);
			WriteToXml(writer, val);

			return ms;
		}

		/// <summary>
		/// Returns null for a null stream instead of throwing; a null XmlResolver stops the reader
		/// from fetching external DTDs or entities.
		/// </summary>
		public static IndicatorSettings ReadFromXmlMemoryStream(MemoryStream ms)
		{
			if (ms == null)
				return null;

			XmlTextReader reader = new XmlTextReader(ms);
			reader.XmlResolver = null;
			return ReadFromXml(reader);
		}

		/// <summary>
		/// The null check comes before the XmlTextWriter is built, so a null value leaves any
		/// existing file at path untouched.
		/// </summary>
		public static bool WriteToXml(String path, IndicatorSettings val)
		{
			if (val == null)
				return false;

			XmlTextWriter writer = new XmlTextWriter(path, System.Text.Encoding.Unicode);
			return WriteToXml(writer, val);
		}

		public static IndicatorSettings ReadFromXml(String path)
		{
			XmlTextReader reader = new XmlTextReader(path);
			reader.XmlResolver = null;
			return ReadFromXml(reader);
		}
	}

	/// <summary>
	/// Saved state of one indicator, matched to indicators through Id.
	/// </summary>
	public class IndicatorSetting
	{
		public Guid Id;
		public bool Active;
		public bool Opened;
		public int Interval;
		/// <summary>
		/// Starts as an empty list rather than null, so the writer emits IsNull "0" unless a caller
		/// assigns null.
		/// </summary>
		public ArrayList SelectedObjects = new ArrayList();

		public IndicatorSetting()
		{
		}
	}

	/// <summary>
	/// Typed list of IndicatorSetting: the typed members reject null with ArgumentNullException,
	/// and the explicit IList members also reject other types with ArgumentException.
	/// </summary>
	[Serializable] public class IndicatorSettingCollection: System.Collections.IList
	{
		#region Члены

		/// <summary>
		/// ArrayList.Synchronized locks each single call; multi-step work such as the id scans or
		/// an enumeration is not one locked operation, so callers needing a consistent view lock
		/// SyncRoot. The capacity of 100 only presizes the list.
		/// </summary>
		private ArrayList list = ArrayList.Synchronized(new ArrayList(100));
		public IndicatorSettingCollection()
		{
		}

		#endregion

		#region Методы

		/// <summary>
		/// Добавляет объект в конец коллекции
		/// </summary>
		/// <param name="value"></param>
		/// <returns>Индекс добавленного объекта</returns>
		public int Add(IndicatorSetting value)
		{
			if (value == null) throw new ArgumentNullException();
			return list.Add(value);
		}

		/// <summary>
		/// Вставляет объект в коллекцию по определённому индексу
		/// </summary>
		/// <param name="index">Позиция</param>
		/// <param name="value">Объект</param>
		public void Insert(int index, IndicatorSetting value)
		{
			if (value == null) throw new ArgumentNullException();
			list.Insert(index, value);
		}

		/// <summary>
		/// Удаляет первый совпавший объект
		/// </summary>
		/// <param name="value"></param>
		public void Remove(IndicatorSetting value)
		{
			if (value == null) throw new ArgumentNullException();
			// ArrayList.Remove uses Equals, which IndicatorSetting does not override, so only the
			// first occurrence of this exact instance is removed.
			list.Remove(value);
		}

		/// <summary>
		/// Удаляет объект по индексу
		/// </summary>
		/// <param name="index">Позиция</param>
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		/// <summary>
		/// Проверяет включена ли такая запись в коллекцию
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(IndicatorSetting value)
		{
			if (value == null) return false;
			return list.Contains(value);
		}

		/// <summary>
		/// Проверяет включена ли запись с этим Id в коллекцию
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool Contains(Guid id)
		{
			// Guid.Empty always yields false, even if an entry carries an empty Id; any other id
			// is found by a linear scan that stops at the first match.
			if (id.CompareTo(System.Guid.Empty) == 0) return false;
			for (int i = 0; i < list.Count; i++)
			{
				IndicatorSetting d = (IndicatorSetting)list[i];
				if (d.Id.CompareTo(id) == 0)
					return true;
			}
			return false;
		}


		/// <summary>
		/// находит объект по Id
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public IndicatorSetting GetById(Guid Id)
		{
			// Follows the same rule as Contains(Guid): Guid.Empty gives null, and when Ids repeat
			// the earliest entry wins.
			if (Id.CompareTo(System.Guid.Empty) == 0) return null;
			for (int i = 0; i < list.Count; i++)
			{
				IndicatorSetting d = (IndicatorSetting)list[i];
				if (d.Id.CompareTo(Id) == 0)
					return d;
			}
			return null;
		}

		/// <summary>
		/// Удаляет все записи из коллекции
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Индекс объекта в коллекции. Если объект в коллекцию не входит - value=-1
		/// </summary>
		/// <param name="value">Объект для поиска</param>
		/// <returns>Индекс объекта или -1</returns>
		public int IndexOf(IndicatorSetting value)
		{
			if (value == null) return -1;
			return list.IndexOf(value);		
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Объект по индексу
		/// </summary>
		public IndicatorSetting this[int index]
		{
			get
			{
				// An out-of-range index throws from the inner ArrayList; the cast holds because
				// every insertion path accepts only IndicatorSetting.
				return (IndicatorSetting)list[index];
			} 
			set
			{
				if (value == null) throw new ArgumentNullException();
				list[index] = value;
			} 
		}

		#endregion

		#region ICollection Members

		#region Свойства

		/// <summary>
		/// Эта коллекция потокобезопасна?
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		/// <summary>
		/// Количество объектов в консолекции
		/// </summary>
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		#endregion
		#region Методы

		/// <summary>
		/// Копирует коллекцию в массив 
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		/// <summary>
		/// Служебный метод для синхронизации
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}
		#endregion

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Возвращает перечислитель коллекции
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#endregion

		#region IList Members

		/// <summary>
		/// Объект по индексу
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if (value == null) throw new ArgumentNullException();
				if (!(value is IndicatorSetting)) throw new ArgumentException();
				this[index] = (IndicatorSetting)value;
			}
		}

		/// <summary>
		/// Проверяет коллекцию на запись только для чтения
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region IList Members


		void System.Collections.IList.Insert(int index, object value)
		{
			if (value == null) throw new ArgumentNullException();
			if (!(value is IndicatorSetting)) throw new ArgumentException();
			Insert(index, (IndicatorSetting)value);
		}

		void System.Collections.IList.Remove(object value)
		{
			if (value == null) throw new ArgumentNullException();
			if (!(value is IndicatorSetting)) throw new ArgumentException();
			Remove((IndicatorSetting)value);
		}

		/// <summary>
		/// Unlike the typed overload, a non-null value of another type throws here instead of
		/// returning false.
		/// </summary>
		bool System.Collections.IList.Contains(object value)
		{
			if (value == null) return false;
			if (!(value is IndicatorSetting)) throw new ArgumentException();
			return Contains((IndicatorSetting)value);
		}


		int System.Collections.IList.IndexOf(object value)
		{
			if (value == null) return -1;
			if (!(value is IndicatorSetting)) throw new ArgumentException();
			return IndexOf((IndicatorSetting)value);
		}

		/// <summary>
		/// A null value fails the type test, so it raises ArgumentException rather than
		/// ArgumentNullException.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			if (!(value is IndicatorSetting)) throw new ArgumentException();
			return Add((IndicatorSetting)value);						
		}

		/// <summary>
		/// Проверяет коллекцию с фиксированным размером
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		#endregion

	}
}
