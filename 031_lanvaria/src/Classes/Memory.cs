/*
 * Estimates how many bytes an object graph or a set of static fields occupies by walking values
 * through reflection and adding fixed sizes per primitive type. Every public sizing method resets
 * m_Counter, makes fresh hashtables and hands them to the private recursive GetObjectSize. That
 * method adds each instance field and each enumerated item, and it remembers class instances so
 * that a repeated reference costs only 4. The static-size methods read the static fields of one
 * type, one assembly or every assembly in an AppDomain, and share one table per call.
 * ForceClearSpace is separate: it trims memory and forces a garbage collection.
 */
using System;
using System.Reflection;
using System.Collections;
using lanvaria.LogServer;
using System.Runtime.InteropServices;

namespace lanvaria.Classes
{
	public class Memory
	{
		/// <summary>
		/// Numbers each visited value in the trace lines written by the recursive overload; each
		/// public sizing method resets it to zero.
		/// </summary>
		static int m_Counter = 0;
		/// <summary>
		/// Gates only the unknown-type summary and the static-field log lines; the per-value trace
		/// lines are written whatever its value.
		/// </summary>
		static bool m_Log = false;
		/// <summary>
		/// Only static members exist, so no instances are created.
		/// </summary>
		private Memory()
		{
		}

		/// <summary>
		/// Calls API.EmptyWorkingSet with ptr and then forces a full collection; when
		/// waitfinalizers is true it also blocks until pending finalizers have run.
		/// </summary>
		public static void ForceClearSpace(IntPtr ptr, bool waitfinalizers)
		{
			API.EmptyWorkingSet(ptr);
			GC.Collect();
			if(waitfinalizers)
				GC.WaitForPendingFinalizers();
		}

		public static void SetLoggingForCounter(bool log)
		{
			m_Log = log;
		}

		/// <summary>
		/// Uses fresh tables on each call, so an object counted in one call is counted again in the
		/// next. After the walk, the full names of value types that had no fixed size are joined
		/// one per line and logged under "MC" only when m_Log is set.
		/// </summary>
		public static int GetObjectSize(Object objectvalue)
		{
			m_Counter = 0;
			Hashtable countedobjects = new Hashtable();
			Hashtable unknown = new Hashtable();
			Hashtable handled = new Hashtable();

			int size = GetObjectSize(0, objectvalue, countedobjects, handled, unknown);

			if(unknown.Count >0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				System.Collections.IDictionaryEnumerator enummer = unknown.GetEnumerator();
				while(enummer.MoveNext())
				{
					Type t = (Type)enummer.Key;
					sb.Append(string.Format("{0}\r\n", t.FullName));
				}
				if(m_Log)
					CommonLog.Write("MC", sb.ToString());
			}
			return size;
		}

		/// <summary>
		/// Returns 4 for null, treating it as a reference slot, and writes a trace line for each
		/// value. countedobjects carries the visited class instances across the whole recursion;
		/// level is used only for the trace.
		/// </summary>
		private static int GetObjectSize(int level, Object objectvalue, Hashtable countedobjects, Hashtable handledtypes , Hashtable unknowntypes)
		{
			if(countedobjects==null)
				countedobjects = new Hashtable();

			if (objectvalue==null)
			{
				CommonLog.Write("MC", string.Format("c={0} \tl={1} \tnull", m_Counter++, level));
				return 4;
			}
			
			Type t = objectvalue.GetType();

			CommonLog.Write("MC", string.Format("c={0} \tl={1} \tt={2}", m_Counter++,level, t));

			int size = 0;

			// Primitives return a fixed size, so a long gives 8 and a char gives 2; a primitive
			// absent from these lists falls through with size 0 to the checks below.
			if(t.IsPrimitive)
			{
				if(t == typeof(int) ||t == typeof(uint) ||t == typeof(IntPtr) ||t == typeof(float))
					return 4;
				else if(t == typeof(Int16) ||t == typeof(UInt16) || t == typeof(char))
					return 2;
				else if(t == typeof(byte) ||t == typeof(bool) || t == typeof(sbyte))
					return 1;
				else if(t == typeof(Int64) ||t == typeof(UInt64) ||t == typeof(double))
					return 8;
				else if(t == typeof(decimal))
					return 16;
			}
			else
			{
				// An enum is counted as 4 whatever its underlying type.
				if(t.IsEnum)
				{
					return 4;
				}
				else if(t.IsValueType)
				{
					// Any struct other than Guid is recorded in unknowntypes for the entry point's
					// report, then sized by the field walk below.
					if(t == typeof(Guid))
						return 16;
					unknowntypes[t] = true;
					size = 0;
				}
				else 
				{
					size = 4; //base object size
				}
			}

			// A boxed reflection Pointer is counted as 4 and not walked.
			if(t == typeof(Pointer))
				return 4;

			// The dedup key joins the type's hash and the instance's hash with "#", so a second
			// reference to the same list returns 4. If GetHashCode throws, the instance part stays
			// 0 for every type except IPAddress, which returns early.
			if(t.IsClass)
			{
				int hashcode = 0;
				try	{ hashcode = objectvalue.GetHashCode(); }
				catch
				{
					if(t == typeof(System.Net.IPAddress))
						return 44; //not correct counted in mono
				}

				string hashstr = string.Format("{0}#{1}", t.GetHashCode(), hashcode);
				if(countedobjects.ContainsKey(hashstr))
					return 4; //already counted 
				else
					countedobjects[hashstr] = objectvalue;
			}

			// An array counts only its elements, with no header: an int[3] gives 12 and an empty
			// array gives 0.
			if(t.IsArray)
			{
				if(objectvalue is IEnumerable)
				{
					size = 0;
					System.Collections.IEnumerator enummer = (objectvalue as IEnumerable).GetEnumerator();
					while(enummer.MoveNext())
					{
						size += GetObjectSize(level + 1, enummer.Current, countedobjects, handledtypes, unknowntypes);
					}
					return size;
				}
			}

			// Starts a non-array object at 4, then adds each instance field, public or non-public.
			// A field whose read throws is sized as null, which adds 4.
			size = 4; //minimal object size
			
			FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(fields.Length > 0)
			{
				for(int i=0; i< fields.Length; i++)
				{
					object o = null;
					try
					{
						o = fields[i].GetValue(objectvalue);
					}
					catch
					{}
					size += GetObjectSize(level+1, o, countedobjects, handledtypes, unknowntypes);
				}
			}
			// A non-array enumerable gets its enumerated items added on top of its fields; an item
			// reached both ways is counted once only if it is a class instance caught by the dedup
			// key.
			if(objectvalue is IEnumerable)
			{
				System.Collections.IEnumerator enummer = (objectvalue as IEnumerable).GetEnumerator();
				while(enummer.MoveNext())
				{
					size += GetObjectSize(level + 1, enummer.Current, countedobjects, handledtypes, unknowntypes);
				}
			}

			return size;
		}

