/*
 * Produces a random 32-character hex string from a new GUID with its hyphens removed.
 */
using System;

namespace Lanvaria.Common.Utils
{
	public static class RandomString
	{
        public static string Generate()
		{
		    return Guid.NewGuid().ToString().Replace("-", "");
		}
	}
}
