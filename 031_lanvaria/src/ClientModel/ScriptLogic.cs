using System;
using System.Collections;
using System.Globalization;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// The type of a script variable or value; the editors combine them as flags to say which
	/// types they allow. The value editors and the variable editors name the same types in their
	/// own ways (vtString, String, STRING): those names are one value.
	/// </summary>
	[Flags]
	public enum EVarType
	{
		None = 0,
		Number = 1,
		String = 2,
		DateTime = 4,
		/// <summary>A field of a table (a database field).</summary>
		DBField = 8,
		/// <summary>The variables the service gives every script; they cannot be renamed or deleted.</summary>
		ServiceVariables = 16,
		/// <summary>A number that is not whole.</summary>
		vtDouble = 32,
		/// <summary>A regular expression.</summary>
		vtRegExp = 64,
		/// <summary>An array (a list of values).</summary>
		Array = 128,
		/// <summary>The value is a variable / a constant / a function (what an argument may be).</summary>
		Variable = 256,
		Constant = 512,
		Function = 1024,
		/// <summary>The result of a query of a table.</summary>
		TableQuery = 2048,
		All = Number | String | DateTime | DBField | ServiceVariables | vtDouble | vtRegExp,
		/// <summary>All the variables but those of the service.</summary>
		VarsWithoutDev = Number | String | DateTime | DBField,

		NUMBER = Number,
		STRING = String,
		DATETIME = DateTime,
		TABLEFIELD = DBField,
		vtInteger = Number,
		vtString = String,
		vtDateTime = DateTime,
		Int = Number,
		Numeric = Number,
		D_INTEGER = Number,
		Str = String,
		Text = String,
		userstring = String,
		D_STRING = String,
		D_MEMO = String,
		Строка = String,
		Field = DBField,
		Var = Variable,
		Const = Constant,
		Global = ServiceVariables,
		Local = VarsWithoutDev,
	}

	/// <summary>Where a script variable lives: in one run of the script, the session, or globally.</summary>
	public enum EVarLoc
	{
		Local,
		Session,
		Global,
	}

	/// <summary>A variable of a script.</summary>
	[Serializable]
	public class CVariable
	{
		private Guid m_Id = Guid.NewGuid();
		private string m_Name;
		private EVarType m_VarType;
		private EVarLoc m_VarLocation = EVarLoc.Local;

		public CVariable(string name, EVarType vartype)
		{
			m_Name = name;
			m_VarType = vartype;
		}

		public Guid Id { get { return m_Id; } }
		public string Name { get { return m_Name; } set { m_Name = value; } }
		public EVarType VarType { get { return m_VarType; } set { m_VarType = value; } }
		public EVarLoc VarLocation { get { return m_VarLocation; } set { m_VarLocation = value; } }

		public override string ToString()
		{
			return m_Name;
		}
	}

	/// <summary>What the script editors see of a script: its variables and the service's.</summary>
	[Serializable]
	public partial class CScriptHandle
	{
		private ArrayList m_Variables = new ArrayList();
		private ArrayList m_ServiceVariables = new ArrayList();

		/// <summary>The script's own variables (CVariable).</summary>
		public ArrayList Variables { get { return m_Variables; } }
		/// <summary>The service variables the script can read (CVariable).</summary>
		public ArrayList ServiceVariables { get { return m_ServiceVariables; } }
	}

	/// <summary>An argument of a script block: here a constant value of a type.</summary>
	[Serializable]
	public partial class CArgument
	{
		private object m_Value = "";
		private EVarType m_VarType = EVarType.String;

		public object Value { get { return m_Value; } set { m_Value = value; } }
		public EVarType VarType { get { return m_VarType; } set { m_VarType = value; } }

		/// <summary>Makes the argument the string constant text.</summary>
		public void MakeConstFromText(string text)
		{
			m_Value = text;
			m_VarType = EVarType.String;
		}

		/// <summary>Converts the value to a number (0 when it is no number).</summary>
		public void ForceValueDouble()
		{
			double d;
			string s = Convert.ToString(m_Value, CultureInfo.InvariantCulture).Trim().Replace(',', '.');
			m_Value = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
			m_VarType = EVarType.vtDouble;
		}

		public void ForceValueString()
		{
			m_Value = Convert.ToString(m_Value, CultureInfo.InvariantCulture);
			m_VarType = EVarType.String;
		}

		/// <summary>Converts the value to a date and time (now when it is no date).</summary>
		public void ForceValueDateTime()
		{
			DateTime dt;
			if (!(m_Value is DateTime))
				m_Value = DateTime.TryParse(Convert.ToString(m_Value), out dt) ? dt : DateTime.Now;
			m_VarType = EVarType.DateTime;
		}
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk.Common
{
	/// <summary>The identity of an element of a talk script's form (the form designers' CFormData.CurrentControlId).</summary>
	public interface IFormIdentificator
	{
	}
}
