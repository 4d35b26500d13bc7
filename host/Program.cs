// The start: builds the scene, runs the frame loop and delivers the player's typed input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    const string Help = "commands: click <path> | call <path> <Component.Method> [args] | press | release | key <KeyCode> | "
        + "drag <from> <to> | wait <seconds> | show [path] | quit   (path: Canvas/MainPanel/StartBtn, name[i] = i-th of that name)";

    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        SceneBuilder.Build();
        EngineLoop.Run(0.1f);
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            if (a[0] == "quit") break;
            Console.WriteLine("> " + line.Trim());
            try { Run(a); }
            catch (KeyNotFoundException e) { Console.WriteLine("! " + e.Message); }
            catch (Exception e) { Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e)); }
            EngineLoop.Step();
            EngineLoop.Step();
        }
        Quit();
    }

    /// <summary>As Unity does when the player quits.</summary>
    public static void Quit()
    {
        foreach (var go in EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToList())
            go.SendMessage("OnApplicationQuit");
    }

    /// <summary>Runs one command (also used by the tests).</summary>
    public static void Run(params string[] a)
    {
        switch (a[0])
        {
            case "click": Click(Find(a[1])); break;
            case "call": Call(Find(a[1]), a[2], a.Skip(3).ToArray()); break;
            case "press": Input.SetMouseButton(0, true); break;
            case "release": Input.SetMouseButton(0, false); break;
            case "key":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                Input.SetKey(key, true);
                EngineLoop.Step();
                Input.SetKey(key, false);
                break;
            case "drag": Drag(Find(a[1]), Find(a[2])); break;
            case "wait": EngineLoop.Run(float.Parse(a[1], CultureInfo.InvariantCulture)); break;
            case "show":
                if (a.Length > 1) Show(Find(string.Join(" ", a.Skip(1)))); // a root name may hold a space ("Main Camera")
                else foreach (var r in EngineLoop.Roots) Console.WriteLine("  " + r.name + (r.activeSelf ? "" : " (off)"));
                break;
            default: Console.WriteLine(Help); break;
        }
    }

    /// <summary>The object at a path from a root, inactive ones included; "name[i]" is the i-th child of that name.</summary>
    public static GameObject Find(string path)
    {
        Transform t = null;
        foreach (var part in path.Split('/'))
        {
            int i = 0, b = part.LastIndexOf('[');
            string name = part;
            if (part.EndsWith("]") && b > 0 && int.TryParse(part.Substring(b + 1, part.Length - b - 2), out i)) name = part.Substring(0, b);
            var pool = t == null ? EngineLoop.Roots.Select(r => r.transform) : t.Cast<Transform>();
            t = pool.Where(x => x.name == name).Skip(i).FirstOrDefault();
            if (t == null) throw new KeyNotFoundException("no object " + path);
        }
        return t.gameObject;
    }

    static PointerEventData Pointer(GameObject over) => new PointerEventData(EventSystem.current)
    {
        position = over.transform.position,
        pointerCurrentRaycast = new RaycastResult { gameObject = over },
    };

    /// <summary>A tap: pointer down, up and click, each to the first object up the hierarchy that handles it.</summary>
    static void Click(GameObject go)
    {
        if (!go.activeInHierarchy) { Console.WriteLine("! " + go.name + " is not active"); return; }
        var e = Pointer(go);
        bool down = Send<IPointerDownHandler>(go, h => h.OnPointerDown(e)), up = Send<IPointerUpHandler>(go, h => h.OnPointerUp(e));
        if (!Send<IPointerClickHandler>(go, h => h.OnPointerClick(e)) && !down && !up) Console.WriteLine("! nothing to click on " + go.name);
    }

    static bool Send<T>(GameObject go, Action<T> call)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var handlers = t.GetComponents<T>().Where(h => ((Behaviour)(object)h).isActiveAndEnabled).ToList();
            foreach (var h in handlers) call(h);
            if (handlers.Count > 0) return true;
        }
        return false;
    }

    /// <summary>Drag and drop: the dragged object is the first with a drag handler at or under from; the pointer
    /// ends over to (the raycast result), which gets the drop.</summary>
    static void Drag(GameObject from, GameObject to)
    {
        var drag = from.GetComponentsInChildren<IBeginDragHandler>().Select(h => ((Component)h).gameObject).FirstOrDefault() ?? from;
        var e = Pointer(drag);
        Input.mousePosition = drag.transform.position;
        Input.SetMouseButton(0, true);
        Send<IPointerDownHandler>(drag, h => h.OnPointerDown(e));
        EngineLoop.Step();
        Send<IBeginDragHandler>(drag, h => h.OnBeginDrag(e));
        e = Pointer(to);
        Input.mousePosition = to.transform.position;
        Send<IDragHandler>(drag, h => h.OnDrag(e));
        EngineLoop.Step();
        Input.SetMouseButton(0, false);
        Send<IPointerUpHandler>(drag, h => h.OnPointerUp(e));
        Send<IDropHandler>(to, h => h.OnDrop(e));
        Send<IEndDragHandler>(drag, h => h.OnEndDrag(e));
    }

    /// <summary>Calls a public method of a component on the object, the arguments converted to its parameter types;
    /// InputField.text is typed into, set to the rest of the line. Other fields and properties are the game's state: refused.</summary>
    static void Call(GameObject go, string target, string[] args)
    {
        var dot = target.LastIndexOf('.');
        var comp = go.GetComponents<Component>().First(c => c.GetType().Name == target.Substring(0, dot));
        var name = target.Substring(dot + 1);
        if (comp is InputField field && name == "text")
        {
            field.text = string.Join(" ", args);
            return;
        }
        if (comp.GetType().GetMember(name).Any(x => x is FieldInfo || x is PropertyInfo))
        {
            Console.WriteLine("! " + target + " is not a method; call sets no field but InputField.text");
            return;
        }
        var m = comp.GetType().GetMethods().First(x => x.Name == name && x.GetParameters().Length >= args.Length
            && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        var values = m.GetParameters().Select((p, i) => i >= args.Length ? p.DefaultValue
            : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i], true) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        var result = m.Invoke(comp, values);
        if (m.ReturnType != typeof(void)) Console.WriteLine("= " + result);
    }

    /// <summary>Prints the object's state and components, then under it every Text, every Image's sprite, every mesh
    /// and every object with game scripts or switched off, by path.</summary>
    static void Show(GameObject go)
    {
        Console.WriteLine("[" + go.name + "] " + (go.activeInHierarchy ? "active" : go.activeSelf ? "inactive parent" : "inactive")
            + (go.transform is RectTransform ? " at local " + go.transform.localPosition : " at " + go.transform.position)
            + ": " + string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name))
            + (go.transform.childCount > 0 ? "; " + go.transform.childCount + " children" : ""));
        foreach (var t in go.GetComponentsInChildren<Transform>(true))
        {
            var path = new List<string>();
            for (var p = t; p != go.transform; p = p.parent)
            {
                var same = p.parent.Cast<Transform>().Where(x => x.name == p.name).ToList();
                path.Insert(0, p.name + (same.Count > 1 ? "[" + same.IndexOf(p) + "]" : ""));
            }
            var info = string.Join(" ", t.GetComponents<Component>().Select(c => c is Text x ? (x.enabled ? "" : "(hidden) ") + "\"" + x.text + "\"" : c is InputField f ? "<InputField \"" + f.text + "\">"
                : c is Toggle g ? "<Toggle " + (g.isOn ? "on" : "off") + ">" : c is Button b ? (b.interactable ? "<Button>" : "<Button disabled>")
                : c is Image i && i.sprite != null ? "[" + i.sprite.name + "]" : c is MeshRenderer ? "<mesh at " + t.position + ">" : c is MonoBehaviour && !(c is UnityEngine.EventSystems.UIBehaviour) && t != go.transform ? c.GetType().Name : null)
                .Where(x => x != null));
            if (info != "" || !t.gameObject.activeSelf && t != go.transform) Console.WriteLine("  " + (t == go.transform ? "." : string.Join("/", path)) + (t.gameObject.activeSelf ? "" : " (off)") + (info == "" ? "" : ": " + info));
        }
    }
}
