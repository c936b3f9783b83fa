// The host's command loop: builds the scene (Scene.Build), then reads typed commands from standard input, one a
// line, and runs one second of frames after each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Reads commands, resolves "Type[name].member" paths by reflection against the built scene, and
/// drives UI input through the scene's components. A bad command ends as a CommandException
/// message, never the loop.
/// </summary>
public static class Program
{
    /// <summary>
    /// The escapes listed here are the ones Tokenize decodes, and the argument kinds are the ones
    /// ParseValue reads.
    /// </summary>
    const string Help =
        "commands:\n" +
        "  Type[name].Method args...     call a method (args: int, float, bool, \"string\", enum, #RRGGBB, object name)\n" +
        "  get Type[name].member...      print a field or property; set Type[name].member value\n" +
        "  type NAME text                set an input field's text (onValueChanged, onEndEdit)\n" +
        "  select NAME start end         select raw text (tags included) in a TMP input field\n" +
        "  caret NAME pos                place the caret (raw index in a TMP input field)\n" +
        "  click NAME                    click a button (or flip a toggle)\n" +
        "  key KEY[+KEY]                 press keys for one frame (KeyCode names)\n" +
        "  mouse x y [button]            move the pointer; with a button, press and release it\n" +
        "  clipboard text | wait seconds | show [NAME] | help | quit\n" +
        "NAME is an object's name, or Parent/Child; quoted text takes \\n \\t \\\" escapes.";

    /// <summary>The scene the commands act on (Main builds it; a test may set it).</summary>
    public static Scene s_Scene;
    /// <summary>
    /// Counts the entries of StandIn.Exceptions already printed; ShowExceptions prints from this
    /// index to the end and advances it, so each recorded exception is reported once.
    /// </summary>
    static int s_ExceptionsShown;
    /// <summary>
    /// Used for every member lookup in paths: public and non-public, instance and static, with
    /// inherited static members included through FlattenHierarchy.
    /// </summary>
    static readonly BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

