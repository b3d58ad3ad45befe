// Stand-in for UnityEngine.Resources: Assets/Resources/<path>.layout (a template object), .asset (a ScriptableObject),
// .png or .jpg (a Texture2D); null when there is no such file. Each asset is loaded once.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static void Reset() => loaded.Clear();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out var o) && o) return o;
            var file = Path.Combine(Host.ProjectRoot, "Assets", "Resources", path);
            if (File.Exists(file + ".layout")) o = Layout.Load(file + ".layout", null, false)[0];
            else if (File.Exists(file + ".asset")) o = Layout.LoadAsset(file + ".asset");
            else if (File.Exists(file + ".png") || File.Exists(file + ".jpg"))
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                tex.LoadImage(File.ReadAllBytes(File.Exists(file + ".png") ? file + ".png" : file + ".jpg"));
                o = tex;
            }
            else return null;
            o.name = Path.GetFileName(path);
            return loaded[path] = o;
        }
    }
}
