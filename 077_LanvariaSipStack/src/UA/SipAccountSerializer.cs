/*
 * Converts a SipAccount to and from a flat JSON object keyed by the JsonHeaders names, in which
 * every value is a JSON string, including the numbers and the keep-alive flag. ToJson writes every
 * listed field. FromJson reads the pairs in any order and sets only the fields whose keys it
 * recognises. FromJson starts from a new SipAccount, so an absent key leaves that field at its
 * default, and a malformed number becomes 0 instead of raising an error.
 */
using System;
using System.Collections.Generic;
using Lanvaria.Common.Serialization.JSON;
using Lanvaria.SipStack.UA;

namespace Lanvaria.SipStack.UA
{
    public static class SipAccountSerializer
    {
        /// <summary>
        /// Key names shared by both directions; renaming a constant changes writing and reading
        /// together, so documents written under the old name lose that field when read.
        /// </summary>
        static class JsonHeaders
        {
            public const string REG_TYPE = "reg_type";
            public const string DOMAIN = "domain";
            public const string DOMAIN_PORT = "domain_port";
            public const string PROXY = "proxy";
            public const string PROXY_PORT = "proxy_port";
            public const string LOCAL_PORT = "local_port";
            public const string USER_NAME = "user_name";
            public const string PASSWORD = "password";
            public const string OUTCOMING_EXPIRES = "outcoming_expires";
            public const string MIN_INCOMING_EXPIRES = "min_incoming_expires";
            public const string MAX_INCOMING_EXPIRES = "max_incoming_expires";
            public const string KEEP_ALIVE_ENABLED = "keep_alive_enabled";
            public const string KEEP_ALIVE_INTERVAL = "keep_alive_interval";
        }

        /// <summary>
        /// Adds one string pair per account field; key and value are reused locals, but each pair
        /// gets newly allocated JsonString instances, so no two entries share an object.
        /// </summary>
        public static JsonObject ToJson(SipAccount account)
        {
            JsonObject jo = new JsonObject();
            JsonString key = null;
            JsonString value = null;

            key = new JsonString(); key.Value = JsonHeaders.REG_TYPE;
            // The enum is stored by member name, which FromJson turns back into the enum with
            // Enum.Parse.
            value = new JsonString(); value.Value = account.RegistrationDirection.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.DOMAIN;
            value = new JsonString(); value.Value = account.Domain;
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.DOMAIN_PORT;
            // Numbers are written as decimal strings, not JSON numbers, so a reader must parse
            // them as FromJson does.
            value = new JsonString(); value.Value = account.DomainPort.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.PROXY;
            value = new JsonString(); value.Value = account.Proxy;
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.PROXY_PORT;
            value = new JsonString(); value.Value = account.ProxyPort.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.USER_NAME;
            value = new JsonString(); value.Value = account.UserName;
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.PASSWORD;
            value = new JsonString(); value.Value = account.Password;
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.LOCAL_PORT;
            value = new JsonString(); value.Value = account.LocalPort.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.OUTCOMING_EXPIRES;
            value = new JsonString(); value.Value = account.OutcomingExpires.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.MIN_INCOMING_EXPIRES;
            value = new JsonString(); value.Value = account.MinIncomingExpires.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.MAX_INCOMING_EXPIRES;
            value = new JsonString(); value.Value = account.MaxIncomingExpires.ToString();
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.KEEP_ALIVE_ENABLED;
            // The flag is encoded as "1" or "0"; FromJson treats only "1" as true.
            value = new JsonString(); value.Value = account.KeepAliveEnabled ? "1" : "0";
            jo.Value.Add(key, value);

            key = new JsonString(); key.Value = JsonHeaders.KEEP_ALIVE_INTERVAL;
            value = new JsonString(); value.Value = account.KeepAliveInterval.ToString();
            jo.Value.Add(key, value);
            return jo;
        }

