// Stand-in for the Unity engine (UnityEngine), which cannot be had here: a plain object model that lets the
// plugins run. Every object is kept so that Resources finds it; a component's Awake runs when it is added to an
// active object, else when its object is activated. Asset bundles are blank placeholders: UTF-8 text, one asset
// a line, "name Type [Component ...]", where Type is GameObject (then its components) or a ScriptableObject type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();

        public Object()
        {
            All.Add(this);
        }

        public virtual string name { get; set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (active)
            {
                component.Wake();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                components.ToList().ForEach(component => component.Wake());
            }
        }
    }

    public class Component : Object
    {
        private bool awake;

        public GameObject gameObject { get; internal set; }

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Wake()
        {
            if (awake)
            {
                return;
            }
            awake = true;
            try
            {
                GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                // As Unity does, an exception in Awake is logged and the rest of the world goes on.
                Console.WriteLine($"[Exception] {ex.InnerException}");
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public class Sprite : Object
    {
    }

    public class Animator : Component
    {
        public float speed = 1f;
    }

    /// <summary>
    /// A rotation; nothing here turns anything, as the renderer is not rebuilt.
    /// </summary>
    public struct Quaternion
    {
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    Object asset;
                    if (words[1] == nameof(GameObject))
                    {
                        var prefab = new GameObject(words[0]);
                        foreach (var component in words.Skip(2))
                        {
                            prefab.AddComponent(FindType(component));
                        }
                        asset = prefab;
                    }
                    else
                    {
                        asset = ScriptableObject.CreateInstance(FindType(words[1]));
                        asset.name = words[0];
                    }
                    bundle.assets.Add(asset);
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(asset => asset.name == name);

        public Object[] LoadAllAssets() => assets.ToArray();

        private static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(name)).First(type => type != null);
    }
}

namespace UnityEngine.TestTools
{
    public static class LogAssert
    {
    }
}
