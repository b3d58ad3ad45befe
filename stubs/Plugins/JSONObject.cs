// Stand-in for the JSONObject asset-store plugin: a JSON parser with the members the scripts use.
// str keeps a string as written in the JSON text (escapes not undone; callers use GameData.UnEscape).
// Text that does not parse gives an object of type NULL.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;   // values of an array or object
    public List<string> keys;       // keys of an object, as written
    public string str;              // a string's text between the quotes, escapes kept
    public float n;
    public bool b;
    string numberText;              // a number as written, for ToString

    public float f { get { return n; } }
    public bool IsNull { get { return type == Type.NULL; } }
    /// <summary>
    /// A non-container gives 0 here, unlike the plugin, which gives -1 when list is null.
    /// </summary>
    public int Count { get { return list == null ? 0 : list.Count; } }

    JSONObject() { }

    public JSONObject(string text) : this(text, -2, false, false) { }

    /// <summary>maxDepth &lt; 0: no limit. Deeper levels become NULL, keeping their raw text in str when
    /// storeExcessLevels. strict: strings may not hold raw control characters.</summary>
    public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        if (string.IsNullOrEmpty(text)) return;
        var p = new Parser { s = text, maxDepth = maxDepth, storeExcess = storeExcessLevels, strict = strict };
        JSONObject v = p.Value(0);
        if (v != null) { p.SkipWs(); if (p.i < text.Length) v = null; }
        if (v == null) return;
        type = v.type; list = v.list; keys = v.keys; str = v.str; n = v.n; b = v.b; numberText = v.numberText;
    }

    public JSONObject this[string key]
    {
        get
        {
            if (type != Type.OBJECT) return null;
            int i = keys.IndexOf(key);
            return i < 0 ? null : list[i];
        }
    }

    public JSONObject this[int index]
    {
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
    }

    public bool HasField(string key)
    {
        return type == Type.OBJECT && keys.Contains(key);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
            case Type.NUMBER: sb.Append(numberText ?? n.ToString(CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            case Type.ARRAY:
            case Type.OBJECT:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (obj) sb.Append('"').Append(keys[i]).Append("\":");
                    list[i].Write(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
        }
    }

    // Recursive descent over the text; every method returns null (or false) on a syntax error.
    class Parser
    {
        public string s;
        public int i;
        public int maxDepth;
        public bool storeExcess, strict;

        public void SkipWs()
        {
            while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r')) i++;
        }

        public JSONObject Value(int depth)
        {
            SkipWs();
            if (i >= s.Length) return null;
            char c = s[i];
            if (c == '{' || c == '[')
            {
                if (maxDepth >= 0 && depth > maxDepth)
                {
                    int start = i;
                    if (Container(depth) == null) return null;
                    return new JSONObject { str = storeExcess ? s.Substring(start, i - start) : null };
                }
                return Container(depth);
            }
            if (c == '"')
            {
                string t = String();
                return t == null ? null : new JSONObject { type = Type.STRING, str = t };
            }
            if (Literal("true")) return new JSONObject { type = Type.BOOL, b = true };
            if (Literal("false")) return new JSONObject { type = Type.BOOL, b = false };
            if (Literal("null")) return new JSONObject();
            return Number();
        }

        JSONObject Container(int depth)
        {
            bool obj = s[i] == '{';
            char close = obj ? '}' : ']';
            var o = new JSONObject { type = obj ? Type.OBJECT : Type.ARRAY, list = new List<JSONObject>() };
            if (obj) o.keys = new List<string>();
            i++;
            SkipWs();
            if (i < s.Length && s[i] == close) { i++; return o; }
            while (true)
            {
                if (obj)
                {
                    SkipWs();
                    if (i >= s.Length || s[i] != '"') return null;
                    string key = String();
                    SkipWs();
                    if (key == null || i >= s.Length || s[i] != ':') return null;
                    i++;
                    o.keys.Add(key);
                }
                JSONObject v = Value(depth + 1);
                if (v == null) return null;
                o.list.Add(v);
                SkipWs();
                if (i >= s.Length) return null;
                if (s[i] == ',') { i++; continue; }
                if (s[i] == close) { i++; return o; }
                return null;
            }
        }

        // The text between the quotes, escapes kept as written.
        string String()
        {
            int start = ++i;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '"') return s.Substring(start, i++ - start);
                if (c == '\\')
                {
                    if (i + 1 >= s.Length) return null;
                    char e = s[i + 1];
                    if (e == 'u')
                    {
                        if (i + 6 > s.Length) return null;
                        for (int k = i + 2; k < i + 6; k++) if (!char.IsAsciiHexDigit(s[k])) return null;
                        i += 6;
                        continue;
                    }
                    if ("\"\\/bfnrt".IndexOf(e) < 0) return null;
                    i += 2;
                    continue;
                }
                if (c < ' ' && strict) return null;
                i++;
            }
            return null;
        }

        bool Literal(string word)
        {
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) return false;
            i += word.Length;
            return true;
        }

        JSONObject Number()
        {
            int start = i;
            if (i < s.Length && s[i] == '-') i++;
            if (i >= s.Length || !char.IsAsciiDigit(s[i])) return null;
            if (s[i] == '0') i++; else Digits();
            if (i < s.Length && s[i] == '.') { i++; if (!Digits()) return null; }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                i++;
                if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
                if (!Digits()) return null;
            }
            string t = s.Substring(start, i - start);
            return new JSONObject { type = Type.NUMBER, numberText = t, n = (float)double.Parse(t, CultureInfo.InvariantCulture) };
        }

        bool Digits()
        {
            int start = i;
            while (i < s.Length && char.IsAsciiDigit(s[i])) i++;
            return i > start;
        }
    }
}