        /// <summary>
        /// Each pair's key is compared by exact, case-sensitive string equality; unknown keys are
        /// skipped. Every matched value is cast to JsonString, so a non-string value for a known
        /// key throws InvalidCastException, except under reg_type, where the try block swallows it.
        /// </summary>
        public static SipAccount FromJson(JsonObject jo)
        {
            SipAccount account = new SipAccount();

            // If the same key name appears in more than one pair, the last one visited wins.
            foreach (KeyValuePair<JsonString, JsonValue> pair in jo.Value)
            {
                if (pair.Key.Value == JsonHeaders.REG_TYPE)
                {
                    // Any failure here, whether a non-string value, a null or a name that is not
                    // an ERegistrationDirection member, is swallowed, and RegistrationDirection
                    // keeps its default. Enum.Parse also accepts a numeric string such as "7",
                    // even when no member has that value.
                    try
                    {
                        JsonString value = (JsonString)pair.Value;
                        account.RegistrationDirection =(SipAccount.ERegistrationDirection)System.Enum.Parse(typeof(SipAccount.ERegistrationDirection), value.Value);
                    }
                    catch { }
                }
                else if (pair.Key.Value == JsonHeaders.USER_NAME)
                {
                    JsonString value = (JsonString)pair.Value;
                    account.UserName = value.Value;
                }
                else if (pair.Key.Value == JsonHeaders.PASSWORD)
                {
                    JsonString value = (JsonString)pair.Value;
                    account.Password = value.Value;
                }
                else if (pair.Key.Value == JsonHeaders.DOMAIN)
                {
                    JsonString value = (JsonString)pair.Value;
                    account.Domain = value.Value;
                }
                else if (pair.Key.Value == JsonHeaders.DOMAIN_PORT)
                {
                    JsonString value = (JsonString)pair.Value;
                    // TryParse sets num to 0 when it fails, so a malformed or empty port such as
                    // "50a" stores 0 rather than raising an error.
                    int num = 0;
                    int.TryParse(value.Value, out num);
                    account.DomainPort = num;
                }
                else if (pair.Key.Value == JsonHeaders.PROXY)
                {
                    JsonString value = (JsonString)pair.Value;
                    account.Proxy = value.Value;
                }
                else if (pair.Key.Value == JsonHeaders.PROXY_PORT)
                {
                    JsonString value = (JsonString)pair.Value;
                    int num = 0;
                    int.TryParse(value.Value, out num);
                    account.ProxyPort= num;
                }
                else if (pair.Key.Value == JsonHeaders.LOCAL_PORT)
                {
                    JsonString value = (JsonString)pair.Value;
                    int num = 0;
                    int.TryParse(value.Value, out num);
                    account.LocalPort = num;
                }
                else if (pair.Key.Value == JsonHeaders.OUTCOMING_EXPIRES)
                {
                    JsonString value = (JsonString)pair.Value;
                    // The expiry fields use uint, so a negative text such as "-1" fails to parse
                    // and stores 0.
                    uint num = 0;
                    uint.TryParse(value.Value, out num);
                    account.OutcomingExpires = num;
                }
                else if (pair.Key.Value == JsonHeaders.MIN_INCOMING_EXPIRES)
                {
                    JsonString value = (JsonString)pair.Value;
                    uint num = 0;
                    uint.TryParse(value.Value, out num);
                    account.MinIncomingExpires = num;
                }
                else if (pair.Key.Value == JsonHeaders.MAX_INCOMING_EXPIRES)
                {
                    JsonString value = (JsonString)pair.Value;
                    uint num = 0;
                    uint.TryParse(value.Value, out num);
                    account.MaxIncomingExpires = num;
                }
                else if (pair.Key.Value == JsonHeaders.KEEP_ALIVE_ENABLED)
                {
                    JsonString value = (JsonString)pair.Value;
                    // Anything other than exactly "1", including "true", gives false.
                    account.KeepAliveEnabled = value.Value == "1";
                }
                else if (pair.Key.Value == JsonHeaders.KEEP_ALIVE_INTERVAL)
                {
                    JsonString value = (JsonString)pair.Value;
                    int num = 0;
                    int.TryParse(value.Value, out num);
                    account.KeepAliveInterval = num;
                }
            }
            // An account is returned even when no key matched, with every field left at its
            // default.
            return account;
        }
    }
}