    public static int Main(string[] args)
    {
        // With the invariant culture, "0.5" parses the same on any machine and Format prints
        // floats back with a '.' decimal point.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
        Directory.CreateDirectory(dataFolder);
        s_Scene = Scene.Build(dataFolder);
        // One second of frames lets Start and the first frames run before any command;
        // ShowExceptions then reports whatever they threw.
        StandIn.RunSeconds(1);
        Console.WriteLine("Alrerix scene loaded; data folder " + dataFolder + ". Type 'help' for commands.");
        ShowExceptions();

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // With input from a file or pipe, each command is echoed after "> ", so the output
            // reads as a transcript with each reply under its command.
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            if (line == "quit" || line == "exit") break;
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                // An exception thrown inside a member invoked by reflection arrives wrapped in
                // TargetInvocationException, and unwrapping it shows the real one. A
                // CommandException prints only its message; any other exception is prefixed with
                // its type name.
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine("error: " + (e is CommandException ? e.Message : e.GetType().Name + ": " + e.Message));
            }
            // Runs after failures as well, so exceptions recorded during a command's frames print
            // under that command.
            ShowExceptions();
            Console.Out.Flush();
        }
        return 0;
    }

    /// <summary>
    /// Marks errors in the command itself, such as unknown names, bad usage or an unreadable
    /// argument; Main prints these without a type name.
    /// </summary>
    class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    static void ShowExceptions()
    {
        for (; s_ExceptionsShown < StandIn.Exceptions.Count; s_ExceptionsShown++)
        {
            Exception e = StandIn.Exceptions[s_ExceptionsShown];
            // Keeps only the trimmed first line of the stack trace, the place that threw. An
            // exception with no trace prints without the parenthesised part.
            string where = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Console.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + (where.Length > 0 ? " (" + where + ")" : ""));
        }
    }

    /// <summary>Runs one typed command (as Main reads it), then 1 s of frames for commands that act.</summary>
    public static void Execute(string line)
    {
        // Main passes only non-empty trimmed lines, so words holds at least one entry and words[0]
        // is the command.
        List<string> words = Tokenize(line);
        string command = words[0];
        switch (command)
        {
            // help, show, get and wait return early and skip the closing second of frames. The
            // first three only read, and wait runs its own frames.
            case "help":
                Console.WriteLine(Help);
                return;
            case "show":
                Show(words.Count > 1 ? FindObject(words[1]) : null);
                return;
            case "get":
                Need(words, 2, "get Type[name].member");
                Console.WriteLine(Format(GetPath(words[1])));
                return;
            case "set":
                Need(words, 3, "set Type[name].member value");
                // The value is the rest of the line, so it may hold spaces without quotes. A
                // single quoted word comes back unescaped from RestOf.
                SetPath(words[1], RestOf(line, words, 2));
                break;
            case "type":
                Need(words, 2, "type NAME text");
                TypeText(words[1], words.Count > 2 ? RestOf(line, words, 2) : "");
                break;
            case "select":
                Need(words, 4, "select NAME start end");
                SelectText(words[1], ParseInt(words[2]), ParseInt(words[3]));
                break;
            case "caret":
                Need(words, 3, "caret NAME pos");
                PlaceCaret(words[1], ParseInt(words[2]));
                break;
            case "click":
                Need(words, 2, "click NAME");
                Click(words[1]);
                break;
            case "key":
                Need(words, 2, "key KEY[+KEY]");
                // "LeftControl+C" becomes two KeyCode values pressed together. ParseEnum matches
                // the names without regard to case.
                StandIn.PressKeys(words[1].Split('+').Select(k => (KeyCode)ParseEnum(typeof(KeyCode), k)).ToArray());
                break;
            case "mouse":
                Need(words, 3, "mouse x y [button]");
                // The pointer takes x and y, with z fixed at 0. An optional fourth word is the
                // mouse button index passed to PressMouse.
                StandIn.SetPointer(new Vector3(ParseFloat(words[1]), ParseFloat(words[2]), 0f));
                if (words.Count > 3) StandIn.PressMouse(ParseInt(words[3]));
                break;
            case "clipboard":
                GUIUtility.systemCopyBuffer = words.Count > 1 ? RestOf(line, words, 1) : "";
                break;
            case "wait":
                Need(words, 2, "wait seconds");
                StandIn.RunSeconds(ParseFloat(words[1]));
                return;
            default:
                // Any other first word must be a dotted path, such as
                // Slider[ZoomSlider].SetValueWithoutNotify. The remaining words are its arguments,
                // each parsed for its parameter's type.
                if (!command.Contains('.')) throw new CommandException("unknown command '" + command + "' (type 'help')");
                object result = CallPath(command, words.Skip(1).ToList());
                // CallPath returns null for void methods and for calls that threw, so only a real
                // return value is printed.
                if (result != null) Console.WriteLine(Format(result));
                break;
        }
        // Acting commands get one second of frames, so whatever they started has run before the
        // next command reads the scene.
        StandIn.RunSeconds(1);
    }

    static void Need(List<string> words, int count, string usage)
    {
        if (words.Count < count) throw new CommandException("usage: " + usage);
    }

    // ---- words ----

    // Words split at spaces; "quoted words" may hold spaces and the escapes \n \t \" \\.
    static List<string> Tokenize(string line)
    {
        // Example: `type Name "a b\n"` gives three words: type, Name, and "a b" followed by a
        // newline. A backslash before any other character keeps that character, so \" gives a
        // quote and \\ a backslash.
        var words = new List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            var sb = new StringBuilder();
            // An unclosed quote takes the rest of the line. The step past the missing closing
            // quote then goes beyond the end, which only ends the outer loop.
            if (line[i] == '"')
            {
                i++;
                while (i < line.Length && line[i] != '"')
                {
                    if (line[i] == '\\' && i + 1 < line.Length)
                    {
                        i++;
                        sb.Append(line[i] == 'n' ? '\n' : line[i] == 't' ? '\t' : line[i]);
                    }
                    else sb.Append(line[i]);
                    i++;
                }
                i++;
            }
            else
            {
                // A [name] may hold spaces.
                int depth = 0;
                // Example: `Button[Save Button].onClick` stays one word. Quotes inside an unquoted
                // word get no special treatment.
                while (i < line.Length && (depth > 0 || !char.IsWhiteSpace(line[i])))
                {
                    if (line[i] == '[') depth++;
                    if (line[i] == ']') depth--;
                    sb.Append(line[i]);
                    i++;
                }
            }
            words.Add(sb.ToString());
        }
        return words;
    }

    // The text from word 'from' on: one quoted word as it reads, else the rest of the line as typed.
    static string RestOf(string line, List<string> words, int from)
    {
        // Works on the raw line, not the tokens, so spacing inside the value survives. For `set
        // Text[A].text  x  y` with from 2, the result is "x  y" with its double space.
        string raw = line;
        for (int i = 0; i < from; i++)
        {
            raw = raw.TrimStart();
            // SkipWord must mark the end of a word exactly as Tokenize does, or the skipped text
            // would not line up with words[from].
            raw = raw.Substring(SkipWord(raw));
        }
        raw = raw.Trim();
        // Only a value that is one quoted word comes back unescaped. `type Name "a\nb"` returns
        // the decoded word with a real newline, while `"a" "b"` is two words and keeps its quotes.
        if (words.Count == from + 1 && raw.StartsWith("\"") && raw.EndsWith("\"") && raw.Length > 1) return words[from];
        return raw;
    }

    static int SkipWord(string s)
    {
        int i = 0;
        // A backslash skips the next character, so an escaped quote does not end the word. The
        // result is the index after the closing quote, or the string's length when that quote is
        // missing.
        if (s.StartsWith("\""))
        {
            i = 1;
            while (i < s.Length && s[i] != '"') { if (s[i] == '\\') i++; i++; }
            return Math.Min(i + 1, s.Length);
        }
        int depth = 0;
        while (i < s.Length && (depth > 0 || !char.IsWhiteSpace(s[i])))
        {
            if (s[i] == '[') depth++;
            if (s[i] == ']') depth--;
            i++;
        }
        return i;
    }

    static int ParseInt(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static object ParseEnum(Type type, string s)
    {
        // Case is ignored, so "space" and "Space" both name KeyCode.Space. A name that matches
        // nothing becomes a CommandException naming the enum.
        try { return Enum.Parse(type, s, true); }
        catch (ArgumentException) { throw new CommandException("no " + type.Name + " named '" + s + "'"); }
    }

    // ---- finding things ----

    static Dictionary<string, List<Type>> s_Types;

    /// <summary>
    /// The name table is built once, on the first lookup, from the program's assembly, the engine's
    /// and the host's. Distinct scans an assembly only once if two of these are the same.
    /// </summary>
    static Type FindType(string name)
    {
        if (s_Types == null)
        {
            s_Types = new Dictionary<string, List<Type>>();
            var assemblies = new[] { typeof(AlrerixOfficeManager).Assembly, typeof(GameObject).Assembly, typeof(Scene).Assembly };
            foreach (var assembly in assemblies.Distinct())
                foreach (var t in assembly.GetTypes())
                {
                    if (t.Name.Contains('<')) continue;
                    // A nested type is keyed as Outer.Inner by its declaring type's name.
                    // Namespaces are never part of a key.
                    string key = t.IsNested ? t.DeclaringType.Name + "." + t.Name : t.Name;
                    if (!s_Types.TryGetValue(key, out var list)) s_Types[key] = list = new List<Type>();
                    list.Add(t);
                }
        }
        if (!s_Types.TryGetValue(name, out var found)) throw new CommandException("no type named '" + name + "'");
        // When several types share a key, the first added wins: assemblies in the order listed
        // above, then the order GetTypes returns.
        return found[0];
    }

    static GameObject FindObject(string name)
    {
        var go = s_Scene.Find(name);
        if (go == null) throw new CommandException("no object named '" + name + "'");
        return go;
    }

    /// <summary>
    /// GetComponents also returns components derived from the type. With a "Parent/Child" name the
    /// search covers only that object; with a plain name, every scene object of that name; with no
    /// name, every scene object.
    /// </summary>
    static Component FindComponent(Type type, string name)
    {
        var all = new List<Component>();
        if (name != null && name.Contains('/')) all.AddRange(FindObject(name).GetComponents(type));
        else
            foreach (var go in StandIn.SceneObjects)
                if (name == null || go.name == name)
                    all.AddRange(go.GetComponents(type));
        if (all.Count == 0)
            throw new CommandException("no " + type.Name + (name == null ? "" : " on an object named '" + name + "'") + " in the scene");
        // With a name, the first component on an active object wins, otherwise the first found.
        // Without a name, a single match or a single active match is taken.
        if (all.Count == 1 || name != null) return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all[0];
        var active = all.Where(c => c.gameObject.activeInHierarchy).ToList();
        if (active.Count == 1) return active[0];
        // The error lists each candidate as Type[object], so the command can be repeated with a
        // name; Distinct folds objects that share a name.
        throw new CommandException(all.Count + " " + type.Name + " components; name one: " +
                                   string.Join(", ", all.Select(c => type.Name + "[" + c.gameObject.name + "]").Distinct()));
    }

    // "Type[name].a.b" -> the start (component, or null for statics), its type, and the member names.
    static void ParsePath(string path, out object start, out Type type, out List<string> members)
    {
        string head;
        string name = null;
        int bracket = path.IndexOf('[');
        int dot = path.IndexOf('.');
        string rest;
        // A bracket counts only when it comes before the first dot, so a name may hold dots:
        // "Text[a.b].text" gives head Text, name "a.b" and rest ".text".
        if (bracket >= 0 && (dot < 0 || bracket < dot))
        {
            int close = path.IndexOf(']', bracket);
            if (close < 0) throw new CommandException("missing ']' in " + path);
            head = path.Substring(0, bracket);
            name = path.Substring(bracket + 1, close - bracket - 1);
            rest = path.Substring(close + 1);
        }
        else
        {
            head = dot < 0 ? path : path.Substring(0, dot);
            rest = dot < 0 ? "" : path.Substring(dot);
        }
        type = FindType(head);
        // Empty parts are dropped: "Slider[ZoomSlider].value" yields the one member value, and a
        // bare "Slider" yields none.
        members = rest.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        start = null;
        // Only the first member decides. When it is static and no name was given, the walk starts
        // at null and no component is searched for.
        bool isStatic = members.Count > 0 && type.GetMember(members[0], Members).Any(m => IsStatic(m));
        if (name != null || !isStatic)
        {
            // A component type is found in the scene, and a GameObject must be named. Any other
            // type allows only static members, and otherwise the error says so.
            if (typeof(Component).IsAssignableFrom(type)) start = FindComponent(type, name);
            else if (type == typeof(GameObject)) start = name != null ? FindObject(name) : throw new CommandException("name the GameObject: GameObject[name]");
            else if (!isStatic) throw new CommandException(type.Name + " is not a component; only its static members can be reached");
        }
    }

    static bool IsStatic(MemberInfo m)
    {
        switch (m)
        {
            case FieldInfo f: return f.IsStatic;
            // A property counts as static by its getter, or by its setter when it has no getter.
            // The true argument lets non-public accessors count.
            case PropertyInfo p: return (p.GetGetMethod(true) ?? p.GetSetMethod(true)).IsStatic;
            case MethodInfo mi: return mi.IsStatic;
        }
        return false;
    }

    static object GetMember(object target, Type type, string name)
    {
        // Fields are tried before properties, and indexed properties are passed over. A name that
        // matches only an indexer gets the "no field or property" error.
        var f = type.GetField(name, Members);
        if (f != null) return f.GetValue(f.IsStatic ? null : Need(target, name));
        var p = type.GetProperty(name, Members);
        if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(p.GetGetMethod(true).IsStatic ? null : Need(target, name));
        throw new CommandException(type.Name + " has no field or property '" + name + "'");
    }

    static object Need(object target, string member)
    {
        // Unity objects overload ==, so a destroyed object compares equal to null while the C#
        // reference is still set. Both cases stop with a message naming the member being reached.
        if (target == null || (target is UnityEngine.Object o && o == null)) throw new CommandException("null before ." + member);
        return target;
    }

    // Follows all members but the last ('keep' of them left over).
    static object Walk(string path, int keep, out Type type, out List<string> members)
    {
        ParsePath(path, out object target, out type, out members);
        // Each step goes on from the runtime type of the value reached, so a member declared only
        // on a derived type is still found after a field typed as its base.
        for (int i = 0; i < members.Count - keep; i++)
        {
            target = GetMember(target, type, members[i]);
            // A null partway along ends the walk with an error naming the member that gave it.
            // With keep 1, the last member is left for the caller to set or call.
            if (target == null) throw new CommandException(members[i] + " is null");
            type = target.GetType();
        }
        return target;
    }

    static object GetPath(string path)
    {
        // With no members this returns the start itself, so "get Slider[ZoomSlider]" prints the
        // component as "ZoomSlider (Slider)".
        object target = Walk(path, 0, out _, out _);
        return target;
    }

    static void SetPath(string path, string value)
    {
        object target = Walk(path, 1, out Type type, out List<string> members);
        if (members.Count == 0) throw new CommandException("name a member to set");
        string name = members[members.Count - 1];
        var f = type.GetField(name, Members);
        if (f != null)
        {
            f.SetValue(f.IsStatic ? null : Need(target, name), ParseValue(value, f.FieldType));
        }
        else
        {
            var p = type.GetProperty(name, Members);
            // A missing name and a property without a setter give the same error.
            if (p == null || !p.CanWrite) throw new CommandException(type.Name + " has no settable field or property '" + name + "'");
            p.SetValue(p.GetSetMethod(true).IsStatic ? null : Need(target, name), ParseValue(value, p.PropertyType));
        }
        // The printed value is read back after the assignment, so it shows what the member now
        // holds, not the text as typed.
        Console.WriteLine(name + " = " + Format(GetMember(target, type, name)));
    }

    static object CallPath(string path, List<string> args)
    {
        object target = Walk(path, 1, out Type type, out List<string> members);
        if (members.Count == 0) throw new CommandException("name a method: Type[name].Method");
        string name = members[members.Count - 1];
        // Overloads are ordered by how far their parameter count is from the argument count: with
        // two arguments, a two-parameter method is tried before one- and three-parameter ones, and
        // ties keep GetMethods' order. Generic definitions are left out.
        var methods = type.GetMethods(Members).Where(m => m.Name == name && !m.IsGenericMethodDefinition)
            .OrderBy(m => Math.Abs(m.GetParameters().Length - args.Count)).ToList();
        if (methods.Count == 0) throw new CommandException(type.Name + " has no method '" + name + "'");
        Exception parseError = null;
        foreach (var m in methods)
        {
            var ps = m.GetParameters();
            // An overload is skipped when given too many arguments or fewer than its required
            // parameters. Missing trailing arguments take the parameters' default values.
            if (args.Count > ps.Length || ps.Count(p => !p.HasDefaultValue) > args.Count) continue;
            object[] values = new object[ps.Length];
            try
            {
                for (int i = 0; i < ps.Length; i++) values[i] = i < args.Count ? ParseValue(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            }
            catch (Exception e) { parseError = e; continue; }
            object result;
            try
            {
                result = m.Invoke(m.IsStatic ? null : Need(target, name), values);
            }
            catch (TargetInvocationException e)
            {
                // The call ran and threw, as a handler can: reported, and the frames still run.
                Exception inner = e.InnerException ?? e;
                Console.WriteLine("exception: " + inner.GetType().Name + ": " + inner.Message + " (" + (inner.StackTrace ?? "").Split('\n')[0].Trim() + ")");
                return null;
            }
            // A non-void method returning null yields the string "null", so Execute still prints a
            // reply for it, in quotes.
            return m.ReturnType == typeof(void) ? null : result ?? "null";
        }
        if (parseError != null) throw parseError;
        throw new CommandException(type.Name + "." + name + " takes " +
                                   string.Join(" or ", methods.Select(m => "(" + string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)) + ")")));
    }

    static object ParseValue(string s, Type type)
    {
        // A string parameter takes the text as typed, "null" included. For other reference types,
        // "null" gives null.
        if (type == typeof(string)) return s;
        if (s == "null" && !type.IsValueType) return null;
        if (type == typeof(int)) return ParseInt(s);
        if (type == typeof(float)) return ParseFloat(s);
        if (type == typeof(double)) return double.Parse(s, CultureInfo.InvariantCulture);
        // "1" reads as true. Any other text goes to bool.Parse, which accepts true or false in any
        // case and throws on "0".
        if (type == typeof(bool)) return s == "1" || bool.Parse(s);
        if (type.IsEnum) return ParseEnum(type, s);
        if (type == typeof(Color))
        {
            if (s.StartsWith("#"))
            {
                // "#RRGGBB" gets an opaque alpha byte appended, while "#RRGGBBAA" is used as
                // written. Example: "#336699" becomes 0x336699FF, giving 0.2, 0.4, 0.6 and alpha
                // 1.
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
                if (s.Length == 7) v = (v << 8) | 0xFF;
                return new Color(((v >> 24) & 255) / 255f, ((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f);
            }
            // Without '#', the text is "r,g,b" or "r,g,b,a" in 0 to 1, and a missing alpha
            // defaults to 1.
            var c = s.Split(',').Select(ParseFloat).ToArray();
            return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
        }
        if (type == typeof(Vector2) || type == typeof(Vector3))
        {
            var v = s.Split(',').Select(ParseFloat).ToArray();
            if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
        }
        if (type == typeof(GameObject)) return FindObject(s);
        if (typeof(Component).IsAssignableFrom(type))
        {
            var c = FindObject(s).GetComponent(type);
            if (c == null) throw new CommandException("'" + s + "' has no " + type.Name);
            return c;
        }
        throw new CommandException("cannot read a " + type.Name + " from '" + s + "'");
    }

    static string Format(object value)
    {
        // Case order matters. A string enumerates its characters, so string comes before
        // IEnumerable. Transform enumerates its children, so Component does too. The
        // destroyed-object case comes before the component cases, so a destroyed text or field is
        // never read.
        switch (value)
        {
            case null: return "null";
            // Strings print quoted, with backslash, newline and quote escaped in the form Tokenize
            // reads back. Tabs print as they are.
            case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
            case float f: return f.ToString(CultureInfo.InvariantCulture);
            case bool b: return b ? "true" : "false";
            case Color c: return "#" + ColorHex(c);
            case UnityEngine.Object o when o == null: return "null (destroyed)";
            // Text components and input fields print as their quoted text, so a get on a label
            // reads like the screen.
            case TMP_Text t: return Format(t.text);
            case Text t: return Format(t.text);
            case TMP_InputField f: return Format(f.text);
            case InputField f: return Format(f.text);
            case GameObject go: return go.name + (go.activeInHierarchy ? "" : " (inactive)");
            case Component c: return c.gameObject.name + " (" + c.GetType().Name + ")";
            case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static string ColorHex(Color c)
    {
        // The Color32 conversion turns each channel from 0 to 1 into a byte: Color(1, 0, 0, 1)
        // prints as FF0000FF, with alpha last, as ParseValue reads it.
        Color32 c32 = c;
        return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2") + c32.a.ToString("X2");
    }

    // ---- input ----

    static void TypeText(string name, string text)
    {
        // When an object holds both kinds of field, the TMP one is used. onEndEdit always follows,
        // as if the text had been typed and the field left.
        var go = FindObject(name);
        var tmp = go.GetComponent<TMP_InputField>();
        var ui = go.GetComponent<InputField>();
        // Setting a new text raises onValueChanged; the same text again raises it here.
        if (tmp != null)
        {
            if (tmp.text == text) tmp.onValueChanged.Invoke(text);
            else tmp.text = text;
            tmp.onEndEdit.Invoke(text);
        }
        else if (ui != null)
        {
            if (ui.text == text) ui.onValueChanged.Invoke(text);
            else ui.text = text;
            ui.onEndEdit.Invoke(text);
        }
        else throw new CommandException("'" + name + "' has no input field");
    }

    static TMP_InputField TmpField(string name)
    {
        var field = FindObject(name).GetComponent<TMP_InputField>();
        if (field == null) throw new CommandException("'" + name + "' has no TMP input field");
        return field;
    }

    static void SelectText(string name, int start, int end)
    {
        TmpField(name).SelectRaw(start, end);
    }

    static void PlaceCaret(string name, int position)
    {
        var go = FindObject(name);
        var tmp = go.GetComponent<TMP_InputField>();
        // A TMP field takes the position as stringPosition, an index into the raw text. A legacy
        // InputField takes it as caretPosition.
        if (tmp != null) { tmp.stringPosition = position; return; }
        var ui = go.GetComponent<InputField>();
        if (ui == null) throw new CommandException("'" + name + "' has no input field");
        ui.caretPosition = position;
    }

    static void Click(string name)
    {
        var go = FindObject(name);
        // Sends one left-button click with no pointer position to the object's first
        // IPointerClickHandler, which for a Button or Toggle is that component.
        var click = new PointerEventData { button = PointerEventData.InputButton.Left };
        var handler = go.GetComponent<IPointerClickHandler>();
        if (handler == null) throw new CommandException("'" + name + "' has no button or toggle");
        // A hidden object gets a printed note but still receives the call, which leaves the
        // decision to the handler.
        if (!go.activeInHierarchy) Console.WriteLine("(" + name + " is not shown; the click does nothing)");
        handler.OnPointerClick(click);
    }

    // ---- show ----

    static void Show(GameObject under)
    {
        // Goes over every object, shown or not. Text components owned by input fields and
        // dropdowns go into a skip set, because Describe prints the field's text or the dropdown's
        // choice on the owner itself.
        var textComponents = new HashSet<object>();
        foreach (var go in StandIn.SceneObjects)
        {
            // An input field shows its text itself; its placeholder only while it is empty.
            var tmp = go.GetComponent<TMP_InputField>();
            if (tmp != null)
            {
                textComponents.Add(tmp.textComponent);
                var placeholder = go.transform.Find("TextArea/Placeholder");
                // The placeholder is skipped only while the field holds text, so an empty field's
                // placeholder gets its own line.
                if (placeholder != null && tmp.text.Length > 0) textComponents.Add(placeholder.GetComponent<TMP_Text>());
            }
            var ui = go.GetComponent<InputField>();
            if (ui != null) textComponents.Add(ui.textComponent);
            var dd = go.GetComponent<Dropdown>();
            if (dd != null) textComponents.Add(dd.captionText);
        }
        // With a name, only that object's tree is printed; otherwise every root object's tree is.
        var roots = under != null ? new List<GameObject> { under } : StandIn.SceneObjects.Where(g => g.transform.parent == null).ToList();
        var lines = new List<string>();
        foreach (var root in roots) ShowTree(root, 0, textComponents, lines);
        // Nothing printed means everything was inactive or silent. A named inactive object is
        // reported as not shown.
        if (lines.Count == 0) lines.Add(under != null && !under.activeInHierarchy ? under.name + " is not shown" : "(nothing shown)");
        foreach (var l in lines) Console.WriteLine(l);
    }

    static bool ShowTree(GameObject go, int depth, HashSet<object> skip, List<string> lines)
    {
        // activeInHierarchy is false for every descendant of an inactive object, so a hidden
        // subtree is skipped whole.
        if (!go.activeInHierarchy) return false;
        string what = Describe(go, skip);
        var childLines = new List<string>();
        foreach (Transform child in go.transform) ShowTree(child.gameObject, depth + 1, skip, childLines);
        // An object with nothing to say and no shown children prints no line, so empty layout
        // containers drop out.
        if (what.Length == 0 && childLines.Count == 0) return false;
        string indent = new string(' ', depth * 2);
        // A silent object with one silent-child leaf (a button's label) takes one line.
        if (what.Length == 0 && childLines.Count == 1)
        {
            // Example: for SaveButton, whose child Label shows "Save", the line reads
            // SaveButton/Label "Save" at the button's indent.
            lines.Add(indent + go.name + "/" + childLines[0].TrimStart());
            return true;
        }
        // Otherwise the object's own line comes first, followed by its children's lines, already
        // indented one level deeper.
        lines.Add(indent + go.name + what);
        lines.AddRange(childLines);
        return true;
    }

    static string Describe(GameObject go, HashSet<object> skip)
    {
        var parts = new List<string>();
        // Components add their parts in the object's component order. The result starts with a
        // space so it can follow the object's name.
        foreach (var c in go.GetComponents<Component>())
        {
            if (skip.Contains(c)) continue;
            switch (c)
            {
                case TMP_Text t when t.enabled && t.text.Length > 0: parts.Add(Format(t.text)); break;
                case Text t when t.enabled && t.text.Length > 0: parts.Add(Format(t.text)); break;
                case TMP_InputField f: parts.Add("[input " + Format(f.text) + "]"); break;
                case InputField f: parts.Add("[input " + Format(f.text) + "]"); break;
                case Toggle t: parts.Add(t.isOn ? "[on]" : "[off]"); break;
                case Slider s: parts.Add("[slider " + Format(s.value) + "]"); break;
                // Shows the chosen option's text, or "-" when value lies beyond the options, then
                // every option joined with '|'.
                case Dropdown d: parts.Add("[dropdown " + (d.value < d.options.Count ? Format(d.options[d.value].text) : "-") + " of " + string.Join("|", d.options.Select(o => o.text)) + "]"); break;
                // A directory row counts as selected only when its background image has exactly
                // the item's selectedColor.
                case DirInfoScrollItem dir when dir.backgroundImage != null && dir.backgroundImage.color == dir.selectedColor: parts.Add("(selected)"); break;
                case FileInfoScrollItem file when file.bIsTicked: parts.Add("(ticked)"); break;
                case Button b:
                    // A swatch without a label shows its colour.
                    if (b.GetComponentInChildren<Text>() == null && b.GetComponentInChildren<TMP_Text>() == null && b.image != null) parts.Add("[#" + ColorHex(b.image.color) + "]");
                    // A disabled or non-interactable button is marked, whether or not it has a
                    // label.
                    if (!b.enabled || !b.interactable) parts.Add("(disabled)");
                    break;
            }
        }
        return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
    }
}
