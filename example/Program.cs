/*
 * Acts out a game start around the plug-in: builds a Mercenary body, starts the plug-in classes,
 * then fills the catalog, whose MakeAvailable runs any callbacks waiting on it. It then prints,
 * for each of the body's catalog skins, the English name, each baked renderer with its material
 * and shader, and each mesh replacement. A token missing from the table prints as itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;

namespace SonicTheMercenary.Example
{
    // Plays the mod loader's and the game's part around the plug-in.
    public static class Program
    {
        public static void Main()
        {
            var body = MercBody(5);
            LoadPlugins();
            BodyCatalog.Init(new[] { body });
            var english = new Language("English", new Dictionary<string, string> { ["MERC_DEFAULT_SKIN_NAME"] = "Default" });
            english.LoadStrings();
            // FindBodyIndex is the body's position in the array given to Init, which is 0 here.
            foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
            {
                Console.WriteLine(english.GetLocalizedStringByToken(skin.nameToken));
                // Bake keeps its first result, so renderer infos set after that bake are not
                // shown.
                foreach (var info in skin.Bake())
                    Console.WriteLine($"  {info.renderer.gameObject.name}: {info.defaultMaterial.name} ({info.defaultMaterial.shader.name})");
                foreach (var replacement in skin.meshReplacements)
                    Console.WriteLine($"  {replacement.renderer.gameObject.name}: {replacement.mesh.name}");
            }
        }

        // The game's Mercenary: a body whose model holds the renderers and one default skin.
        public static GameObject MercBody(int rendererCount)
        {
            var model = new GameObject("mdlMerc");
            for (var i = 0; i < rendererCount; i++)
                new GameObject($"MercMesh{i}").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
            // CreateInstance sends Awake, which bakes the still empty renderer infos, so this skin
            // prints no renderers.
            var defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
            defaultSkin.nameToken = "MERC_DEFAULT_SKIN_NAME";
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            var body = new GameObject("MercBody");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            return body;
        }

        // The mod loader: starts each plug-in class of the plug-in's assembly on its manager object.
        public static void LoadPlugins()
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in typeof(SonicTheMercenaryPlugin).Assembly.GetTypes())
            {
                if (type.GetCustomAttribute<BepInPlugin>() is not { } plugin)
                    continue;
                Console.WriteLine($"Loading [{plugin.Name} {plugin.Version}]");
                // Constructing the type runs BaseUnityPlugin's constructor, which reads the
                // attribute again for the log name; Awake and Start follow at once.
                manager.AddComponent(type);
            }
        }
    }
}
