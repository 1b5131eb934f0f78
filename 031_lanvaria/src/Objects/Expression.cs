/*
 * Represents and evaluates expression trees. Leaf operands wrap an int, decimal, bool, string or
 * object list, or look a name up in an ExpressionContext, and their Execute returns that raw
 * value. A Binary operation executes one or two child expressions and replaces a null result with
 * a default picked from the other side's type. It then sorts the values into one common type and
 * passes them to a type-specific method that switches on the operator string. That method returns
 * a new Operand, or throws for an operator the type does not support.
 */
using System;
using static lanvaria.Objects.Expression.Operand;

namespace lanvaria.Objects
{
	/// <summary>
	/// Execute gives the node's value for a context; IsOperation is false for operand leaves and
	/// true for operators.
	/// </summary>
	public abstract class Expression {

		public abstract class Operand : Expression {
			public class Num : Operand {
				private int value;
			
				public override bool IsOperation {
					get { return false; }
				}
			
				public Num(int x) {
					value = x;
				}

				public override Object  Execute(ExpressionContext context ) {
					return value;
				}

				public override String ToString() {
					return value.ToString();
				}
			}
			public class NumDec : Operand {
				private decimal value;

				public override bool IsOperation {
					get { return false; }
				}

				public NumDec(decimal x) {
					value = x;
				}

				public override Object Execute(ExpressionContext context) {
					return value;
				}

				public override String ToString() {
					return value.ToString();
				}
			}
			public class Bool : Operand {
				private bool value;

				public override bool IsOperation {
					get { return false; }
				}

				public Bool(bool x) {
					value = x;
				}

				public override Object Execute(ExpressionContext context) {
					return value;
				}
			
				public override String ToString() {
					if(value)
						return "true";
					else
						return "false";
				}
			}
			public class Str : Operand {
				private String value;

				public override bool IsOperation {
					get { return false; }
				}

				public Str(String x) {
					value = x;
				}

				public override Object Execute(ExpressionContext context) {
					return value;
				}

				public override String ToString() {
					return value;
				}
			}
			public class List : Operand {
				/// <summary>
				/// Holds the list object passed in, not a copy, so Exec2List can append to it.
				/// </summary>
				private System.Collections.Generic.List<Object> value;
			
				public override bool IsOperation {
					get { return false; }
				}
			
				public List(System.Collections.Generic.List<Object> list) {
					value = list;
				}
			
				public override Object Execute(ExpressionContext context) {
					return value;
				}
			
				/// <summary>
				/// Shows only the element count, e.g. "3" for three items.
				/// </summary>
				public override string ToString() {
					return string.Format("{0}", value.Count);
				}
			}
			public class Var : Operand {
				private String name;

				public override bool IsOperation {
					get { return false; }
				}

				public Var(String name) {
					this.name = name;
				}

				/// <summary>
				/// The result for an unknown name depends on ExpressionContext.Get; a null result
				/// is later replaced by UpdateArgs or by the one-operand Execute.
				/// </summary>
				public override Object Execute(ExpressionContext context) {
					return context.Get(name);
				}
			
				public override String ToString() {
					return "["+name+"]";
				}
			}
		}

		public abstract class Operation : Expression {
			/// <summary>
			/// Key is the operator text that each Exec method switches on; Binary reports an
			/// OperandCount of 2 even when it is used as a one-operand operator through Execute(a,
			/// context).
			/// </summary>
			public abstract string Key { get; }
			public abstract int OperandCount { get; }

			public class Binary : Operation {
				private Expression x1;
				private Expression x2;
				private String op;

				public override bool IsOperation {
					get { return true; }
				}

				public override string Key {
					get { return this.op; }
				}

				public override int OperandCount {
					get { return 2; }
				}

				private enum EOperandType { otDiffer, otString, otInt, otBool, otList, otDecimal };

				/// <summary>
				/// Leaves both operands null, so only the Execute overloads that take expressions
				/// can be used with an object built this way.
				/// </summary>
				public Binary(String oper) {
					x1 = null;
					x2 = null;
					op = oper;
				}

				public Binary(Expression a, Expression b, String oper) {
					x1 = a;
					x2 = b;
					op = oper;
				}

				/// <summary>
				/// A null counts as a string, and long, ulong, float and double all count as
				/// decimal; any other type is otDiffer.
				/// </summary>
				EOperandType Get1CommonType(Object o1) {
					if(o1 == null) return EOperandType.otString;
				
					if(o1 is String)  return EOperandType.otString;
					if(o1 is int)     return EOperandType.otInt;
					if(o1 is decimal || o1 is double || o1 is float || o1 is Int64 || o1 is UInt64) return EOperandType.otDecimal;
					if(o1 is Boolean) return EOperandType.otBool;
					if(o1 is System.Collections.Generic.List<Object>) return EOperandType.otList;

					return EOperandType.otDiffer;
				}

