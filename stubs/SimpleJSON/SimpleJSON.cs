// Stand-in for SimpleJSON: JSON.Parse builds a node tree from System.Text.Json; missing keys give a node equal to null.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>Empty or blank text gives null, as in SimpleJSON.</summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(aJSON))
				return JSONNode.From(doc.RootElement);
		}
	}

	public class JSONNode
	{
		public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(); } }
		public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(); } }
		public virtual string Value { get { return string.Empty; } }
		public virtual IEnumerable<string> Keys { get { return Enumerable.Empty<string>(); } }
		public virtual IEnumerable<JSONNode> Childs { get { return Enumerable.Empty<JSONNode>(); } }

		public virtual int AsInt
		{
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
		}

		public virtual float AsFloat
		{
			get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
		}

		public virtual bool AsBool
		{
			get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
		}

		public override string ToString() { return string.Empty; }

		public static implicit operator string(JSONNode d) { return ReferenceEquals(d, null) ? null : d.Value; }

		/// <summary>A missing key (or a JSON null) equals null.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && (a is JSONLazyCreator || a is JSONNull))
				return true;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass c = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject())
						c.items[p.Name] = From(p.Value);
					return c;
				case JsonValueKind.Array:
					JSONArray a = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray())
						a.items.Add(From(item));
					return a;
				case JsonValueKind.String:
					return new JSONData(e.GetString(), true);
				case JsonValueKind.Null:
					return new JSONNull();
				default:
					return new JSONData(e.GetRawText(), false);
			}
		}

		internal static string Quote(string s)
		{
			StringBuilder sb = new StringBuilder("\"");
			foreach (char ch in s)
			{
				switch (ch)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default: sb.Append(ch); break;
				}
			}
			return sb.Append('"').ToString();
		}
	}

	/// <summary>
	/// Indexing by number gives a missing node here, while SimpleJSON's JSONClass returns the value
	/// at that position.
	/// </summary>
	public class JSONClass : JSONNode
	{
		internal readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return items.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(); }
		}

		public override IEnumerable<string> Keys { get { return items.Keys; } }
		public override IEnumerable<JSONNode> Childs { get { return items.Values; } }

		public override string ToString()
		{
			return "{" + string.Join(",", items.Select(kv => Quote(kv.Key) + ":" + kv.Value.ToString())) + "}";
		}
	}

	public class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONLazyCreator(); }
		}

		public override IEnumerable<JSONNode> Childs { get { return items; } }

		public override string ToString()
		{
			return "[" + string.Join(",", items.Select(n => n.ToString())) + "]";
		}
	}

	/// <summary>A string, number or boolean; numbers and booleans keep their JSON text.</summary>
	public class JSONData : JSONNode
	{
		private readonly string data;
		private readonly bool isString;

		internal JSONData(string data, bool isString)
		{
			this.data = data;
			this.isString = isString;
		}

		public override string Value { get { return data; } }

		public override string ToString() { return isString ? Quote(data) : data; }
	}

	internal class JSONNull : JSONNode
	{
		public override string ToString() { return "null"; }
	}

	/// <summary>
	/// Missing keys and indexes give this empty node; unlike SimpleJSON, nothing can be assigned
	/// through it to create the key, since the indexers here have no setters.
	/// </summary>
	internal class JSONLazyCreator : JSONNode
	{
	}
}
