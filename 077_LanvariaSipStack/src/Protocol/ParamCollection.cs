using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>Holds parameters and provides functionality to acces parameters.</summary>
	public class ParamCollection : IEnumerable<SipParameter> {
		/// <summary>Constructs new empty parameter collection instance.</summary>
		public ParamCollection() {}

		/// <summary>Copies all parameters from specified collection.</summary>
		/// <param name="collection">A parameter collection from where copyies all parameters.</param>
		public void CopyFrom(ParamCollection collection) {
			// Each parameter is copied into a new object, so later edits to one collection never
			// affect the other.
			if (collection == null) {
				throw new ArgumentNullException("collection");
			}
			Clear();

			SipParameter newParam = null;
			foreach (SipParameter sourceParam in collection.m_params) {
				newParam = new SipParameter();
				newParam.CopyFrom(sourceParam);
				m_params.Add(newParam);
			}
		}

		/// <summary>Parses specified paramater list string.</summary>
		/// <param name="str">Parameter list string to parse.</param>
		/// <remarks>
		/// <b>str</b> parameter is the part after header name ':'.
		/// For example str = "tag=123asddsa;param1=jdjfh;param2".
		/// </remarks>
		public void Parse(string str) {
			Parse(str, ';');
		}

		/// <summary>Parses specified paramater list string.</summary>
		/// <param name="str">Parameter list string to parse.</param>
		/// <param name="separator">Parameter separator. Normally ';' or ','.</param>
		/// <remarks>
		/// <b>str</b> parameter is the part after header name ':'.
		/// For example str = "tag=123asddsa;param1=jdjfh;param2".
		/// </remarks>
		public void Parse(string str,char separator) {
			// Parsing always replaces the current contents, even when the input is null or empty.
			Clear();

			if(str == null || str.Length == 0){
				return;
			}

			int beginPos = 0;
			int pos      = 0;
			while(beginPos < str.Length){
				string param = null;

				// Separators inside quoted text are skipped, so a quoted value may contain ';' or
				// ','.
				pos = ParserTools.FindOutsideOfQuoted(str,separator,beginPos);
				if(pos == -1){
					// With no separator left, the rest of the string is the last parameter and the
					// loop ends.
					param    = str.Substring(beginPos).Trim();
					beginPos = str.Length;
				}
				else{
					param    = str.Substring(beginPos,pos - beginPos).Trim();
					// Stepping past the separator; a trailing separator ends the loop with nothing
					// more added.
					beginPos = pos + 1;
				}

				SipParameter newParam = new SipParameter();
				// Empty or malformed pieces, as between ";;", are dropped without error.
				if (newParam.Parse(param)) {
					m_params.Add(newParam);
				}
			}
		}

		/// <summary>Converts paramater collection to it's string presentation. An example: "tag=15adsa;param=dfh5450".</summary>
		public override string ToString() {
			return ToString(";");
		}

		/// <summary>Converts paramater collection to it's string presentation. An example: "tag=15adsa;param=dfh5450".</summary>
		/// <param name="separator">Parameter separator.</param>
		public string ToString(string separator) {
			StringBuilder text = new StringBuilder();

			bool first = true;
			foreach (SipParameter param in m_params) {
				if (!first) {
					// The separator goes between items only, so "a;b" never gets a leading or
					// trailing one.
					text.Append(separator);
				}
				text.Append(param.ToString());

				first = false;
			}

			return text.ToString();
		}
		
		#region Methods
		/// <summary>Gets the number of defined parameters.</summary>
		public int Count {
			get {return m_params.Count;}
		}

		/// <summary>Removes all parameters.</summary>
		public void Clear(){
			m_params.Clear();
		}

		/// <summary>
		/// Gets parameter by name. If parameter with specified name is not found returns null.
		/// </summary>
		/// <remarks>This is a convenience indexer for Get(). If name is null, then null is returned.</remarks>
		public string this[string name] {
			get {
				return Get(name);
			}
			set {
				// Method throws exception if name is null.
				Set(name, value);
			}
		}

		/// <summary>
		/// Gets specified parameter value. Returns null if no such paramter is found.
		/// </summary>
		/// <param name="name">Parameter name.</param>
		/// <returns> Returns specified parameter value, or null if no such parameter exists.</returns>
		public string Get(string name) {
			SipParameter param = FindParameter(name);
			if (param == null) {
				return null;
			}
			return param.Value;
		}

		/// <summary>Set parameter value. If <b>value</b> parameter is null, then corresponding parameter is removed.</summary>
		/// <param name="name">Parameter name</param>
		/// <param name="value">Parameter value.</param>
		/// <exception cref="ArgumentNullException"><b>name</b> parameter is null.</exception>
		public void Set(string name,string value) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// if new value is null then we must remove that parameter.
			if (value == null) {
				// A null value removes the parameter instead of storing it.
				Remove(name);
				return;
			}

			// Replace existing parameter value
			SipParameter existingParam = FindParameter(name);
			if (existingParam != null) {
				// Names match case-insensitively, so setting "TAG" updates an existing "tag" and
				// keeps its stored spelling.
				existingParam.Value = value;
			}
			else {
				// Create new parameter.
				existingParam = new SipParameter();
				existingParam.Name = name;
				existingParam.Value = value;
				m_params.Add(existingParam);
			}
		}

		/// <summary>Removes specified paramerer. If parameter doesn't exist, no action is taken.</summary>
		/// <param name="name">Parameter name.</param>	
		/// <exception cref="ArgumentNullException"><b>name</b> parameter is null.</exception>
		public void Remove(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// Only the first match is removed; duplicates added through Collection stay.
			SipParameter param = FindParameter(name);
			if (param != null) {
				m_params.Remove(param);
			}
		}

		/// <summary>Check if this list contains parameter with specified name.</summary>
		/// <param name="name">Parameter name.</param>
		/// <returns>Returns true if specified paramater exists, otherwise false.</returns>
		/// <exception cref="ArgumentNullException"><b>name</b> parameter is null.</exception>
		public bool Contains(string name) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			// A parameter with no value holds an empty string, not null, so it still counts as
			// present.
			return (this[name] != null);
		}

		#endregion


		#region Properties


		/// <summary>Gets all defined parameters.</summary>
		public List<SipParameter> Collection {
			// This exposes the live list, so changes made through it bypass the checks in Set.
			get {return m_params;}
		}
		
		#endregion

		#region internal methods


		
		/// <summary>Finds parameter with the specified name.</summary>
		/// <param name="name">Parameter name.</param>
		/// <returns>Returns matching parameter or null if parameter isn't existing.</returns>
		private SipParameter FindParameter(string name) {
			// A null or empty name never matches, even a parameter whose name is empty.
			if (name != null && name.Length > 0) {
				foreach (SipParameter param in m_params) {
					if(ParserTools.StringsAreEqual(false,name,param.Name)) {
						return param;
					}
				}
			}

			return null;
		}

		#endregion
		
		#region IEnumerable Members

		public IEnumerator<SipParameter> GetEnumerator() {
			return m_params.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return m_params.GetEnumerator();
		}

		#endregion


		#region member variables
		
		/// <summary>Holds parameters.</summary>
		private List<SipParameter> m_params = new List<SipParameter>();
		
		#endregion
	}
}
