// Stand-in for the Redemption library (README, "Stand-ins"): the properties of an item, a
// recipient or an attachment, as kept in the store's text files (format: RDOSession.cs).
// A property is found by its key: "0x3A06" for a MAPI tag (its id), "{GUID}/0x8083" or
// "{GUID}/Name" for a named property. The type part of a tag only says how a value is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Redemption
{
    internal sealed class Prop
    {
        public int Type;        // MAPI property type, e.g. 0x001F, 0x101F
        public object Value;    // string, int, long, bool, double, DateTime, byte[]; object[] when multi-valued
    }

    internal sealed class PropBag
    {
        internal const int PT_UNSPECIFIED = 0x0000, PT_SHORT = 0x0002, PT_LONG = 0x0003, PT_FLOAT = 0x0004,
            PT_DOUBLE = 0x0005, PT_BOOLEAN = 0x000B, PT_I8 = 0x0014, PT_STRING8 = 0x001E, PT_UNICODE = 0x001F,
            PT_SYSTIME = 0x0040, PT_BINARY = 0x0102, MV_FLAG = 0x1000;
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        internal readonly Dictionary<string, Prop> Map = new Dictionary<string, Prop>(StringComparer.OrdinalIgnoreCase);

        #region keys
        internal static string StdKey(int nTag)
        {
            return "0x" + ((nTag >> 16) & 0xFFFF).ToString("X4");
        }

        internal static string NamedKey(string sGuid, object id)
        {
            string sGuidN = "{" + new Guid(sGuid).ToString("D").ToUpperInvariant() + "}";
            if (id is string)
                return sGuidN + "/" + (string)id;
            return sGuidN + "/0x" + Convert.ToInt32(id).ToString("X4");
        }

        /// <summary>Parses a file key ("0x3A06001F" or "{GUID}/0x8083:001F"): the map key and the type.</summary>
        internal static bool ParseFileKey(string sFileKey, out string sKey, out int nType)
        {
            sKey = null; nType = 0;
            sFileKey = sFileKey.Trim();
            if (sFileKey.StartsWith("{"))
            {
                int iColon = sFileKey.LastIndexOf(':');
                int iSlash = sFileKey.IndexOf('/');
                if (iColon < 0 || iSlash < 0 || iColon < iSlash)
                    return false;
                nType = int.Parse(sFileKey.Substring(iColon + 1), NumberStyles.HexNumber);
                string sId = sFileKey.Substring(iSlash + 1, iColon - iSlash - 1);
                object id = sId;
                if (sId.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    id = int.Parse(sId.Substring(2), NumberStyles.HexNumber);
                sKey = NamedKey(sFileKey.Substring(0, iSlash), id);
                return true;
            }
            if (sFileKey.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && sFileKey.Length == 10)
            {
                int nTag = (int)uint.Parse(sFileKey.Substring(2), NumberStyles.HexNumber);
                sKey = StdKey(nTag);
                nType = nTag & 0xFFFF;
                return true;
            }
            return false;
        }

        private static string FileKey(string sKey, int nType)
        {
            if (sKey.StartsWith("{"))
                return sKey + ":" + nType.ToString("X4");
            return sKey + nType.ToString("X4");
        }
        #endregion

        #region get / set
        internal bool Has(string sKey)
        {
            return Map.ContainsKey(sKey);
        }

        /// <summary>The value converted to nType (0: as stored); null when missing or not convertible.</summary>
        internal object Get(string sKey, int nType)
        {
            Prop p;
            if (!Map.TryGetValue(sKey, out p))
                return null;
            if (nType == PT_UNSPECIFIED)
                return p.Value;
            try
            {
                return ConvertTo(p.Value, nType);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Sets the value as nType (0: the value's own type); null removes the property.</summary>
        internal void Set(string sKey, int nType, object oValue)
        {
            if (oValue == null)
            {
                Map.Remove(sKey);
                return;
            }
            if (nType == PT_UNSPECIFIED)
                nType = TypeOf(oValue);
            Map[sKey] = new Prop { Type = nType, Value = ConvertTo(oValue, nType) };
        }

        internal PropBag Clone()
        {
            PropBag b = new PropBag();
            foreach (KeyValuePair<string, Prop> kv in Map)
                b.Map[kv.Key] = new Prop { Type = kv.Value.Type, Value = kv.Value.Value };
            return b;
        }

        private static int TypeOf(object v)
        {
            if (v is string) return PT_UNICODE;
            if (v is bool) return PT_BOOLEAN;
            if (v is DateTime) return PT_SYSTIME;
            if (v is double || v is float || v is decimal) return PT_DOUBLE;
            if (v is long) return PT_I8;
            if (v is byte[]) return PT_BINARY;
            if (v is Array) return MV_FLAG | PT_UNICODE;
            return PT_LONG;
        }

        internal static object ConvertTo(object v, int nType)
        {
            if ((nType & MV_FLAG) != 0)
            {
                int nBase = nType & ~MV_FLAG;
                IEnumerable<object> items = v is Array && !(v is byte[]) ? ((Array)v).Cast<object>() : new object[] { v };
                object[] ar = items.Select(x => ConvertTo(x, nBase)).ToArray();
                if (nBase == PT_UNICODE || nBase == PT_STRING8)
                    return ar.Cast<string>().ToArray();
                return ar;
            }
            if (v is Array && !(v is byte[]))
            {
                object[] ar = ((Array)v).Cast<object>().ToArray();
                if (nType == PT_UNICODE || nType == PT_STRING8)
                    return string.Join(", ", ar.Select(x => (string)ConvertTo(x, nType)));
                v = ar.Length > 0 ? ar[0] : null;
                if (v == null) return null;
            }
            switch (nType)
            {
                case PT_UNICODE:
                case PT_STRING8:
                    return Format(v);
                case PT_SHORT:
                case PT_LONG:
                    return v is string ? int.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ToInt32(v, CultureInfo.InvariantCulture);
                case PT_I8:
                    return v is string ? long.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case PT_BOOLEAN:
                    if (v is string)
                    {
                        string s = ((string)v).Trim();
                        return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
                    }
                    return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                case PT_FLOAT:
                case PT_DOUBLE:
                    return v is string ? double.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case PT_SYSTIME:
                    if (v is string)
                        return DateTime.Parse((string)v, CultureInfo.InvariantCulture);
                    return (DateTime)v;
                case PT_BINARY:
                    if (v is string)
                        return Ids.Unhex((string)v);
                    return (byte[])v;
                default:
                    return v;
            }
        }

        /// <summary>A single value as text: numbers in invariant culture, booleans 1/0, times
        /// "yyyy-MM-dd HH:mm:ss", binaries as hex.</summary>
        internal static string Format(object v)
        {
            if (v == null) return null;
            if (v is string) return (string)v;
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture);
            if (v is byte[]) return Ids.Hex((byte[])v);
            if (v is Enum) return Convert.ToInt32(v).ToString(CultureInfo.InvariantCulture);
            if (v is Array) return string.Join("\n", ((Array)v).Cast<object>().Select(Format));
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        #endregion

        #region file lines
        /// <summary>Adds one "KEY=VALUE" line; a repeated multi-valued key adds a value.</summary>
        internal bool AddLine(string sFileKey, string sValue)
        {
            string sKey; int nType;
            if (!ParseFileKey(sFileKey, out sKey, out nType))
                return false;
            object v = ConvertTo(Unescape(sValue), nType & ~MV_FLAG);
            Prop p;
            if ((nType & MV_FLAG) != 0)
            {
                if (Map.TryGetValue(sKey, out p) && p.Value is Array)
                {
                    List<object> l = ((Array)p.Value).Cast<object>().ToList();
                    l.Add(v);
                    p.Value = ConvertTo(l.ToArray(), nType);
                    return true;
                }
                v = ConvertTo(new object[] { v }, nType);
            }
            Map[sKey] = new Prop { Type = nType, Value = v };
            return true;
        }

        internal void WriteLines(StringBuilder sb)
        {
            foreach (KeyValuePair<string, Prop> kv in Map.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
            {
                string sFileKey = FileKey(kv.Key, kv.Value.Type);
                if (kv.Value.Value is Array && !(kv.Value.Value is byte[]))
                {
                    foreach (object o in (Array)kv.Value.Value)
                        sb.Append(sFileKey).Append('=').Append(Escape(Format(o))).Append('\n');
                }
                else
                    sb.Append(sFileKey).Append('=').Append(Escape(Format(kv.Value.Value))).Append('\n');
            }
        }

        internal static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        internal static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
                return s;
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
        #endregion
    }

    /// <summary>EntryIDs, StoreIDs and address-entry ids: hex of UTF-8 text.</summary>
    internal static class Ids
    {
        internal static string Hex(byte[] ab)
        {
            StringBuilder sb = new StringBuilder(ab.Length * 2);
            foreach (byte b in ab)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        internal static byte[] Unhex(string s)
        {
            s = s.Trim();
            byte[] ab = new byte[s.Length / 2];
            for (int i = 0; i < ab.Length; i++)
                ab[i] = byte.Parse(s.Substring(2 * i, 2), NumberStyles.HexNumber);
            return ab;
        }

        /// <summary>
        /// In MAPI an EntryID is a binary structure of four flag bytes and provider data that only
        /// its provider reads. Here an id is the hex of UTF-8 text, so Decode turns it back into
        /// that text, which a real EntryID does not allow.
        /// </summary>
        internal static string Encode(string s)
        {
            return Hex(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>The text of an id; null when it is not one.</summary>
        internal static string Decode(string sId)
        {
            if (string.IsNullOrEmpty(sId) || (sId.Length % 2) != 0)
                return null;
            try
            {
                return Encoding.UTF8.GetString(Unhex(sId));
            }
            catch
            {
                return null;
            }
        }
    }
}