		/// <summary>
		/// Sums the sizes of the type's static fields, read with a null target, and shares one
		/// table so that an object held by two fields is counted once.
		/// </summary>
		public static int GetClassStaticSize(Type type)
		{
			m_Counter = 0;

			Hashtable countedobjects = new Hashtable();
			Hashtable unknown = new Hashtable();
			Hashtable handled = new Hashtable();

			int totalsize = 0;
				
			System.Reflection.FieldInfo[] fields = type.GetFields( 
				BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

			if(fields.Length>0)
			{
				for(int j=0; j<fields.Length; j++)
				{
					Type t = fields[j].GetType();
					object o = fields[j].GetValue(null);
					if(m_Log)
						CommonLog.Write("MC", string.Format("static. cl={0}->({1}){2}", type, t, fields[j].Name));
					totalsize += GetObjectSize(0, o, countedobjects, handled, unknown);
				}
			}

			return totalsize;
 
		}
		/// <summary>
		/// Same as GetClassStaticSize, but over every type in asm with one shared table; types with
		/// open generic parameters are skipped because their static fields have no concrete values
		/// to read.
		/// </summary>
		public static int GetAssemblyStaticSize(System.Reflection.Assembly asm)
		{
			m_Counter = 0;

			Hashtable countedobjects = new Hashtable();
			Hashtable unknown = new Hashtable();
			Hashtable handled = new Hashtable();

			int totalsize = 0;
				
			System.Type[] types = asm.GetTypes();
			foreach(System.Type type in types)
			{
				if(type.ContainsGenericParameters)
					continue;
				System.Reflection.FieldInfo[] fields = type.GetFields( 
					BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

				if(fields.Length>0)
				{
					for(int j=0; j<fields.Length; j++)
					{
						Type t = fields[j].GetType();
						object o = fields[j].GetValue(null);
						if(m_Log)
							CommonLog.Write("MC", string.Format("static. cl={0}:{1}->({2}){3}", asm.FullName, type, t, fields[j].Name));
						totalsize += GetObjectSize(0, o, countedobjects, handled, unknown);
					}
				}
			}

			return totalsize;
 
		}

		/// <summary>
		/// Covers every assembly loaded in the domain with a single shared table, so an object
		/// reachable from statics in two assemblies is counted once.
		/// </summary>
		public static int GetDomainSize(AppDomain domain)
		{
			m_Counter = 0;

			Hashtable countedobjects = new Hashtable();
			Hashtable unknown = new Hashtable();
			Hashtable handled = new Hashtable();

			int totalsize=0;
			Assembly[] assms = domain.GetAssemblies();

			foreach(Assembly assm in assms)
			{
				if(m_Log)
					CommonLog.Write("MC", string.Format(" --@ Assembly: {0}", assm.GetName()));
				Type[] types = assm.GetTypes();
				foreach(Type type in types)
				{
					if(type.ContainsGenericParameters)
						continue;
					System.Reflection.FieldInfo[] fields = type.GetFields( 
						BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					if(fields.Length>0)
					{
						for(int j=0; j<fields.Length; j++)
						{
							Type t = fields[j].GetType();
							object o = fields[j].GetValue(null);
							if(m_Log)
								CommonLog.Write("MC", string.Format("static. cl={0} -> ({1}) {2}", type, t, fields[j].Name));
							totalsize += GetObjectSize(0, o, countedobjects, handled, unknown);
						}
					}
				}
			}
			
			return totalsize;
 
		}
	}
}
