// Replacement for the JSONObject asset: a JSON object model (parsed with System.Text.Json, printed here), the members the scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type
	{
		NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED
	}

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;
	public bool useInt;
	public long i;
	public bool b;

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY)
			list = new List<JSONObject>();
		else if (t == Type.OBJECT)
		{
			list = new List<JSONObject>();
			keys = new List<string>();
		}
	}

	public JSONObject(bool b)
	{
		type = Type.BOOL;
		this.b = b;
	}

	public JSONObject(long l)
	{
		type = Type.NUMBER;
		useInt = true;
		i = l;
		n = l;
	}

	// Parses JSON text; empty or malformed text gives a NULL object (maxDepth, storeExcessLevels and strict are accepted, not used).
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty(str))
			return;
		try
		{
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(str, options))
				Read(this, doc.RootElement);
		}
		catch (JsonException e)
		{
			Console.WriteLine("[JSONObject] improper JSON formatting: " + e.Message);
		}
	}

	public static JSONObject StringObject(string val)
	{
		JSONObject o = new JSONObject();
		o.type = Type.STRING;
		o.str = val;
		return o;
	}

	private static void Read(JSONObject o, JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				o.type = Type.OBJECT;
				o.list = new List<JSONObject>();
				o.keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					JSONObject child = new JSONObject();
					Read(child, p.Value);
					o.keys.Add(p.Name);
					o.list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				o.type = Type.ARRAY;
				o.list = new List<JSONObject>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					JSONObject child = new JSONObject();
					Read(child, item);
					o.list.Add(child);
				}
				break;
			case JsonValueKind.String:
				o.type = Type.STRING;
				o.str = e.GetString();
				break;
			case JsonValueKind.Number:
				o.type = Type.NUMBER;
				long l;
				if (e.TryGetInt64(out l))
				{
					o.useInt = true;
					o.i = l;
					o.n = l;
				}
				else
				{
					o.n = e.GetDouble();
					o.i = (long)o.n;
				}
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				o.type = Type.BOOL;
				o.b = e.ValueKind == JsonValueKind.True;
				break;
			default:
				o.type = Type.NULL;
				break;
		}
	}

	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsObject { get { return type == Type.OBJECT; } }

	public void Add(JSONObject obj)
	{
		if (obj == null)
			obj = new JSONObject();
		if (type != Type.ARRAY && type != Type.OBJECT)
		{
			type = Type.ARRAY;
			list = new List<JSONObject>();
		}
		if (list == null)
			list = new List<JSONObject>();
		if (type == Type.OBJECT)
			keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
		list.Add(obj);
	}

	public void AddField(string name, JSONObject obj)
	{
		if (obj == null)
			obj = new JSONObject();
		if (type != Type.OBJECT)
		{
			keys = new List<string>();
			if (type == Type.ARRAY && list != null)
			{
				for (int k = 0; k < list.Count; k++)
					keys.Add(k.ToString(CultureInfo.InvariantCulture));
			}
			else
				list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	public void AddField(string name, string val) { AddField(name, StringObject(val)); }
	public void AddField(string name, bool val) { AddField(name, new JSONObject(val)); }
	public void AddField(string name, int val) { AddField(name, new JSONObject((long)val)); }

	// The first field of that name, or null.
	public JSONObject GetField(string name)
	{
		if (IsObject)
		{
			int index = keys.IndexOf(name);
			if (index >= 0)
				return list[index];
		}
		return null;
	}

	// The ref forms leave the target unchanged when the field is missing, and return whether it was found.
	public bool GetField(ref string field, string name)
	{
		JSONObject o = GetField(name);
		if (o == null)
			return false;
		field = o.str;
		return true;
	}

	public bool GetField(ref int field, string name)
	{
		JSONObject o = GetField(name);
		if (o == null)
			return false;
		field = o.useInt ? (int)o.i : (int)o.n;
		return true;
	}

	public override string ToString()
	{
		return Print();
	}

	public string Print(bool pretty = false)
	{
		StringBuilder builder = new StringBuilder();
		Print(builder, pretty, 0);
		return builder.ToString();
	}

	private void Print(StringBuilder builder, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING:
			case Type.BAKED:
				if (type == Type.BAKED)
					builder.Append(str);
				else
					Quote(builder, str);
				break;
			case Type.NUMBER:
				if (useInt)
					builder.Append(i.ToString(CultureInfo.InvariantCulture));
				else
					builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL:
				builder.Append(b ? "true" : "false");
				break;
			case Type.OBJECT:
			case Type.ARRAY:
				bool isObject = type == Type.OBJECT;
				builder.Append(isObject ? '{' : '[');
				int count = list == null ? 0 : list.Count;
				for (int k = 0; k < count; k++)
				{
					if (k > 0)
						builder.Append(',');
					if (pretty)
						builder.Append('\n').Append('\t', depth + 1);
					if (isObject)
					{
						Quote(builder, keys[k]);
						builder.Append(pretty ? ": " : ":");
					}
					JSONObject item = list[k];
					if (item == null)
						builder.Append("null");
					else
						item.Print(builder, pretty, depth + 1);
				}
				if (pretty && count > 0)
					builder.Append('\n').Append('\t', depth);
				builder.Append(isObject ? '}' : ']');
				break;
			default:
				builder.Append("null");
				break;
		}
	}

	private static void Quote(StringBuilder builder, string s)
	{
		builder.Append('"');
		if (s != null)
		{
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					default:
						if (c < ' ')
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
		}
		builder.Append('"');
	}
}