				/// <summary>
				/// Every string operator is rejected when there is only one operand.
				/// </summary>
				Operand Exec1Str(String s1) {
					throw new Exception("Illegal string(1) operator: " + op);
				}
			
				Operand Exec1Bool(Boolean q1) {
					switch(op) {
						case "!":
							return new Bool(!q1);
						default:
							throw new Exception("Illegal bool(1) operator: " + op);
					}
				}
			
				/// <summary>
				/// Unary plus returns the value unchanged and unary minus negates it, e.g. -(5)
				/// gives Num(-5).
				/// </summary>
				Operand Exec1Num(int n1) {
					switch(op) {
						case "+":
							return new Num(n1);
						case "-":
							return new Num(-n1);
						default:
							throw new Exception("Illegal int(1) operator: " + op);
					}
				}
				Operand Exec1Decimal(decimal n1) {
					switch (op) {
						case "+":
							return new NumDec(n1);
						case "-":
							return new NumDec(-n1);
						default:
							throw new Exception("Illegal int(1) operator: " + op);
					}
				}
				Operand Exec1List(object o1) {
					throw new Exception("Illegal list(1) operator: " + op);
				}
				Operand Exec1Differ(object o1) {
					throw new Exception("Illegal differ(1) operator: " + op);
				}
			

				/// <summary>
				/// The checks run in order, so the first match wins. A list on either side gives
				/// otList before any null test. 3 and 2.5m give otDecimal, and "3" with 2 gives
				/// otString because a string beats a number.
				/// </summary>
				EOperandType Get2CommonType(Object o1, Object o2) {
					if (o1 is System.Collections.Generic.List<Object> || o2 is System.Collections.Generic.List<Object>) return EOperandType.otList;
						if (o1 == null || o2 == null)														return EOperandType.otString;
						if (o1 is string || o2 is string)													return EOperandType.otString;
						if (o1 is int && o2 is int)															return EOperandType.otInt;
						if ((o1 is int || o1 is decimal || o1 is double || o1 is float || o1 is Int64)
						&&  (o2 is int || o2 is decimal || o2 is double || o2 is float || o2 is Int64))		return EOperandType.otDecimal;
						if (o1 is bool && o2 is bool)														return EOperandType.otBool;

					return EOperandType.otDiffer;
				}

				Operand Exec2Str(String s1, String s2) {
					System.Collections.Generic.List<Object> list;
					decimal n1, n2;
					switch(op) {
						case "==":
						case "in":
							// With two strings, "in" is plain equality.
							return new Bool(s1 == null ? s2 == null : s1.Equals(s2));
						case "!=":
							return new Bool(s1 == null ? s2 != null : !s1.Equals(s2));
						case "+":
							// A null side acts as empty, e.g. "ab" + null gives "ab".
							return new Str(s1 == null ? s2 : s1 + (s2 == null ? "" : s2));
						case ",":
							list = new System.Collections.Generic.List<Object>();
							list.Add(s1);
							// Equal values are kept once: "x" , "x" gives a one-item list.
							if(s1 != s2) list.Add(s2);
							return new List(list);
					}
					// Other operators fall back to numbers when both strings parse as decimals.
					// For example, "10" < "9" compares 10 with 9 and gives false, not an ordinal
					// string result.
					if(decimal.TryParse(s1, out n1) && decimal.TryParse(s2, out n2)) {
						return Exec2Decimal(n1, n2);
					}
					throw new Exception(string.Format("Illegal string(2) operator: {0} {1} {2}", s1, op, s2));
				}

				Operand Exec2Bool(Boolean q1, Boolean q2) {
					switch(op) {
						case "&&":
							return new Bool(q1 && q2);
						case "||":
							return new Bool(q1 || q2);
						case "==":
						case "in":
							return new Bool(q1 == q2);
						case "!=":
							return new Bool(q1 != q2);
						// Uses only the right operand and ignores q1.
						case "!":
							return new Bool(!q2);
						case ",":
							System.Collections.Generic.List<Object> list = new System.Collections.Generic.List<Object>();
							list.Add(q1);
							if(q1 != q2) list.Add(q2);
							return new List(list);
						default:
							throw new Exception("Illegal bool(2) operator: " + op);
					}
				}

