/*
 * Provides a Log whose overrides all discard their input, so code can hold a log reference that
 * writes nowhere. Each Write, Warning and Error overload it declares, plus Close and WriteOut, has
 * an empty body.
 */
namespace Lanvaria.Common.Logging
{
	/// <summary>
	/// Log class that does nothing
	/// </summary>
	public class DummyLog : Log
	{
		/// <summary>
		/// Overriding Write(string) skips the base WriteFormatted step, so no timestamp or
		/// thread-ID line is built.
		/// </summary>
		public override void Write(string message) { }
		/// <summary>
		/// The formatted overloads are empty too, so String.Format never runs and a malformed
		/// format string raises nothing; the params-array overloads of Log are not overridden here
		/// and still format before reaching these empty methods.
		/// </summary>
		public override void Write(string format, object param) { } 
		public override void Write(string format, object param1, object param2) { }
		public override void Write(string format, object param1, object param2, object param3) { }
		public override void Write(string format, object param1, object param2, object param3, object param4) { }
		public override void Write(string format, object param1, object param2, object param3, object param4, object param5) { }
		public override void Write(string format, object param1, object param2, object param3, object param4, object param5, object param6) { }
		public override void Warning(string message) { }
		public override void Warning(string format, object param) { } 
		public override void Warning(string format, object param1, object param2) { }
		public override void Warning(string format, object param1, object param2, object param3) { }
		public override void Warning(string format, object param1, object param2, object param3, object param4) { }
		public override void Warning(string format, object param1, object param2, object param3, object param4, object param5) { }
		public override void Warning(string format, object param1, object param2, object param3, object param4, object param5, object param6) { }
		public override void Error(string message) { }
		public override void Error(string format, object param) { } 
		public override void Error(string format, object param1, object param2) { }
		public override void Error(string format, object param1, object param2, object param3) { }
		public override void Error(string format, object param1, object param2, object param3, object param4) { }
		public override void Error(string format, object param1, object param2, object param3, object param4, object param5) { }
		public override void Error(string format, object param1, object param2, object param3, object param4, object param5, object param6) { }
		public override void Close() { }
		/// <summary>
		/// WriteOut is empty as well, so any base path that still reaches it writes nothing.
		/// </summary>
		protected override void WriteOut(string text) {	}
	}
}
