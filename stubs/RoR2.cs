// Stand-in for the game (RoR2): the body catalog, skins and language that the plug-in reads and writes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
                callback();
            else
                onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public enum BodyIndex { None = -1 }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new();
        public static SkinDef[][] skins;
        private static GameObject[] bodyPrefabs;

        // The game's part: takes the body prefabs with their skins and makes the catalog available.
        public static void Init(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs;
            skins = prefabs.Select(body => body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string name) => bodyPrefabs.FirstOrDefault(body => body.name == name);

        public static BodyIndex FindBodyIndex(GameObject body) => (BodyIndex)Array.IndexOf(bodyPrefabs, body);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    /// <summary>
    /// Holds only the skin list in this stub; the game's ModelSkinController also tracks the
    /// current skin and applies it.
    /// </summary>
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    /// <summary>
    /// An empty component in this stub, while the game's CharacterModel also holds the model's base
    /// renderer infos and drives its renderers.
    /// </summary>
    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class UnlockableDef : ScriptableObject {}

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        private CharacterModel.RendererInfo[] bakedRendererInfos;

        public struct GameObjectActivation {}

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement {}

        public struct ProjectileGhostReplacement {}

        private void Awake() => Bake();

        // Bakes once, from the renderer infos set at that moment.
        public CharacterModel.RendererInfo[] Bake() => bakedRendererInfos ??= rendererInfos.ToArray();
    }

    public class Language(string name, Dictionary<string, string> files)
    {
        private readonly Dictionary<string, string> strings = new();

        /// <summary>
        /// Copies the dictionary given to the constructor in this stub, while the game reads the
        /// language's string files from disk.
        /// </summary>
        public void LoadStrings()
        {
            strings.Clear();
            foreach (var (token, value) in files)
                strings[token] = value;
        }

        public void SetStringByToken(string token, string value) => strings[token] = value;

        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var value) ? value : token;
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController {}
}
