using System;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace SonicTheMercenary.Tests
{
    // One class, since the tests share the console and the catalog.
    public class PluginTests
    {
        private readonly StringWriter log = new();
        private readonly SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();

        // Fills the catalog with a MercBody whose model holds the given renderers, then loads the plug-in.
        private (GameObject body, Renderer[] renderers) StartGame(int rendererCount)
        {
            Console.SetOut(log);
            var model = new GameObject("mdlMerc");
            var renderers = Enumerable.Range(0, rendererCount).Select(i => new GameObject($"Mesh{i}").AddComponent<Renderer>()).ToArray();
            foreach (var renderer in renderers)
                renderer.gameObject.transform.SetParent(model.transform);
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            var body = new GameObject("MercBody");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            BodyCatalog.Init(new[] { body });
            new GameObject("Manager").AddComponent<SonicTheMercenaryPlugin>();
            return (body, renderers);
        }

        private static ModelSkinController SkinController(GameObject body) =>
            body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();

        [Fact]
        public void AddsSonicSkinToMerc()
        {
            var (body, renderers) = StartGame(5);

            var skins = SkinController(body).skins;
            Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
            Assert.Equal(2, skins.Length);
            Assert.Same(defaultSkin, skins[0]);
            var sonic = skins[1];
            Assert.Equal("SonicMercSkin", sonic.name);
            Assert.Same(defaultSkin, Assert.Single(sonic.baseSkins));
            Assert.Equal(@"Assets\SkinMods\SonicTheMercenary\Icons\SonicMercSkinIcon.png", sonic.icon.name);
            Assert.Equal(new[] { @"Assets\SkinMods\SonicTheMercenary\Meshes\Sonic.mesh", @"Assets\SkinMods\SonicTheMercenary\Meshes\Sword.mesh" },
                sonic.meshReplacements.Select(replacement => replacement.mesh.name));
            var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            var baked = sonic.Bake();
            Assert.Equal(new[] { "Assets/Resources/MatSonic.mat", "Assets/Resources/MatSword.mat" }, baked.Select(info => info.defaultMaterial.name));
            Assert.Equal(renderers[3..], baked.Select(info => info.renderer));
            Assert.All(baked, info => Assert.Same(shader, info.defaultMaterial.shader));
        }

        [Fact]
        public void NamesTheSkinSonicOverLoadedStrings()
        {
            StartGame(5);
            var english = new Language("en", new() { ["VELVANEX_SKIN_SONICMERCSKIN_NAME"] = "Other" });

            english.LoadStrings();

            Assert.Equal("Sonic", english.GetLocalizedStringByToken("VELVANEX_SKIN_SONICMERCSKIN_NAME"));
        }

        [Fact]
        public void BakesLaterSkinsOnAwake()
        {
            StartGame(5);

            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.rendererInfos = new[] { new CharacterModel.RendererInfo() };

            Assert.Empty(skin.Bake());
        }

        [Fact]
        public void LogsFailingStepAndKeepsOneSkin()
        {
            var (body, _) = StartGame(4);

            Assert.Contains("Field causing issue: Renderer Infos", log.ToString());
            Assert.Contains("System.IndexOutOfRangeException", log.ToString());
            Assert.Same(defaultSkin, Assert.Single(SkinController(body).skins));
            Assert.Single(BodyCatalog.skins[0]);
        }
    }
}
