/*
 * Each test points the console at its own writer, builds a Mercenary body with a chosen renderer
 * count, fills the static catalog and starts the plug-in. It then checks the outcome: the skin
 * list and baked renderers, the skin's name after a language load, baking of skins created later,
 * and the log when setup fails. The catalog and the Addressables cache are static, so every test
 * calls Init again to replace the catalog.
 */
using System;
using System.IO;
using System.Linq;
using RoR2;
using SonicTheMercenary.Example;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace SonicTheMercenary.Tests
{
    // One class, since the tests share the console and the catalog.
    public class PluginTests
    {
        private readonly StringWriter log = new();

        // Fills the catalog with a MercBody holding the given renderers, then loads the plug-in.
        private ModelSkinController StartGame(int rendererCount)
        {
            Console.SetOut(log);
            var body = Program.MercBody(rendererCount);
            BodyCatalog.Init(new[] { body });
            // Init runs first here, so any CallWhenAvailable a plug-in makes runs its callback at
            // once rather than waiting.
            Program.LoadPlugins();
            return body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
        }

        [Fact]
        public void AddsSonicSkinToMerc()
        {
            var skins = StartGame(5).skins;

            Assert.Same(skins, BodyCatalog.skins[0]);
            Assert.Equal(new[] { "MERC_DEFAULT_SKIN_NAME", "VELVANEX_SKIN_SONICMERCSKIN_NAME" }, skins.Select(skin => skin.nameToken));
            var sonic = skins[1];
            Assert.Same(skins[0], Assert.Single(sonic.baseSkins));
            Assert.Equal(@"Assets\SkinMods\SonicTheMercenary\Icons\SonicMercSkinIcon.png", sonic.icon.name);
            Assert.Equal(new[] { @"Assets\SkinMods\SonicTheMercenary\Meshes\Sonic.mesh", @"Assets\SkinMods\SonicTheMercenary\Meshes\Sword.mesh" },
                sonic.meshReplacements.Select(replacement => replacement.mesh.name));
            // Addressables keeps one object per key, so this is the same Shader that any earlier
            // load of that key returned, which Assert.Same relies on.
            var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            var baked = sonic.Bake();
            Assert.Equal(new[] { "Assets/Resources/MatSonic.mat", "Assets/Resources/MatSword.mat" }, baked.Select(info => info.defaultMaterial.name));
            // Of five renderers, MercMesh0 to MercMesh4, the baked infos point at the last two.
            Assert.Equal(new[] { "MercMesh3", "MercMesh4" }, baked.Select(info => info.renderer.gameObject.name));
            Assert.All(baked, info => Assert.Same(shader, info.defaultMaterial.shader));
        }

        [Fact]
        public void NamesTheSkinSonicOverLoadedStrings()
        {
            StartGame(5);
            var english = new Language("English", new() { ["VELVANEX_SKIN_SONICMERCSKIN_NAME"] = "Other" });

            english.LoadStrings();

            Assert.Equal("Sonic", english.GetLocalizedStringByToken("VELVANEX_SKIN_SONICMERCSKIN_NAME"));
        }

        [Fact]
        public void BakesLaterSkinsOnAwake()
        {
            StartGame(5);

            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.rendererInfos = new[] { new CharacterModel.RendererInfo() };

            // CreateInstance sent Awake, which baked the then empty renderer infos. Bake returns
            // that cached empty array and ignores the info set afterwards.
            Assert.Empty(skin.Bake());
        }

        [Fact]
        public void LogsFailingStepAndKeepsOneSkin()
        {
            // With only four renderers, MercMesh0 to MercMesh3, the test expects an index error in
            // the log and only the default skin in both the controller and the catalog.
            var skinController = StartGame(4);

            Assert.Contains("Field causing issue: Renderer Infos", log.ToString());
            Assert.Contains("System.IndexOutOfRangeException", log.ToString());
            Assert.Same(Assert.Single(skinController.skins), Assert.Single(BodyCatalog.skins[0]));
        }
    }
}
