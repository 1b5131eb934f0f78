using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>
	/// The expressions of scripts, as the client checks them: an expression is computed by the
	/// expression engine (lanvaria.Objects.Eval) over sample values of the script's variables; the
	/// catalogue the expression editor offers is the engine's operations.
	/// </summary>
	public static class ExpArg
	{
		private static readonly string[][] s_Groups = new string[][]
		{
			new string[] { "Арифметические", "+", "сложение, соединение строк", "-", "вычитание", "*", "умножение", "/", "деление", "%", "остаток от деления" },
			new string[] { "Сравнения", "==", "равно", "!=", "не равно", "<", "меньше", ">", "больше", "<=", "не больше", ">=", "не меньше" },
			new string[] { "Логические", "&&", "и", "||", "или", "!", "не", "in", "входит в список" },
		};

		/// <summary>The chapters of the catalogue (one: the operations of expressions).</summary>
		public static List<CIntString> GetFunctionChapters(object filter)
		{
			List<CIntString> l = new List<CIntString>();
			l.Add(new CIntString(0, Lang.Get("cli.controls.expression.operations", "Операции")));
			return l;
		}

		/// <summary>The groups of a chapter.</summary>
		public static List<CIntString> GetFunctionGroups(int chapter, object filter)
		{
			List<CIntString> l = new List<CIntString>();
			if (chapter != 0) return l;
			for (int i = 0; i < s_Groups.Length; i++)
				l.Add(new CIntString(i, s_Groups[i][0]));
			return l;
		}

		/// <summary>The entries of a group: {text to insert, description}.</summary>
		public static List<string[]> GetFunctionsInGroup(int group)
		{
			List<string[]> l = new List<string[]>();
			if (group < 0 || group >= s_Groups.Length) return l;
			for (int i = 1; i + 1 < s_Groups[group].Length; i += 2)
				l.Add(new string[] { s_Groups[group][i], s_Groups[group][i + 1] });
			return l;
		}

		/// <summary>Whether an expression computes over the variables of vbb (an unknown variable or a wrong operation makes it invalid).</summary>
		public static bool Valid(string expression, CVariablesBlackBox vbb)
		{
			if (string.IsNullOrEmpty(expression) || expression.Trim() == "") return false;
			try
			{
				Eval.Calculate(expression, vbb);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A template (text with [variable] in it) as an expression: the text parts as strings
		/// joined by + with the variables. ok tells whether the template was well formed, error why not.
		/// </summary>
		public static string TemplateToExpression(string template, CVariablesBlackBox vbb, ref bool ok, ref string error)
		{
			ok = true;
			error = "";
			if (string.IsNullOrEmpty(template)) return "\"\"";
			List<string> parts = new List<string>();
			StringBuilder text = new StringBuilder();
			int i = 0;
			while (i < template.Length)
			{
				char c = template[i];
				if (c == '[')
				{
					int end = template.IndexOf(']', i + 1);
					if (end < 0)
					{
						ok = false;
						error = "']' expected";
						text.Append(template.Substring(i));
						break;
					}
					if (text.Length > 0) { parts.Add(Quote(text.ToString())); text.Length = 0; }
					parts.Add(template.Substring(i, end - i + 1));
					i = end + 1;
					continue;
				}
				text.Append(c);
				i++;
			}
			if (text.Length > 0) parts.Add(Quote(text.ToString()));
			return parts.Count == 0 ? "\"\"" : string.Join(" + ", parts.ToArray());
		}

		private static string Quote(string s)
		{
			return s.Contains("\"") ? "'" + s + "'" : "\"" + s + "\"";
		}
	}

	/// <summary>The variables an expression is checked over: a name and a sample value of its type each.</summary>
	public class CVariablesBlackBox : ExpressionContext
	{
		private readonly Hashtable m_Values;
		private readonly bool m_AllowUnknown;

		/// <param name="values">Sample values by variable name.</param>
		/// <param name="allowunknown">Whether a name that is no variable reads as empty (else it fails the expression).</param>
		public CVariablesBlackBox(Hashtable values, bool allowunknown)
		{
			m_Values = values ?? new Hashtable();
			m_AllowUnknown = allowunknown;
		}

		public override object Get(string key)
		{
			if (m_Values.Contains(key)) return m_Values[key];
			if (m_AllowUnknown) return "";
			throw new KeyNotFoundException(key);
		}
	}

	/// <summary>Copies of the script model's values: an editor works on a copy and keeps it only when its dialog is confirmed.</summary>
	public static class ScriptValueCopy
	{
		/// <summary>A deep copy of a (serialisable) value of a script.</summary>
		public static object GetAnotherExample(this object value)
		{
			if (value == null) return null;
			BinaryFormatter bf = new BinaryFormatter();
			using (MemoryStream ms = new MemoryStream())
			{
				bf.Serialize(ms, value);
				ms.Position = 0;
				return bf.Deserialize(ms);
			}
		}
	}
}
