using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using BepInEx.Configuration;
using BepInEx.Logging;
using Path = System.IO.Path;
using Stream = System.IO.Stream;

namespace SonicTheMercenary
{
    [BepInPlugin("com.VelvaNex.SonicTheMercenary", "SonicTheMercenary", "2.0.0")]
    public class SonicTheMercenaryPlugin : BaseUnityPlugin
    {
        internal static SonicTheMercenaryPlugin Instance { get; private set; }

        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        private static AssetBundle assetBundle;
        private static readonly List<Material> materialsWithRoRShader = new();

        private void Start()
        {
            Instance = this;
            // The bundle must load before the callbacks below, since both the shader replacement
            // and the skin builder read from it.
            using (Stream assetBundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SonicTheMercenary.velvanexsonicthemercenary"))
                assetBundle = AssetBundle.LoadFromStream(assetBundleStream);
            // Runs now if the catalog is already available, otherwise once it becomes available;
            // the body prefab lookup needs it.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", new []
            {
                "Assets/Resources/MatSonic.mat",
                "Assets/Resources/MatSword.mat"
            });
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader is loaded, so the materials are usable
            // before the body catalog callback builds the skin.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            // LoadAsset returns null for a path missing from the bundle, and the shader assignment
            // then throws, stopping the remaining materials.
            foreach (var mtrl in materialPaths.Select(assetBundle.LoadAsset<Material>))
            {
                mtrl.shader = shader;
                // The list keeps a static reference to each loaded material for the life of the
                // plugin.
                materialsWithRoRShader.Add(mtrl);
            }
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original loader runs first so this token is written after, and overrides, any
            // value it loaded.
            orig(self);
            self.SetStringByToken("VELVANEX_SKIN_SONICMERCSKIN_NAME", "Sonic");
        }

        private static void Nothing(Action<SkinDef> orig, SkinDef self) {}
        
        private static void BodyCatalogInit()
        {
            var awakeMethod = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(awakeMethod, new Action<Action<SkinDef>, SkinDef>(Nothing));
            // Merc
            AddMercBodySonicMercSkinSkin();
            // The empty hook stays attached only while the skin is built, so SkinDef.Awake does
            // not run on the instance created before its arrays are filled; removing it here
            // restores normal Awake for every later SkinDef.
            HookEndpointManager.Remove(awakeMethod, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        private static void AddMercBodySonicMercSkinSkin()
        {
            const string body = "MercBody";
            const string skinName = "SonicMercSkin";
            try
            {
                // Step 1 - Find this body prefab
                var bodyPrefab = BodyCatalog.FindBodyPrefab(body);

                // Step 2 - Find where the bodyPrefab's model is
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();

                // Step 3 - Get the game object from that field
                var model = modelLocator.modelTransform.gameObject;

                // Step 4 - Get the model's skinController (the model from step 3)
                var skinController = model.GetComponent<ModelSkinController>();

                // Step 5 - Get all of the renderers on this model, including inactive ones
                var renderers = model.GetComponentsInChildren<Renderer>(true);

                // Step 6 - Create the actual skindef that will be added to the skincontroller's skincontroller.skins array
                var skin = ScriptableObject.CreateInstance<SkinDef>();

                // Initialize SkinDef things
                // Icon
                TryCatchThrow("Icon",
                    () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\SonicTheMercenary\Icons\SonicMercSkinIcon.png"));
                skin.name = skinName; // internal name, does not show up in game
                skin.nameToken = "VELVANEX_SKIN_SONICMERCSKIN_NAME"; // the token that will appear in game that displays the name of your skin
                skin.rootObject = model; // This is the root object the skin will be applied to.

                // Inherit the base game's skin
                TryCatchThrow("Base Skins", () => skin.baseSkins = new[] { skinController.skins[0] });

                // No unlockable, so the skin is unlocked by default
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);

                // Array of GameObject activations that are toggled in this skin.
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        // Same path as in ReplaceShaders, so this material already carries the
                        // game shader.
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/MatSonic.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3] //sonic main body
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/MatSword.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[4] //usc
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[] 
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SonicTheMercenary\Meshes\Sonic.mesh"),
                        renderer = renderers[3] //sonic main body
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\SonicTheMercenary\Meshes\Sword.mesh"),
                        renderer = renderers[4] //usc
                    }
                });

                //Replaces mesh of gameobjects of your body's minions.
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());

                //Replaces the mesh of projectile ghosts.
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Step 7 - Resize skincontroller.skins array and add this skin to it!
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                // The new skin is always appended last, so existing skin indices keep their
                // positions.
                skinController.skins[skinController.skins.Length - 1] = skin;

                // Step 8 - Resizing created a new array, so set bodycatalog's array to it, else the skin won't show up.
                BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            #region Logs
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{body}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                // The wrapper from TryCatchThrow carries the field label in Message and the real
                // failure in InnerException; an exception thrown outside a wrapped step has no
                // inner exception, so this logs null.
                InstanceLogger.LogError(e.InnerException);
            }
            #endregion
        }
        /// <summary>
        /// Wraps a step so any failure is rethrown with the step's label as the message and the
        /// original as InnerException, which the catch in the skin builder relies on to report
        /// which field failed.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            // A null action is skipped without error.
            try { action?.Invoke(); }
            catch (Exception e) { throw new Exception(message, e); }
        }
    }
}
