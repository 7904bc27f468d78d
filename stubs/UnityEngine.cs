// Stand-in for the Unity engine: objects, components and asset loading, with no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // The engine sends Awake and Start to any method of that name, private ones included.
        internal static void Send(object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            Send(instance, "Awake");
            return instance;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component {}

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        /// <summary>
        /// Only adds to the new parent's list in this stub, while Unity also detaches from the old
        /// parent and records the new one.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class Renderer : Component {}

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object {}

    public class Sprite : Object {}

    public class Mesh : Object {}

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Send(component, "Awake");
            // Unity defers Start until before the object's first frame update, but this stub runs
            // it at once.
            Send(component, "Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored and every child counts in this stub, unlike Unity, which
        /// skips inactive objects when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();
    }

    public class AssetBundle : Object
    {
        // Each listed path maps to its asset once loaded, so every load of a path gives the same object.
        private readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using var reader = new StreamReader(stream);
            while (reader.ReadLine() is { } path)
                bundle.assets[path] = null;
            return bundle;
        }

        public T LoadAsset<T>(string path) where T : Object, new() =>
            assets.TryGetValue(path, out var asset) ? (T)(assets[path] = asset ?? new T { name = path }) : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> assets = new();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object, new()
        {
            if (!assets.TryGetValue(key, out var asset))
                assets[key] = asset = new T { name = key };
            return new AsyncOperationHandle<T>((T)asset);
        }
    }

    public class AsyncOperationHandle<T>(T result)
    {
        public T WaitForCompletion() => result;
    }
}
