// Stand-in for the JSONObject library (global namespace): a real JSON value; parses, prints, keeps fields in insertion order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }
    public delegate void FieldNotFound(string name);

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public long i;
    public bool useInt;
    public bool b;
    internal double d;

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public JSONObject() { }
    public JSONObject(Type t) { type = t; }
    public JSONObject(bool v) { type = Type.BOOL; b = v; }
    public JSONObject(float v) { type = Type.NUMBER; n = v; d = v; i = (long)v; }
    public JSONObject(double v) { type = Type.NUMBER; n = (float)v; d = v; i = (long)v; }
    public JSONObject(long v) { type = Type.NUMBER; n = v; d = v; i = v; useInt = true; }
    public JSONObject(string json)
    {
        if (string.IsNullOrEmpty(json)) return;
        try
        {
            int p = 0;
            JSONObject v = Parse(json, ref p);
            SkipWs(json, ref p);
            if (p != json.Length) throw new FormatException("trailing text");
            CopyFrom(v);
        }
        catch (Exception) { type = Type.NULL; list.Clear(); keys.Clear(); }
    }

    public static JSONObject Create(Type t) { return new JSONObject(t); }
    public static JSONObject Create(string json) { return new JSONObject(json); }
    public static JSONObject CreateStringObject(string val) { JSONObject o = new JSONObject(Type.STRING); o.str = val; return o; }

    public static implicit operator bool(JSONObject o) { return !ReferenceEquals(o, null); }

    public bool IsString { get { return type == Type.STRING; } }
    public bool IsObject { get { return type == Type.OBJECT; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsBool { get { return type == Type.BOOL; } }
    public int Count { get { return list.Count; } }

    public JSONObject this[string key] { get { return GetField(key); } set { SetField(key, value); } }
    public JSONObject this[int index]
    {
        get { return index >= 0 && index < list.Count ? list[index] : null; }
        set { if (index >= 0 && index < list.Count) list[index] = value; }
    }

    public void Add(JSONObject v)
    {
        if (type != Type.ARRAY) { type = Type.ARRAY; list.Clear(); keys.Clear(); }
        // A null item is stored here as a NULL value; the JSONObject library's Add adds nothing
        // for null.
        list.Add(v ?? new JSONObject());
    }
    public void Add(string v) { Add(CreateStringObject(v)); }
    public void Add(long v) { Add(new JSONObject(v)); }

    public void AddField(string name, JSONObject v)
    {
        if (type != Type.OBJECT) { type = Type.OBJECT; list.Clear(); keys.Clear(); }
        keys.Add(name);
        // A null value is stored here as a NULL field, where the library's AddField adds nothing;
        // and turning an array into an object here drops its items, which the library keeps, keyed
        // by their index as text.
        list.Add(v ?? new JSONObject());
    }
    public void AddField(string name, string v) { AddField(name, CreateStringObject(v)); }
    public void AddField(string name, bool v) { AddField(name, new JSONObject(v)); }
    public void AddField(string name, long v) { AddField(name, new JSONObject(v)); }
    public void AddField(string name, float v) { AddField(name, new JSONObject(v)); }

    public void SetField(string name, JSONObject v)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        // An existing field is replaced in place, keeping its position; the JSONObject library
        // removes it and adds it again at the end.
        if (k >= 0) list[k] = v ?? new JSONObject(); else AddField(name, v);
    }

    public JSONObject GetField(string name)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return k >= 0 ? list[k] : null;
    }

    bool Field(string name, FieldNotFound fail, out JSONObject v)
    {
        v = GetField(name);
        if (v != null) return true;
        if (fail != null) fail(name);
        return false;
    }
    long Whole { get { return useInt ? i : (long)n; } }
    public bool GetField(ref string field, string name, FieldNotFound fail = null) { JSONObject v; if (!Field(name, fail, out v)) return false; field = v.str; return true; }
    public bool GetField(ref bool field, string name, FieldNotFound fail = null) { JSONObject v; if (!Field(name, fail, out v)) return false; field = v.b; return true; }
    public bool GetField(ref int field, string name, FieldNotFound fail = null) { JSONObject v; if (!Field(name, fail, out v)) return false; field = (int)v.Whole; return true; }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }
    public bool HasFields(string[] names)
    {
        foreach (string name in names) if (!HasField(name)) return false;
        return true;
    }
    public void RemoveField(string name)
    {
        int k = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        if (k >= 0) { keys.RemoveAt(k); list.RemoveAt(k); }
    }

    public JSONObject Copy()
    {
        JSONObject c = new JSONObject();
        c.CopyFrom(this);
        for (int k = 0; k < c.list.Count; k++) c.list[k] = c.list[k].Copy();
        return c;
    }

    void CopyFrom(JSONObject o)
    {
        type = o.type; str = o.str; n = o.n; i = o.i; d = o.d; useInt = o.useInt; b = o.b;
        list = new List<JSONObject>(o.list); keys = new List<string>(o.keys);
    }

    public void Merge(JSONObject o)
    {
        if (o == null) return;
        if (type != Type.OBJECT || o.type != Type.OBJECT) { CopyFrom(o); return; }
        for (int k = 0; k < o.list.Count; k++)
        {
            JSONObject mine = GetField(o.keys[k]);
            if (mine != null && mine.type == Type.OBJECT && o.list[k].type == Type.OBJECT) mine.Merge(o.list[k]);
            else SetField(o.keys[k], o.list[k]);
        }
    }

    public Dictionary<string, string> ToDictionary()
    {
        Dictionary<string, string> r = new Dictionary<string, string>();
        for (int k = 0; k < list.Count && k < keys.Count; k++)
        {
            JSONObject v = list[k];
            if (v.type == Type.STRING) r[keys[k]] = v.str;
            else if (v.type == Type.NUMBER || v.type == Type.BOOL) r[keys[k]] = v.ToString();
        }
        return r;
    }

    public override string ToString() { return ToString(false); }
    public string ToString(bool pretty)
    {
        StringBuilder sb = new StringBuilder();
        Print(sb, pretty, 0);
        return sb.ToString();
    }

    void Print(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING: Quote(sb, str); break;
            // NaN and infinities print as null here; the JSONObject library writes them as quoted
            // text markers instead.
            case Type.NUMBER:
                if (useInt) sb.Append(i.ToString(Inv));
                else if (float.IsNaN(n) || float.IsInfinity(n)) sb.Append("null");
                else sb.Append(n.ToString("R", Inv));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.BAKED: sb.Append(str); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObj = type == Type.OBJECT;
                sb.Append(isObj ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append('\t', depth + 1);
                    if (isObj) { Quote(sb, keys[k]); sb.Append(pretty ? ": " : ":"); }
                    list[k].Print(sb, pretty, depth + 1);
                }
                if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
                sb.Append(isObj ? '}' : ']');
                break;
            default: sb.Append("null"); break;
        }
    }

    static void Quote(StringBuilder sb, string s)
    {
        if (s == null) { sb.Append("null"); return; }
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    static void SkipWs(string s, ref int p) { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

    static JSONObject Parse(string s, ref int p)
    {
        SkipWs(s, ref p);
        if (p >= s.Length) throw new FormatException("end of text");
        char c = s[p];
        if (c == '{' || c == '[')
        {
            bool isObj = c == '{';
            JSONObject o = new JSONObject(isObj ? Type.OBJECT : Type.ARRAY);
            p++;
            SkipWs(s, ref p);
            if (p < s.Length && s[p] == (isObj ? '}' : ']')) { p++; return o; }
            while (true)
            {
                if (isObj)
                {
                    SkipWs(s, ref p);
                    if (p >= s.Length || s[p] != '"') throw new FormatException("key expected");
                    o.keys.Add(ParseString(s, ref p));
                    SkipWs(s, ref p);
                    if (p >= s.Length || s[p] != ':') throw new FormatException("':' expected");
                    p++;
                }
                o.list.Add(Parse(s, ref p));
                SkipWs(s, ref p);
                if (p >= s.Length) throw new FormatException("end of text");
                if (s[p] == ',') { p++; continue; }
                if (s[p] != (isObj ? '}' : ']')) throw new FormatException("',' expected");
                p++;
                return o;
            }
        }
        if (c == '"') return CreateStringObject(ParseString(s, ref p));
        if (Word(s, ref p, "true")) return new JSONObject(true);
        if (Word(s, ref p, "false")) return new JSONObject(false);
        if (Word(s, ref p, "null")) return new JSONObject();
        int start = p;
        bool whole = true;
        while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0)
        {
            if (".eE".IndexOf(s[p]) >= 0) whole = false;
            p++;
        }
        string num = s.Substring(start, p - start);
        long l;
        if (whole && long.TryParse(num, NumberStyles.AllowLeadingSign, Inv, out l)) return new JSONObject(l);
        return new JSONObject(double.Parse(num, NumberStyles.Float, Inv));
    }

    static bool Word(string s, ref int p, string w)
    {
        if (string.CompareOrdinal(s, p, w, 0, w.Length) != 0) return false;
        p += w.Length;
        return true;
    }

    static string ParseString(string s, ref int p)
    {
        StringBuilder sb = new StringBuilder();
        p++;
        while (true)
        {
            if (p >= s.Length) throw new FormatException("unterminated string");
            char c = s[p++];
            if (c == '"') return sb.ToString();
            if (c != '\\') { sb.Append(c); continue; }
            if (p >= s.Length) throw new FormatException("unterminated string");
            char e = s[p++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber, Inv));
                    p += 4;
                    break;
                default: sb.Append(e); break;
            }
        }
    }
}
