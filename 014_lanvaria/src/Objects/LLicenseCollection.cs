namespace lanvaria.Objects {
	/// <summary>
	/// Summary description for LLicenseCollection.
	/// </summary>
	[System.Serializable()]
	public class LLicenseCollection : System.Collections.IList {
		/// <summary>
		/// The list keeps order and may hold duplicates; the hash maps each Id to the licence last
		/// stored under it.
		/// </summary>
		private System.Collections.ArrayList list;
		private System.Collections.Hashtable hash;

		public LLicenseCollection() {
			list = new System.Collections.ArrayList();
			hash = new System.Collections.Hashtable();
		}

		/// <summary>
		/// Add new license to collection
		/// </summary>
		/// <param name="value">new license to add</param>
		/// <returns>license index in collection</returns>
		public int Add(LLicense value) {
			if (value == null) throw new System.ArgumentNullException();

			// An entry with the same Id is overwritten, not rejected, so GetById returns the
			// latest licence.
			hash[value.Id] = value;
			return list.Add(value);
		}

		public void AddRange(System.Collections.ICollection c) {
			// Only the items appended by this call are added to the Id lookup.
			int oldIndex = list.Count;
			list.AddRange(c);
			for (int i = oldIndex; i < list.Count; i++) {
				LLicense l = list[i] as LLicense;
				hash[l.Id] = l;
			}
		}

		/// <summary>
		/// Ínserts license in the specified index
		/// </summary>
		/// <param name="index">index to insert</param>
		/// <param name="value">license to insert</param>
		public void Insert(int index, LLicense value) {
			if (value == null) throw new System.ArgumentNullException();

			list.Insert(index, value);
			hash[value.Id] = value;
		}

		/// <summary>
		/// Removes the specified license
		/// </summary>
		/// <param name="value">license to remove</param>
		public void Remove(LLicense value) {
			if (value == null) throw new System.ArgumentNullException();

			list.Remove(value);
			hash.Remove(value.Id);
		}

		public void RemoveAt(int index) {
			// Fetch the licence before removing it from the list, since its Id is needed to clear
			// the lookup.
			LLicense l = (LLicense)list[index];
			hash.Remove(l.Id);
			list.RemoveAt(index);
		}

		/// <summary>
		/// Returns true if license is found in the collection,
		/// if not - returns false
		/// </summary>
		/// <param name="value">license to find</param>
		/// <returns>true if license is found</returns>
		public bool Contains(LLicense value) {
			if (value == null) return false;

			return list.Contains(value);
		}
		/// <summary>
		/// Searches the Id lookup, unlike Contains(LLicense), which searches the list with Equals.
		/// </summary>
		public bool Contains(System.Guid Id) {
			return hash.Contains(Id);
		}

		public LLicense GetById(System.Guid Id) {
			// Returns null when no licence has this Id.
			return (LLicense)hash[Id];
		}

		/// <summary>
		/// If license is found returns its index in the collection,
		/// if not - returns -1
		/// </summary>
		/// <param name="value">license to find</param>
		/// <returns>license index</returns>
		public int IndexOf(LLicense value) {
			if (value == null) return -1;

			return list.IndexOf(value);
		}

		/// <summary>
		/// Sort list using default comparer
		/// </summary>
		public void Sort() {
			// Uses LLicense.CompareTo. ArrayList.Sort is not stable, so licences with equal keys
			// may swap places. The lookup holds no indices and stays valid.
			list.Sort();
		}

		/// <summary>
		/// Sort list using given comparer
		/// </summary>
		/// <param name="comparer">comparer</param>
		public void Sort(System.Collections.IComparer comparer) {
			list.Sort(comparer);
		}

		public LLicense this[int index] {
			get { return (LLicense)list[index]; }
			set {
				if (value == null) throw new System.ArgumentNullException();

				list[index] = value;
				hash[value.Id] = value;
			}
		}
		/// <summary>
		/// function clears list and id lookup
		/// </summary>
		public void Clear() {
			list.Clear();
			hash.Clear();
		}
		/// <summary>
		/// returns true if list is synchronized, otherwise false
		/// </summary>
		public bool IsSynchronized {
			get { return list.IsSynchronized; }
		}
		/// <summary>
		/// returns count of items in collection
		/// </summary>
		public int Count {
			get { return list.Count; }
		}
		/// <summary>
		/// copy items to array, begining from index
		/// </summary>
		/// <param name="array">dest array</param>
		/// <param name="index">start index</param>
		public void CopyTo(System.Array array, int index) {
			list.CopyTo(array, index);
		}
		/// <summary>
		/// object, that used as a syncronization root
		/// </summary>
		public object SyncRoot {
			get { return list.SyncRoot; }
		}
		/// <summary>
		/// returns enumerator
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() {
			return list.GetEnumerator();
		}

		public bool IsReadOnly {
			get { return false; }
		}

		object System.Collections.IList.this[int index] {
			get { return this[index]; }
			set {
				if (value == null) throw new System.ArgumentNullException();
				if (!(value is LLicense)) throw new System.ArgumentException();
				this[index] = (LLicense)value;
			}
		}
		void System.Collections.IList.Insert(int index, object value) {
			if (value == null) throw new System.ArgumentNullException();
			if (!(value is LLicense)) throw new System.ArgumentException();
			Insert(index, (LLicense)value);
		}
		void System.Collections.IList.Remove(object value) {
			if (value == null) throw new System.ArgumentNullException();
			if (!(value is LLicense)) throw new System.ArgumentException();
			Remove((LLicense)value);
		}
		bool System.Collections.IList.Contains(object value) {
			if (value == null) return false;
			// A value that is not a licence throws here rather than returning false.
			if (!(value is LLicense)) throw new System.ArgumentException();
			return Contains((LLicense)value);
		}
		int System.Collections.IList.IndexOf(object value) {
			if (value == null) return -1;
			if (!(value is LLicense)) throw new System.ArgumentException();
			return IndexOf((LLicense)value);
		}
		int System.Collections.IList.Add(object value) {
			// Null fails this type test, so it throws ArgumentException rather than
			// ArgumentNullException.
			if (!(value is LLicense)) throw new System.ArgumentException();
			return Add((LLicense)value);
		}
		public bool IsFixedSize {
			get { return false; }
		}

	}
}
