// Stand-in for the SimpleJSON library, which is not served by NuGet. Written from its callers in
// this project (AchievementManager, Achievement, Localization); it holds only the members they use.
// It does not use UnityEngine: text that is not valid JSON makes JSON.Parse return null.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleJSON {

	public class JSONNode {
		private enum Kind { Null, Object, Array, String, Number, Bool }

		private Kind kind;
		private string text = "";
		private bool boolValue;
		// Entries of an array or object in insertion order. The key is null for array entries and
		// for entries added to an object with Add.
		private readonly List<string> keys = new List<string>();
		private readonly List<JSONNode> values = new List<JSONNode>();

		private JSONNode(Kind kind, string text = "") {
			this.kind = kind;
			this.text = text;
		}

		public int Count {
			get { return values.Count; }
		}

		/// <summary>The i-th entry of an array or object; a null node when out of range.</summary>
		public JSONNode this[int index] {
			get { return index >= 0 && index < values.Count ? values[index] : new JSONNode(Kind.Null); }
		}

		/// <summary>Get returns a null node for a missing key; set adds or replaces the entry.</summary>
		public JSONNode this[string key] {
			get {
				int i = key == null ? -1 : keys.IndexOf(key);
				return i < 0 ? new JSONNode(Kind.Null) : values[i];
			}
			set {
				kind = Kind.Object;
				int i = key == null ? -1 : keys.IndexOf(key);
				if(i < 0) {
					keys.Add(key);
					values.Add(value ?? new JSONNode(Kind.Null));
				} else {
					values[i] = value ?? new JSONNode(Kind.Null);
				}
			}
		}

		/// <summary>Appends an entry without a key (a node that is not an object becomes an array).</summary>
		public void Add(JSONNode item) {
			if(kind != Kind.Object) {
				kind = Kind.Array;
			}
			keys.Add(null);
			values.Add(item ?? new JSONNode(Kind.Null));
		}

		/// <summary>A string's text, a number's or bool's text, "" for null, JSON text otherwise.</summary>
		public string Value {
			get {
				switch(kind) {
					case Kind.String: case Kind.Number: return text;
					case Kind.Bool: return boolValue ? "true" : "false";
					case Kind.Null: return "";
					default: return ToString();
				}
			}
		}

		public int AsInt {
			get {
				double d;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
			}
		}

		/// <summary>True for JSON true or the string "true".</summary>
		public bool AsBool {
			get { return kind == Kind.Bool ? boolValue : kind == Kind.String && text.ToLowerInvariant() == "true"; }
		}

		public static implicit operator JSONNode(string s) {
			return s == null ? new JSONNode(Kind.Null) : new JSONNode(Kind.String, s);
		}

		public static implicit operator JSONNode(int n) {
			return new JSONNode(Kind.Number, n.ToString(CultureInfo.InvariantCulture));
		}

		public static implicit operator JSONNode(float n) {
			if(float.IsNaN(n) || float.IsInfinity(n)) {
				return new JSONNode(Kind.Null);
			}
			return new JSONNode(Kind.Number, n.ToString("R", CultureInfo.InvariantCulture));
		}

		public static implicit operator JSONNode(bool b) {
			return new JSONNode(Kind.Bool) { boolValue = b };
		}

		/// <summary>Compact JSON text. A keyless entry of an object is written with its index as key.</summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		private void Write(StringBuilder sb) {
			if(kind == Kind.String) {
				WriteString(sb, text);
			} else if(kind != Kind.Object && kind != Kind.Array) {
				sb.Append(kind == Kind.Null ? "null" : Value);
			} else {
				sb.Append(kind == Kind.Object ? '{' : '[');
				for(int i = 0; i < values.Count; i++) {
					if(i > 0) {
						sb.Append(',');
					}
					if(kind == Kind.Object) {
						WriteString(sb, keys[i] ?? i.ToString(CultureInfo.InvariantCulture));
						sb.Append(':');
					}
					values[i].Write(sb);
				}
				sb.Append(kind == Kind.Object ? '}' : ']');
			}
		}

		private static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach(char c in s) {
				int e = "\"\\\n\r\t\b\f".IndexOf(c);
				if(e >= 0) {
					sb.Append('\\').Append("\"\\nrtbf"[e]);
				} else if(c < 0x20) {
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				} else {
					sb.Append(c);
				}
			}
			sb.Append('"');
		}

		#region Parsing
		private static readonly Regex NumberPattern = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

		internal static JSONNode Parse(string s) {
			int pos = 0;
			JSONNode node = s == null ? null : ParseValue(s, ref pos);
			SkipSpace(s, ref pos);
			return node != null && pos == s.Length ? node : null;
		}

		private static void SkipSpace(string s, ref int pos) {
			while(s != null && pos < s.Length && " \t\n\r".IndexOf(s[pos]) >= 0) {
				pos++;
			}
		}

		private static bool Literal(string s, ref int pos, string word) {
			if(string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) {
				return false;
			}
			pos += word.Length;
			return true;
		}

		// Each Parse* method returns null on a syntax error.
		private static JSONNode ParseValue(string s, ref int pos) {
			SkipSpace(s, ref pos);
			if(pos >= s.Length) {
				return null;
			}
			char c = s[pos];
			if(c == '{' || c == '[') {
				return ParseContainer(s, ref pos);
			}
			if(c == '"') {
				string str = ParseString(s, ref pos);
				return str == null ? null : new JSONNode(Kind.String, str);
			}
			if(Literal(s, ref pos, "true")) {
				return true;
			}
			if(Literal(s, ref pos, "false")) {
				return false;
			}
			if(Literal(s, ref pos, "null")) {
				return new JSONNode(Kind.Null);
			}
			int start = pos;
			while(pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) {
				pos++;
			}
			string num = s.Substring(start, pos - start);
			return NumberPattern.IsMatch(num) ? new JSONNode(Kind.Number, num) : null;
		}

		private static JSONNode ParseContainer(string s, ref int pos) {
			bool isObject = s[pos] == '{';
			char close = isObject ? '}' : ']';
			JSONNode node = new JSONNode(isObject ? Kind.Object : Kind.Array);
			pos++;
			SkipSpace(s, ref pos);
			if(pos < s.Length && s[pos] == close) {
				pos++;
				return node;
			}
			while(true) {
				string key = null;
				if(isObject) {
					SkipSpace(s, ref pos);
					key = ParseString(s, ref pos);
					SkipSpace(s, ref pos);
					if(key == null || pos >= s.Length || s[pos++] != ':') {
						return null;
					}
				}
				JSONNode item = ParseValue(s, ref pos);
				if(item == null) {
					return null;
				}
				if(isObject) {
					node[key] = item;
				} else {
					node.Add(item);
				}
				SkipSpace(s, ref pos);
				if(pos >= s.Length || (s[pos] != ',' && s[pos] != close)) {
					return null;
				}
				if(s[pos++] == close) {
					return node;
				}
			}
		}

		private static string ParseString(string s, ref int pos) {
			if(pos >= s.Length || s[pos] != '"') {
				return null;
			}
			pos++;
			StringBuilder sb = new StringBuilder();
			while(pos < s.Length) {
				char c = s[pos++];
				if(c == '"') {
					return sb.ToString();
				}
				if(c < 0x20 || (c == '\\' && pos >= s.Length)) {
					return null;
				}
				if(c != '\\') {
					sb.Append(c);
					continue;
				}
				char e = s[pos++];
				int simple = "\"\\/bfnrt".IndexOf(e);
				int code;
				if(simple >= 0) {
					sb.Append("\"\\/\b\f\n\r\t"[simple]);
				} else if(e == 'u' && pos + 4 <= s.Length && int.TryParse(s.Substring(pos, 4),
						NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) {
					sb.Append((char)code);
					pos += 4;
				} else {
					return null;
				}
			}
			return null;
		}
		#endregion
	}

	public static class JSON {
		/// <summary>Parses JSON text; returns null when the text is not valid JSON.</summary>
		public static JSONNode Parse(string text) {
			return JSONNode.Parse(text);
		}
	}
}
