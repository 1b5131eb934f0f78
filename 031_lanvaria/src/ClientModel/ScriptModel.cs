using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// What a script argument is: a constant, a variable, an expression, a template of data, a
	/// query. The editors name the kinds in several ways; each name below is one of the kinds.
	/// The editors also combine them as flags to say which kinds they allow.
	/// </summary>
	[Flags]
	public enum EArgumentType
	{
		None = 0,
		Const = 1,
		Variable = 2,
		Expression = 4,
		Template = 8,
		Query = 16,
		Function = 32,
		ImageFileName = 64,
		All = Const | Variable | Expression | Template | Query | Function,
		AllArgTypeSys = All,

		Constant = Const,
		ConstantValue = Const,
		ctConstant = Const,
		vConstant = Const,
		value = Const,
		Value = Const,
		ValueFirst = Const,
		String = Const,
		atString = Const,
		allow_const = Const,
		Указанное = Const,
		Var = Variable,
		allow_var = Variable,
		symbolvariable = Variable,
		Self = Variable,
		ctExpression = Expression,
		Accordence = Expression,
		ШаблонДанных = Template,
		ctQuery = Query,
		SqlQuery = Query,
	}

	public partial class CArgument
	{
		private EArgumentType m_ArgType = EArgumentType.Const;
		private CVariable m_Variable;

		public CArgument()
		{
		}

		public CArgument(EArgumentType argtype)
		{
			m_ArgType = argtype;
		}

		/// <summary>What the argument is: a constant (Value), a variable (Variable) or an expression (Value holds its text).</summary>
		public EArgumentType ArgType { get { return m_ArgType; } set { m_ArgType = value; } }
		/// <summary>The variable when the argument is a variable.</summary>
		public CVariable Variable { get { return m_Variable; } set { m_Variable = value; } }

		private string m_Expression = "";
		private string m_Template = "";
		private string m_QueryString = "";
		private string m_QueryField = "";
		private EFunctionType m_Function = EFunctionType.None;

		public string Expression { get { return m_Expression; } set { m_Expression = value ?? ""; } }
		/// <summary>Text with [variables] in it (turned into an expression by ExpArg.TemplateToExpression).</summary>
		public string Template { get { return m_Template; } set { m_Template = value ?? ""; } }
		public string QueryString { get { return m_QueryString; } set { m_QueryString = value ?? ""; } }
		public string QueryField { get { return m_QueryField; } set { m_QueryField = value ?? ""; } }
		public EFunctionType Function { get { return m_Function; } set { m_Function = value; } }

		/// <summary>A copy of an argument (null for none): an editor works on it.</summary>
		public static CArgument GetAnotherExample(CArgument arg)
		{
			return arg == null ? null : (CArgument)ScriptValueCopy.GetAnotherExample(arg);
		}

		public override string ToString()
		{
			switch (m_ArgType)
			{
				case EArgumentType.Variable: return m_Variable == null ? "" : m_Variable.Name;
				case EArgumentType.Expression: return "= " + m_Expression;
				case EArgumentType.Template: return m_Template;
				case EArgumentType.Query: return m_QueryString;
				case EArgumentType.Function: return new CFunction(m_Function).ToString();
				default: return Value is DateTime ? ((DateTime)Value).ToString("g") : Convert.ToString(Value);
			}
		}
	}

	/// <summary>The functions of the script engine an argument may be.</summary>
	public enum EFunctionType
	{
		None = 0,
		/// <summary>The value of the argument's expression.</summary>
		Calculation = 1,
		/// <summary>The date and time the script runs at.</summary>
		CurrentDateTime = 2,
	}

	/// <summary>A function of the script engine, as the argument editor lists it.</summary>
	[Serializable]
	public class CFunction : IComparable
	{
		private EFunctionType m_Type;

		public CFunction(EFunctionType type)
		{
			m_Type = type;
		}

		public EFunctionType Type { get { return m_Type; } }

		/// <summary>Whether scripts of a kind have the function (all kinds have every one).</summary>
		public static bool ContainsInScriptType(EFunctionType type, EScriptType script)
		{
			return type != EFunctionType.None;
		}

		/// <summary>By caption, as the argument editor's sorted list shows them.</summary>
		public int CompareTo(object obj)
		{
			return String.Compare(ToString(), obj == null ? null : obj.ToString(), StringComparison.CurrentCulture);
		}

		public override string ToString()
		{
			switch (m_Type)
			{
				case EFunctionType.Calculation: return Lang.Get("cli.controls.function.calculation", "Вычисление");
				case EFunctionType.CurrentDateTime: return Lang.Get("cli.controls.function.currentdatetime", "Текущие дата и время");
			}
			return m_Type.ToString();
		}
	}

	/// <summary>A choice of a menu: the value (argument) that chooses it and the object it goes on to.</summary>
	[Serializable]
	public class CMenuPair
	{
		private CArgument m_Argument;
		private CObjectH m_Object;
		private int m_Index;

		public CMenuPair()
		{
		}

		public CMenuPair(CArgument argument, CObjectH obj, int index)
		{
			m_Argument = argument;
			m_Object = obj;
			m_Index = index;
		}

		public CArgument Argument { get { return m_Argument; } set { m_Argument = value; } }
		/// <summary>The object the choice goes on to (a CObjectH of the script).</summary>
		public CObjectH Object { get { return m_Object; } set { m_Object = value; } }
		public int Index { get { return m_Index; } set { m_Index = value; } }
	}

	/// <summary>The choices of a menu.</summary>
	[Serializable]
	public class CMenuPairArray
	{
		private ArrayList m_Arr = new ArrayList();

		/// <summary>The choices (CMenuPair).</summary>
		public ArrayList Arr { get { return m_Arr; } set { m_Arr = value ?? new ArrayList(); } }

		public override string ToString()
		{
			return "(" + m_Arr.Count + ")";
		}
	}
}

namespace lanvaria.Service.ScriptLogicSpace.Talk
{
	/// <summary>An answer of a one-of-several question and the object it goes on to.</summary>
	[Serializable]
	public class CRadioPair
	{
		private string m_RadioLabel = "";
		private object m_RadioObject;

		public CRadioPair()
		{
		}

		public CRadioPair(string label, object obj)
		{
			RadioLabel = label;
			m_RadioObject = obj;
		}

		public string RadioLabel { get { return m_RadioLabel; } set { m_RadioLabel = value ?? ""; } }
		public object RadioObject { get { return m_RadioObject; } set { m_RadioObject = value; } }
	}

	/// <summary>The answers of a one-of-several question.</summary>
	[Serializable]
	public class CRadioPairArray
	{
		private ArrayList m_Arr = new ArrayList();

		public ArrayList Arr { get { return m_Arr; } set { m_Arr = value ?? new ArrayList(); } }

		public override string ToString()
		{
			return "(" + m_Arr.Count + ")";
		}
	}

	/// <summary>An answer of a several-of-several question.</summary>
	[Serializable]
	public class CCheckString
	{
		private string m_CheckLabel = "";

		public CCheckString()
		{
		}

		public CCheckString(string label)
		{
			CheckLabel = label;
		}

		public string CheckLabel { get { return m_CheckLabel; } set { m_CheckLabel = value ?? ""; } }
	}

	/// <summary>The answers of a several-of-several question.</summary>
	[Serializable]
	public class CCheckArray
	{
		private ArrayList m_Arr = new ArrayList();

		public ArrayList Arr { get { return m_Arr; } set { m_Arr = value ?? new ArrayList(); } }

		public override string ToString()
		{
			return "(" + m_Arr.Count + ")";
		}
	}
}