				Operand Exec2Num(int n1, int n2) {
					switch(op) {
						case "==":
						case "in":
							return new Bool(n1.Equals(n2));
						case "!=":
							return new Bool(!n1.Equals(n2));
						case "<":
							return new Bool(n1 <  n2);
						case "<=":
							return new Bool(n1 <= n2);
						case ">":
							return new Bool(n1 >  n2);
						case ">=":
							return new Bool(n1 >= n2);
						case "+":
							return new Num(n1 + n2);
						case "-":
							return new Num(n1 - n2);
						case "*":
							return new Num(n1 * n2);
						case "/":
							// Integer division truncates, e.g. 7 / 2 gives 3; a zero divisor
							// throws DivideByZeroException.
							return new Num(n1 / n2);
						case "%":
							return new Num(n1 % n2);
						case ",":
							System.Collections.Generic.List<Object> list = new System.Collections.Generic.List<Object>();
							list.Add(n1);
							if(n1 != n2) list.Add(n2);
							return new List(list);
						default:
							throw new Exception("Illegal int(2) operator: " + op);
					}
				}
				Operand Exec2Decimal(decimal n1, decimal n2) {
					switch (op) {
						case "==":
						case "in":
							return new Bool(n1.Equals(n2));
						case "!=":
							return new Bool(!n1.Equals(n2));
						case "<":
							return new Bool(n1 < n2);
						case "<=":
							return new Bool(n1 <= n2);
						case ">":
							return new Bool(n1 > n2);
						case ">=":
							return new Bool(n1 >= n2);
						case "+":
							// A whole result comes back as Num, e.g. 2.5 + 1.5 = 4.0 gives Num(4),
							// while 2.5 + 1 gives NumDec(3.5). A whole value outside the int range
							// makes the (int) cast throw OverflowException.
							decimal d = n1 + n2;
							if ( Math.Floor(d).Equals(d) ) {
								return new Num((int)d);
							}
							return new NumDec(d);
						case "-":
							decimal d2 = n1 - n2;
							if (Math.Floor(d2).Equals(d2)) {
								return new Num((int)d2);
							}
							return new NumDec(d2);
						case "*":
							decimal m = n1 * n2;
							if (Math.Floor(m).Equals(m)) {
								return new Num((int)m);
							}
							return new NumDec(m);
						case "/":
							// 7.5 / 2.5 gives Num(3), 1 / 4 gives NumDec(0.25), and a zero divisor
							// throws DivideByZeroException.
							decimal k = n1 / n2;
							if (Math.Floor(k).Equals(k)) {
								return new Num((int)k);
							}
							return new NumDec(k);
						case "%":
							decimal k2 = n1 % n2;
							if (Math.Floor(k2).Equals(k2)) {
								return new Num((int)k2);
							}
							return new NumDec(k2);
						// Each element is stored as an int when it is whole, so 2.0 , 2.5 gives
						// [2, 2.5]; equal values are added once.
						case ",":
							System.Collections.Generic.List<Object> list = new System.Collections.Generic.List<Object>();
							if (Math.Floor(n1).Equals(n1)) {
								list.Add((int)n1);
							}
							else
							{
								list.Add(n1);
							}
							if (n1 != n2)
							{
								if (Math.Floor(n2).Equals(n2))
								{
									list.Add((int)n2);
								}
								else
								{
									list.Add(n2);
								}
							}
							return new List(list);
						default:
							throw new Exception("Illegal int(2) operator: " + op);
					}
				}

				Operand Exec2List(Object o1, Object o2) {
					System.Collections.Generic.List<Object> list;
					System.Collections.Generic.List<Object> li1 = o1 as System.Collections.Generic.List<Object>;
					System.Collections.Generic.List<Object> li2 = o2 as System.Collections.Generic.List<Object>;
					switch(op) {
						// The merge adds into the left-hand list object itself, or into the right
						// one when only that side is a list. Items already present are skipped,
						// e.g. [1,2] , [2,3] leaves the left list as [1,2,3].
						case ",":
							list = null;
							if(li1 != null && li2 != null) {
								list = li1;
								foreach(Object o in li2) {
									if(!list.Contains(o)) list.Add(o);
								}
							} else if(li1 != null) {
								list = li1;
								if(!list.Contains(o2)) list.Add(o2);
							} else if(li2 != null) {
								list = li2;
								if(!list.Contains(o1)) list.Add(o1);
							}
							return new List(list);
						// The right side must be a list, and membership uses Contains: 2 in [1,2]
						// gives true. A list on the left with a scalar on the right throws.
						case "in":
							System.Collections.Generic.List<Object> li = li2;
							if(li == null) throw new Exception(string.Format("Illegal operand for in(2) operator: {0}", o2));
							return new Bool( li.Contains(o1));
						// With a list on either side, == always gives false and != always gives
						// true, even for the same list.
						case "==":
							return new Bool(false);
						case "!=":
							return new Bool(true);
						default:
							throw new Exception("Illegal list(2) operator: " + op);
					}
				}
			
