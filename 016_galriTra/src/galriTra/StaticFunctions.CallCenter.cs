using System;
using System.IO;

namespace galriTra
{
	/// <summary>The client's folders of server objects.</summary>
	public static partial class StaticFunctions
	{
		/// <summary>The working folder of a call-centre project (its scripts), relative to the client's work directory.</summary>
		public static string GetProjectPath(Guid idproject)
		{
			return Path.Combine("Projects", idproject.ToString());
		}
	}
}
