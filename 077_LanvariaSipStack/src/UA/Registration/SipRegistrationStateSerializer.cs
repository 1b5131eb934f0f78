/*
 * Converts a SipRegistrationState to a JSON object and back, using the fixed keys in JsonHeaders.
 * Every scalar is written as a JSON string: the flag as "1" or "0", and numbers and addresses in
 * their ToString form. Contacts become an array of URI strings, and FromJson parses each value
 * back with the matching Parse method. Stopping is not written, so it comes back false after a
 * round trip.
 */
using System.Net;

using Lanvaria.Common.Serialization.JSON;

using Lanvaria.SipStack.Protocol;

namespace Lanvaria.SipStack.UA.Registration
{
	public static class SipRegistrationStateSerializer
	{
		// for output
		public static JsonObject ToJson(SipRegistrationState regState)
		{
			// Keys are added in a fixed order, and numeric values become decimal text, so a
			// NonceCount of 3 is written as "3".
			JsonObject jo = new JsonObject();
			jo.Value.Add(new JsonString(JsonHeaders.IS_REGISTERED),	new JsonString(regState.Registered ? "1" : "0"));
			jo.Value.Add(new JsonString(JsonHeaders.EXPIRES_ESTABLISHED), new JsonString(regState.ExpiresEstablished.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.EXPIRES_ACTUAL), new JsonString(regState.ExpiresActual.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.LOCAL_ADDRESS), new JsonString(regState.LocalAddress.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.LOCAL_PORT), new JsonString(regState.LocalPort.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.REMOTE_ADDRESS), new JsonString(regState.RemoteAddress.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.REMOTE_PORT), new JsonString(regState.RemotePort.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.CALL_ID), new JsonString(regState.CallID));
			jo.Value.Add(new JsonString(JsonHeaders.NONCE), new JsonString(regState.Nonce));
			jo.Value.Add(new JsonString(JsonHeaders.NONCE_COUNT), new JsonString(regState.NonceCount.ToString()));
			jo.Value.Add(new JsonString(JsonHeaders.OPAQUE), new JsonString(regState.Opaque));
			jo.Value.Add(new JsonString(JsonHeaders.REALM), new JsonString(regState.Realm));
			
			JsonArray ja = new JsonArray();
			foreach (SipUri sipUri in regState.Contacts)
			{
				ja.Value.Add(new JsonString(sipUri.ToString()));
			}
			jo.Value.Add(new JsonString(JsonHeaders.CONTACTS), ja);
			
			return jo;
		}

		// for input
		public static SipRegistrationState FromJson(JsonObject jo)
		{
			// Each key must be present with the type ToJson wrote. A missing key or another type
			// makes the as-cast return null, and the next access throws; a number or address that
			// does not parse throws FormatException. Nothing is caught, so a bad object fails the
			// whole call.
			SipRegistrationState regState = new SipRegistrationState();

			JsonString jsString = jo.GetValue(JsonHeaders.IS_REGISTERED) as JsonString;
			// Any text other than "1" reads as not registered.
			regState.Registered = (jsString.Value == "1");
			jsString = jo.GetValue(JsonHeaders.EXPIRES_ESTABLISHED) as JsonString;
			regState.ExpiresEstablished = uint.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.EXPIRES_ACTUAL) as JsonString;
			regState.ExpiresActual = uint.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.LOCAL_ADDRESS) as JsonString;
			regState.LocalAddress = IPAddress.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.LOCAL_PORT) as JsonString;
			regState.LocalPort = int.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.REMOTE_ADDRESS) as JsonString;
			regState.RemoteAddress = IPAddress.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.REMOTE_PORT) as JsonString;
			regState.RemotePort = int.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.CALL_ID) as JsonString;
			regState.CallID = jsString.Value;
			jsString = jo.GetValue(JsonHeaders.NONCE) as JsonString;
			regState.Nonce = jsString.Value;
			jsString = jo.GetValue(JsonHeaders.NONCE_COUNT) as JsonString;
			regState.NonceCount = uint.Parse(jsString.Value);
			jsString = jo.GetValue(JsonHeaders.OPAQUE) as JsonString;
			regState.Opaque = jsString.Value;
			jsString = jo.GetValue(JsonHeaders.REALM) as JsonString;
			regState.Realm = jsString.Value;

			JsonArray ja = jo.GetValue(JsonHeaders.CONTACTS) as JsonArray;
			// The foreach casts each element to JsonString, so an element of another type throws
			// InvalidCastException. Each URI text is parsed into a new SipUri.
			foreach (JsonString jss in ja.Value)
			{
				SipUri sipUri = new SipUri();
				sipUri.Parse(jss.Value);
				regState.Contacts.Add(sipUri);
			}

			return regState;
		}

		#region Json Headers

		/// <summary>
		/// ToJson and FromJson share these names, so changing one changes both sides together, and
		/// objects written under an earlier name would no longer be read.
		/// </summary>
		private static class JsonHeaders
		{
			public const string IS_REGISTERED		= "is_registered";
			public const string EXPIRES_ESTABLISHED	= "expires_established";
			public const string EXPIRES_ACTUAL		= "expires_actual";
			public const string LOCAL_ADDRESS		= "local_address";
			public const string LOCAL_PORT			= "local_port";
			public const string REMOTE_ADDRESS		= "remote_address";
			public const string REMOTE_PORT			= "remote_port";
			public const string CALL_ID				= "call_id";
			public const string NONCE				= "nonce";
			public const string NONCE_COUNT			= "nonce_count";
			public const string OPAQUE				= "opaque";
			public const string REALM				= "realm";
			public const string CONTACTS			= "contacts";
		}

		#endregion
	}
}
