// The Unity player's part (not game code): the build's scene list, what its scenes held where the
// code counts on it (counts, inactive parts, parts inside others), the first scene's persistent
// objects, which the missing "Initialize" scene held and the game finds by name, and the garden
// scene's main camera, through which the game reads its floor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalriren.Core;
using Jalriren.SceneController;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    public static class FirstScene
    {
        /// <summary>Scene name to the controller the scene holds, as the build's scene list gave them.</summary>
        public static readonly Dictionary<string, Type> scenes = new Dictionary<string, Type>
        {
            { InitializeSceneController.SCENE_NAME, typeof(InitializeSceneController) },
            { TapStartSceneController.SCENE_NAME, typeof(TapStartSceneController) },
            { "PlayerCreate", typeof(PlayerCreateSceneController) },
            { AssetBundleDownloadSceneController.SCENE_NAME, typeof(AssetBundleDownloadSceneController) },
            { DummySceneController.SCENE_NAME, typeof(DummySceneController) },
            { "Garden", typeof(GardenSceneController) },
            { "WorldMap", typeof(WorldMapSceneController) },
            { SceneName.CharMap, typeof(CharMapSceneController) },
            { "TowerMap", typeof(TowerMapSceneController) },
            { "EventMap", typeof(EventMapSceneController) },
            { "SubStoryMap", typeof(SubStoryMapSceneController) },
            { "GachaMenu", typeof(GachaMenuSceneController) },
            { SceneName.SHOP, typeof(ShopSceneController) },
            { "UnitMenu", typeof(UnitMenuSceneController) },
            { "Produce", typeof(ProduceMenuSceneController) },
            { "SoloBattle", typeof(SoloBattleScene) },
            { "RaidBattle", typeof(RaidBattleSceneController) },
            { SoundTestSceneController.SCENE_NAME, typeof(SoundTestSceneController) },
        };

        /// <summary>
        /// What the build's scenes and prefabs held where the code counts on it (see Player.counts):
        /// the elements of an array, or the children of a part whose children are a list's items.
        /// </summary>
        public static readonly Dictionary<string, int> counts = new Dictionary<string, int>
        {
            // one button for each kind of title
            { "TitleFilterWindow._filterKindButtonList", Enum.GetValues(typeof(TitleFilter.TitleKinds)).Length },
            // a bingo card of 3×3 cells
            { "BingoScreen._bingoCells", 9 },
            // the three lines of text that are stamped in one after another
            { "SuperAvatarGetTexts._textParents", 3 },
            // one button for each raid difficulty
            { "RaidFilterScreen._difficultyList", Enum.GetValues(typeof(Jalriren.VO.RaidMasterVO.Difficulty)).Length },
        };

        /// <summary>The parts that the build's prefabs saved inactive where the code counts on it (see Player.inactive).</summary>
        public static readonly string[] inactive =
        {
            // the skip tickets' panel, shown only for an area where they apply
            "PartySelectScreen._speedTicketInfo",
        };

        /// <summary>The parts that the build's prefabs held inside another part (see Player.within).</summary>
        public static readonly Dictionary<string, string> within = new Dictionary<string, string>
        {
            // the skip tickets' module, set up only where its panel is shown
            { "PartySelectScreen._speedTicketModule", "_speedTicketInfo" },
            // a chat list's rows, shown and hidden with the list (ChatWindow.InactiveAllList)
            { "ChatListBase.contentRT", "listGO" },
            // the story's name field, shown with its input step
            { "StoryPlayer._inputField", "_inputGO" },
        };

        /// <summary>Makes App and the objects under it that the game looks up by name, then loads
        /// the first scene, whose controller goes on to the title.</summary>
        public static App Create()
        {
            foreach (var pair in scenes) Player.scenes[pair.Key] = pair.Value;
            foreach (var pair in counts) Player.counts[pair.Key] = pair.Value;
            foreach (var part in inactive) Player.inactive.Add(part);
            foreach (var pair in within) Player.within[pair.Key] = pair.Value;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                // The loaded scene is the newest root of its name (an earlier garden may stand cached).
                if (scene.name == "Garden") GardenCamera(Player.Roots().Last(root => root.name == scene.name).transform);
            };

            // The objects wake together once the hierarchy stands, as a loaded scene's do.
            var appGO = new GameObject("App");
            appGO.SetActive(false);
            var app = appGO.AddComponent<App>();
            // The scene's App loads the masters from the server (a serialized setting of the scene).
            typeof(App).GetField("_loadMasterMethod", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, App.LoadMasterMethod.FromServer);

            var sceneLoaderGO = Container("SceneLoader", appGO);
            Part<Camera>("MenuCamera", sceneLoaderGO);
            Part<HTTPConnectionModal>("HTTPConnectionModal", sceneLoaderGO);
            Container("CachedScenes", sceneLoaderGO);
            var mainCanvas = Container("MainCanvas", sceneLoaderGO);
            mainCanvas.AddComponent<Canvas>();
            Container("MainContent", mainCanvas);
            var overlay = Part<MainOverlayController>("MainOverlay", mainCanvas);
            Part<ChatWindow>("ChatWindow", overlay.gameObject);
            var fullscreenCanvas = Container("FullscreenCanvas", sceneLoaderGO);
            fullscreenCanvas.AddComponent<Canvas>();
            Part<Image>("BackgroundImage", fullscreenCanvas);
            Container("FullscreenContent", fullscreenCanvas);
            Part<BlackOutInLayer>("BlackOutInLayer", sceneLoaderGO);
            Player.CreatePlaceholder("CutInLayer", sceneLoaderGO.transform);
            sceneLoaderGO.AddComponent<SceneLoader>();

            // No story plays at the start: the scene held both story players asleep (a story is
            // taken to be playing while one is active).
            foreach (var player in Part<StoryManager>("StoryManager", appGO).GetComponentsInChildren<Jalriren.UI.Story.StoryPlayer>(true))
            {
                player.gameObject.SetActive(false);
            }
            Part<RateBoxManager>("RateBoxManager", appGO);
            Part<BadgeManager>("BadgeManager", appGO);
            Part<Shared.WebViewManager>("WebViewManager", appGO);
            Part<WindowManager>("WindowManager", appGO);
            Part<CanvasModal>("CanvasModal", appGO);
            Part<TutorialPlayer>("TutorialPlayer", appGO);
            Part<ScreenShotTweetManager>("ScreenShotTweetManager", appGO);
            Part<MovieManager>("MovieManager", appGO);
            Part<SoundManager>("SoundManager", appGO);
            Part<ButtonGroupManager>("ButtonGroupManager", appGO);
            // Billing sleeps until the first purchase wakes it.
            Part<Prime31.AppIABEventListener>("InAppBilling", appGO).gameObject.SetActive(false);

            appGO.SetActive(true);
            Player.LoadScene(InitializeSceneController.SCENE_NAME);
            return app;
        }

        /// <summary>
        /// The garden scene's main camera. The garden's pictures are drawn in a 2:1 isometric view
        /// (a tile is 64×32 pixels, times 1.13: GardenObjectVO.texPixel), so the camera looks down
        /// 30° onto the floor from 45° to its side, orthographic, a tile's diagonal 64 × 1.13 pixels
        /// across, centred on the middle of the garden's main setting area (GardenManager.AbleToSetArea).
        /// </summary>
        static void GardenCamera(Transform scene)
        {
            var go = Player.CreatePlaceholder("Main Camera", scene);
            go.tag = "MainCamera";
            var camera = go.AddComponent<Camera>();
            float pixelsPerUnit = 64f * 1.13f / Mathf.Sqrt(2f);
            camera.orthographicSize = Screen.height / (2f * pixelsPerUnit);
            go.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
            go.transform.position = new Vector3(0f, 0f, 5f) - go.transform.forward * 50f;
        }

        /// <summary>A plain object that holds others (the game finds nothing in it but what it put there).</summary>
        static GameObject Container(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A part of the scene with its component; what the missing scene held under it is blank.</summary>
        static T Part<T>(string name, GameObject parent) where T : Component
        {
            return Player.CreatePlaceholder(name, parent.transform).AddComponent<T>();
        }
    }
}
