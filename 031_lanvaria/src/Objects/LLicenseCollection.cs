/*
 * Keeps an ordered, serializable list of LLicense objects together with a hashtable from each
 * license's Id to the license. Position, sorting and enumeration go through the list, while
 * lookups by Id go through the hash. Every typed add, insert, set and remove updates both. The
 * explicit IList members check the argument type and then call the typed ones.
 */
using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// Summary description for LLicenseCollection.
	/// </summary>
	[Serializable]
	public class LLicenseCollection : IList  {
		/// <summary>
		/// Holds the order of the licenses. Count, enumeration, CopyTo and both Sort overloads work
		/// on this list alone.
		/// </summary>
		private ArrayList list;
		/// <summary>
		/// Maps each Guid Id to its license. If two licenses share an Id, both stay in the list but
		/// the hash holds only the one stored last.
		/// </summary>
		private Hashtable hash;

		#region Constructor
		public LLicenseCollection()
		{
			list = new ArrayList();
			hash = new Hashtable();
		}
		#endregion
    
		// -------------------------------
		//  Методы
		// -------------------------------
		/// <summary> Добавление </summary>
		public int Add(LLicense value)
		{
			if (value == null)
				throw new ArgumentNullException();
			hash[value.Id] = value;
			return list.Add(value);
		}
		/// <summary> Добавление диапазона </summary>
		public void AddRange (ICollection c) {
			// Remembers where the appended block starts, so that only the new entries get indexed
			// by Id.
			int startPos = list.Count;
			list.AddRange(c);
			for (int i=startPos; i<list.Count; i++) {
				LLicense license = list[i] as LLicense;
				hash[license.Id] = license;
			}
		}
		/// <summary> Вставка </summary>
		public void Insert(int index, LLicense value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Insert(index, value);
			hash[value.Id] = value;
		}
		/// <summary> Удаление объекта </summary>
		public void Remove(LLicense value)
		{
			if (value == null)
				throw new ArgumentNullException();
			list.Remove(value);
			hash.Remove (value.Id);
		}
		/// <summary> Удалить объет по порядковому номеру </summary>
		public void RemoveAt(int index) {
			// Reads the license before removing it from the list, because its Id is needed to drop
			// the hash entry.
			LLicense license = (LLicense) list[index];
			hash.Remove (license.Id);
			list.RemoveAt(index);
		}
		/// <summary> Проверка наличия объекта в коллекции </summary>
		public bool Contains(LLicense value)
		{
			if (value == null)
				return false;
			// Matches by membership in the list, whereas the Guid overload below only checks
			// whether the Id is indexed.
			return list.Contains(value);
		}
		/// <summary> Проверка наличия объекта по идентификатору </summary>
		public bool Contains (Guid Id) {
			return hash.Contains (Id);
		}
		/// <summary> Вернуть объект по идентификатору </summary>
		public LLicense GetById (Guid Id) {
			// Returns null when no license with that Id is indexed.
			return (LLicense) hash[Id];
		}
		/// <summary> Порядковый номер объекта в коллекции </summary>
		public int IndexOf(LLicense value)
		{
			if (value == null)
				return -1;
			return list.IndexOf(value);
		}
		/// <summary> Стандартная сортировка </summary>
		public void Sort () {
			// Orders by LLicense.CompareTo: product id first, then type id, then the period start
			// for periodical licenses or the creation date for the others.
			list.Sort();
		}
		/// <summary> Сортировка с определенной функцией сравнения </summary>
		public void Sort(IComparer comparer) {
			list.Sort(comparer);
		}

		/// <summary> Свойство. Получить объект по порядковому номеру </summary>
		public LLicense this[int index] {
			get { return (LLicense)list[index]; }
			set {
				if (value == null)
					throw new ArgumentNullException();
				list[index] = value;
				hash[value.Id] = value;
			}
		}
		public void Clear()
		{
			list.Clear();
			hash.Clear();
		}
		public bool IsSynchronized 
		{
			get {return list.IsSynchronized;}
		}
		public int Count 
		{
			get {return list.Count;}
		}
		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}
		public object SyncRoot 
		{
			get {return list.SyncRoot;}
		}
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		public bool IsReadOnly 
		{
			get {return false;}
		}
		object IList.this[int index] 
		{
			get {return this[index];}
			set {
				if (value == null)
					throw new ArgumentNullException();
				if (!(value is LLicense))
					throw new ArgumentException();
				this[index] = (LLicense)value;
			}
		}

		void IList.Insert(int index, object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is LLicense))
				throw new ArgumentException();
			Insert(index, (LLicense)value);
		}

		void IList.Remove(object value)
		{
			if (value == null)
				throw new ArgumentNullException();
			if (!(value is LLicense))
				throw new ArgumentException();
			Remove((LLicense)value);
		}

		bool IList.Contains(object value)
		{
			if (value == null)
				return false;
			if (!(value is LLicense))
				throw new ArgumentException();
			return Contains((LLicense)value);
		}
		int IList.IndexOf(object value) 
		{
			if (value == null)
				return -1;
			if (!(value is LLicense))
				throw new ArgumentException();
			return IndexOf((LLicense)value);
		}
		/// <summary>
		/// A null argument fails the type test, so it raises ArgumentException here rather than the
		/// ArgumentNullException of the typed Add.
		/// </summary>
		int IList.Add(object value) 
		{
			if (!(value is LLicense))
				throw new ArgumentException();
			return Add((LLicense)value);
		}
		public bool IsFixedSize 
		{
			get {return false;}
		}
	}

} // namespace
