/*
 * Marker attribute with no members; only its presence carries meaning.
 */
using System;

namespace Lanvaria.WebServerLibrary.Objects {
	public class InnerSerialized : System.Attribute{

		public InnerSerialized():base(){

		}

	}
}
