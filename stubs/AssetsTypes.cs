// Stand-in for the Unity engine: Resources and the asset types (TextAsset, Sprite, Texture2D, Material, AudioClip, Mesh, ScriptableObject).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Set by the host: builds the prefab (e.g. a car model) for a Resources path.</summary>
        public static Func<string, GameObject> PrefabProvider;

        static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            // Unlike Unity, which returns the same prefab asset each time, this stub builds one
            // through PrefabProvider on every call and gives null when no provider is set.
            if (type == typeof(GameObject)) return PrefabProvider?.Invoke(path);
            if (loaded.TryGetValue((type, path), out var old) && old != null) return old;
            Object made;
            if (type == typeof(TextAsset)) made = ReadText(path);
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                TextAsset text = ReadText(path);
                if (text == null) return null;
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(text.text, so);
                made = so;
            }
            else made = (Object)Activator.CreateInstance(type); // art does not exist here: a blank object stands in
            if (made == null) return null;
            made.name = Path.GetFileName(path);
            loaded[(type, path)] = made;
            return made;
        }

        static TextAsset ReadText(string path)
        {
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file));
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Rect rect { get; } = new Rect(0, 0, 100, 100);
    }

    public class Material : Object
    {
        // Replaced on every change, so a copy made by Instantiate keeps its own values.
        Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetColor(string name, Color value) => Set(name, value);
        void Set(string name, object value) => props = new Dictionary<string, object>(props) { [name] = value };
    }

    public class AudioClip : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        /// <summary>Joins the meshes' vertices, each moved by its matrix (sub-meshes are always merged).</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true)
        {
            var verts = new List<Vector3>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                foreach (var v in c.mesh.vertices) verts.Add(c.transform.MultiplyPoint3x4(v));
            }
            vertices = verts.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }
}
