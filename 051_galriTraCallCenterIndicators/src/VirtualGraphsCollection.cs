using System;
using System.Collections;
using lanvaria.Objects;
using System.Windows.Forms;
namespace galriTra.CallCenter.Indicators
{
	public class VirtualGraphsCollection : System.Collections.IList
	{
		#region Члены

		private ArrayList list = new ArrayList(100);
		public VirtualGraphsCollection()
		{
		}

		#endregion

		#region Методы

		/// <summary>
		/// Добавляет объект в конец коллекции
		/// </summary>
		/// <param name="value"></param>
		/// <returns>Индекс добавленного объекта</returns>
		public int Add(VirtualGraphsCollectionItemInfo value)
		{
			if (value == null) throw new ArgumentNullException();
			return list.Add(value);
		}

		/// <summary>
		/// Вставляет объект в коллекцию по определённому индексу
		/// </summary>
		/// <param name="index">Позиция</param>
		/// <param name="value">Объект</param>
		public void Insert(int index, VirtualGraphsCollectionItemInfo value)
		{
			if (value == null) throw new ArgumentNullException();
			list.Insert(index, value);
		}

		/// <summary>
		/// Удаляет первый совпавший объект
		/// </summary>
		/// <param name="value"></param>
		public void Remove(VirtualGraphsCollectionItemInfo value)
		{
			if (value == null) throw new ArgumentNullException();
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

		public VirtualGraphsCollectionItemInfo GetByRule(object Rule)
		{
			foreach(VirtualGraphsCollectionItemInfo item in list)
			{
				// Calls Equals on each item's Rule, so an item with a null Rule throws here.
				if (item.Rule.Equals(Rule))
					return item;
			}

			return null;
		}

		/// <summary>
		/// Проверяет включена ли такая запись в коллекцию
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(VirtualGraphsCollectionItemInfo value)
		{
			if (value == null) return false;
			return list.Contains(value);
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
		public int IndexOf(VirtualGraphsCollectionItemInfo value)
		{
			if (value == null) return -1;
			return list.IndexOf(value);		
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Объект по индексу
		/// </summary>
		public VirtualGraphsCollectionItemInfo this[int index]
		{
			get
			{
				return (VirtualGraphsCollectionItemInfo)list[index];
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
				if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
				this[index] = (VirtualGraphsCollectionItemInfo)value;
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
			if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
			Insert(index, (VirtualGraphsCollectionItemInfo)value);
		}

		void System.Collections.IList.Remove(object value)
		{
			if (value == null) throw new ArgumentNullException();
			if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
			Remove((VirtualGraphsCollectionItemInfo)value);
		}

		bool System.Collections.IList.Contains(object value)
		{
			if (value == null) return false;
			if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
			return Contains((VirtualGraphsCollectionItemInfo)value);
		}


		int System.Collections.IList.IndexOf(object value)
		{
			if (value == null) return -1;
			if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
			return IndexOf((VirtualGraphsCollectionItemInfo)value);
		}

		int System.Collections.IList.Add(object value)
		{
			if (!(value is VirtualGraphsCollectionItemInfo)) throw new ArgumentException();
			
			return Add((VirtualGraphsCollectionItemInfo)value);						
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