				/// <summary>
				/// Reached for pairs that fit no other type. "," keeps both values unless they are
				/// Equal. Equality uses Equals on the left value, and two nulls count as equal.
				/// </summary>
				Operand Exec2Differ(Object o1, Object o2) {
					System.Collections.Generic.List<Object> list;
					switch(op) {
						case ",":
							list = new System.Collections.Generic.List<Object>();
							list.Add(o1);
							if(! list.Contains(o2)) list.Add(o2);
							return new List(list);
						case "==":
						case "in":
							if(o1 != null || o2 != null) return new Bool(o1 == null ? false : o1.Equals(o2));
							return new Bool(true);
						case "!=":
							if(o1 != null || o2 != null) return new Bool(o1 == null ? true : !o1.Equals(o2));
							return new Bool(false);
						default:
							throw new Exception("Illegal differ(2) operator: " + op);
					}
				}

				/// <summary>
				/// Returns the Operand built by the two-operand Execute, not its raw value.
				/// </summary>
				public override Object Execute(ExpressionContext context) {
					return Execute(x1, x2, context);
				}
			
				/// <summary>
				/// A null result becomes int.MinValue first, so -null works on that number. A
				/// string always throws. Any other type, including a list, reaches the bool cast,
				/// which throws InvalidCastException unless the value is a bool.
				/// </summary>
				public Operand Execute(Expression a, ExpressionContext context) {
					Object o = a.Execute(context);
					if(o == null) o = GetNullArg(EOperandType.otInt);
					EOperandType type = Get1CommonType(o);
					switch(type) {
						case EOperandType.otString: return Exec1Str (o == null ? null : o.ToString());
						case EOperandType.otInt:    return Exec1Num ((int)o);
						case EOperandType.otDecimal:  return Exec1Decimal(Convert.ToDecimal(o));
						default:                    return Exec1Bool((bool)o);
					}
				}

				private object GetNullArg(EOperandType type) {
					switch(type) {
						// The bool case gives false, so true && null evaluates as true && false.
						case EOperandType.otBool:   return false;
						case EOperandType.otInt:    return int.MinValue;
						case EOperandType.otDecimal: return decimal.MinValue;
						case EOperandType.otString: return "";
						case EOperandType.otList:   return new System.Collections.Generic.List <object>();
						case EOperandType.otDiffer: return null;
					}
					return null;
				}

				/// <summary>
				/// Fills a null side from the other side's type. null + 5 becomes int.MinValue + 5,
				/// null &lt; 3 becomes true, and "a" + null becomes "a" + "". When both are null,
				/// both become int.MinValue, so null == null is true.
				/// </summary>
				private void UpdateArgs(ref Object o1, ref Object o2) {
					if(o1 == null && o2 != null) {
						EOperandType type = Get1CommonType(o2);
						o1 = GetNullArg(type);
					} else if(o1 != null && o2 == null) {
						EOperandType type = Get1CommonType(o1);
						o2 = GetNullArg(type);
					} else if(o1 == null && o2 == null) {
						o1 = GetNullArg(EOperandType.otInt);
						o2 = GetNullArg(EOperandType.otInt);
					}
				}
			
				/// <summary>
				/// Both operands are always executed before dispatch, so &amp;&amp; and || never
				/// skip their right side.
				/// </summary>
				public Operand Execute(Expression a, Expression b, ExpressionContext context) {
					Object o1 = a.Execute(context);
					Object o2 = b.Execute(context);

					if(o1 == null || o2 == null) UpdateArgs(ref o1, ref o2);
					
					EOperandType type = Get2CommonType(o1, o2);
					switch(type) {
						case EOperandType.otString: return Exec2Str (o1 == null ? null : o1.ToString(), o2 == null ? null : o2.ToString());
						case EOperandType.otInt:    return Exec2Num ((int)o1, (int)o2);
						case EOperandType.otDecimal:
							return Exec2Decimal(Convert.ToDecimal(o1), Convert.ToDecimal(o2));
						case EOperandType.otBool:   return Exec2Bool((bool   )o1, (bool   )o2);
						case EOperandType.otList:   return Exec2List(o1, o2);
						case EOperandType.otDiffer: return Exec2Differ(o1, o2);
						default:                    return Exec2Bool((bool   )o1, (bool   )o2);
					}
				}

				/// <summary>
				/// Shows only the operator text, not the operands.
				/// </summary>
				public override String ToString() {
					return op;
				}
			}
		}

		public abstract Object Execute(ExpressionContext context);
		public abstract bool IsOperation { get; }
	}
}
