/*
 * Gives each test class a clean engine and a set of builders for the scene objects the game's
 * components expect. The static constructor points saved data at a per-process temp folder once.
 * The instance constructor resets the engine and PlayerPrefs before every test. Make and
 * BuildBattle keep objects inactive while references are assigned, then activate them, so startup
 * code sees a fully wired hierarchy. Child, Trail, Banner, Animations, Lab and Clip build the
 * smaller parts those builders and the tests need.
 */
using System;
using System.IO;
using System.Linq;
using Gallanix.BattleSystem;
using Spine.Unity;
using TelneRen.Spine;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's statics are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallanix.Tests
{
    /// <summary>
    /// Starts every test from a clean engine, with saved data kept in a folder of this run's own.
    /// </summary>
    public abstract class EngineTest
    {
        static EngineTest()
        {
            // The process id in the folder name keeps two concurrent test runs from writing into
            // the same saved-data folder.
            string folder = Path.Combine(Path.GetTempPath(), "gallanix-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            // A static constructor runs before the first instance, so the variable is set before
            // any test's constructor resets the engine.
            Environment.SetEnvironmentVariable("GALLANIX_PERSISTENT_DATA_PATH", folder);
        }

        protected EngineTest()
        {
            // The base constructor runs before the derived test class's constructor and the test
            // body, so every test starts from this reset.
            EngineHost.Reset();
            // Clearing PlayerPrefs drops local saves and stored accounts from earlier tests, for
            // example the saved-state key the loading test checks.
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Adds T to a new inactive object, lets the test set its fields, then activates it, as a
        /// scene's object wakes with its serialized values already in place.
        /// </summary>
        protected static T Make<T>(Action<T> setup = null, Transform parent = null, params Type[] extra) where T : Component
        {
            // Extra component types are added when the object is created, so they already exist
            // when T wakes and looks them up, such as RectTransform or AudioSource.
            var go = new GameObject(typeof(T).Name, extra);
            go.SetActive(false);
            // With worldPositionStays set to false, the local transform is kept rather than
            // recomputed against the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Passes when the two points lie within the tolerance of each other, for example (1,1,1)
        /// against (1.005,1,1) with the default 0.01.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"Expected {expected}, got {actual}");

        protected static FootprintHolder Trail(Transform parent)
        {
            var holder = new GameObject("Trail").AddComponent<FootprintHolder>();
            holder.transform.SetParent(parent);
            // Exactly three footprints are built, and the ran-away test checks indices 0 and 2, so
            // the sequence is expected to reveal them one at a time.
            holder.footprintList = Enumerable.Range(0, 3).Select(i =>
            {
                var footprint = new GameObject("Footprint").AddComponent<Footprint>();
                footprint.transform.SetParent(holder.transform);
                // Each footprint gets separate print and glow Images, both parented under the
                // footprint.
                footprint.footprint = new GameObject("Print").AddComponent<Image>();
                footprint.footprintGlow = new GameObject("Glow").AddComponent<Image>();
                footprint.footprint.transform.SetParent(footprint.transform);
                footprint.footprintGlow.transform.SetParent(footprint.transform);
                return footprint;
            }).ToList();
            return holder;
        }

        protected static RectTransform Banner(Transform parent)
        {
            // The CanvasGroup is needed because the ran-away test reads the banner's CanvasGroup
            // alpha as it fades in.
            var banner = new GameObject("Banner", typeof(RectTransform), typeof(CanvasGroup));
            banner.transform.SetParent(parent);
            return (RectTransform)banner.transform;
        }

        /// <summary>
        /// Its signature matches Action&lt;RanAwayPanel&gt;, so it serves both BuildBattle and
        /// Make's setup callback in the ran-away test.
        /// </summary>
        protected static void WireRanAwayPanel(RanAwayPanel p)
        {
            p.backgroundImage = Child<Image>(p.transform);
            p.monsterFootprintHolder = Trail(p.transform);
            p.playerFootprintHolder = Trail(p.transform);
            // Only the GameObject is kept, because the panel toggles the reset button's active
            // state.
            p.resetButton = Child<RectTransform>(p.transform).gameObject;
            p.monsterBanner = Banner(p.transform);
            p.playerBanner = Banner(p.transform);
        }

        protected static T Child<T>(Transform parent, string name = null) where T : Component
        {
            // Every child gets a RectTransform at creation, so UI components added later fit under
            // a Canvas layout.
            var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // GetComponent comes first so that Child<RectTransform> returns the RectTransform
            // already on the object instead of adding a second one.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        protected static SpineAnimationPlayer Animations(Transform parent, params string[] names)
        {
            var player = Child<SpineAnimationPlayer>(parent);
            // The SkeletonAnimation sits under the player's own child object, with a fresh data
            // asset built from inline JSON.
            var skeleton = Child<SkeletonAnimation>(player.transform);
            skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            // Each name becomes one animation with a single root-bone scale key at 0.5 seconds.
            // For example, "Idle" yields "Idle":{"bones":{"root":{"scale":[{"time":0.5}]}}}. The
            // doubled braces in the interpolated string produce literal braces.
            string animations = string.Join(",", (names.Length > 0 ? names : new[] { "Idle", "Attack", "Error", "Grow", "Damage", "Death" })
                .Select(a => $"\"{a}\":{{\"bones\":{{\"root\":{{\"scale\":[{{\"time\":0.5}}]}}}}}}"));
            skeleton.skeletonDataAsset.skeletonJSON = new TextAsset("{\"animations\":{" + animations + "}}");
            // "Idle" is among the default names, so the skeleton starts on an animation that
            // exists in its data.
            skeleton.AnimationName = "Idle";
            return player;
        }

        /// <summary>Builds the level's battle objects under one inactive root, then wakes them, as a scene load would.</summary>
        protected static GameManager BuildBattle()
        {
            var root = new GameObject("Level");
            root.SetActive(false);
            GameManager game = Child<GameManager>(root.transform);
            game.tag = "GameManager";
            BattleManager battle = Child<BattleManager>(root.transform);
            game.battleManager = battle;
            battle.enemy = Child<Enemy>(battle.transform);
            // The enemy and player each get an AudioSource on their own object before activation.
            battle.enemy.gameObject.AddComponent<AudioSource>();
            battle.player = Child<Gallanix.BattleSystem.Player>(battle.transform);
            battle.player.gameObject.AddComponent<AudioSource>();
            BattlePanel panel = battle.battlePanel = Child<BattlePanel>(battle.transform);
            var area = panel.emojiSelectionArea = Child<EmojiSelectionArea>(panel.transform);
            area.emojiDisplay = Child<RectTransform>(area.transform, "Display").gameObject;
            area.decorator = Child<RectTransform>(area.transform, "Decorator");
            panel.playerSpeechBubble = Child<SpeechBubble>(panel.transform);
            panel.playerSpeechBubble.emojiImage = Child<Image>(panel.playerSpeechBubble.transform);
            panel.enemySpeechBubble = Child<SpeechBubble>(panel.transform);
            panel.enemySpeechBubble.emojiImage = Child<Image>(panel.enemySpeechBubble.transform);
            panel.playerCharacterInfo = Child<CharacterInfo>(panel.transform);
            panel.playerCharacterInfo.powerBar = Child<Image>(panel.playerCharacterInfo.transform);
            panel.enemyCharacterInfo = Child<CharacterInfo>(panel.transform);
            panel.enemyCharacterInfo.powerBar = Child<Image>(panel.enemyCharacterInfo.transform);
            panel.playerAnimationPlayer = Animations(panel.transform);
            panel.enemyAnimationPlayer = Animations(panel.transform);
            panel.enemyImage = Child<Image>(panel.transform);
            // The won and lost panels hang off the level root, not the battle panel, and are
            // flagged to start hidden.
            panel.battleWonPanel = Child<PanelBase>(root.transform, "Won");
            panel.battleWonPanel.startsHidden = true;
            panel.battleLostPanel = Child<PanelBase>(root.transform, "Lost");
            panel.battleLostPanel.startsHidden = true;
            panel.ranAwayPanel = Child<RanAwayPanel>(root.transform);
            panel.ranAwayPanel.gameObject.AddComponent<CanvasGroup>();
            WireRanAwayPanel(panel.ranAwayPanel);
            // One activation wakes the whole level at once, as loading a scene would.
            root.SetActive(true);
            // A single 0.01-second step runs one frame, so per-frame startup has happened before
            // the test uses the GameManager.
            EngineHost.Step(0.01f);
            return game;
        }

        protected static Gallanix.LabSystem.LabPanel Lab(Gallanix.LabSystem.ProductPanel products = null)
        {
            // The item prefab carries an Image and Button for selection and a child Text for the
            // count. The lab tests find ingredients by that Image's sprite and read counts from
            // the Text.
            var item = new GameObject("Item", typeof(RectTransform), typeof(Image), typeof(Button));
            new GameObject("Count", typeof(Text)).transform.SetParent(item.transform);
            // The shelf uses its own transform as the item holder, so spawned items become its
            // children.
            var shelf = Make<Gallanix.LabSystem.IngredientPanel>(s => { s.itemPrefab = item; s.itemHolder = s.transform; });
            // The lid is a plain object with no parent, so its local position starts at the origin
            // and the lab test's -30 offset is measured from zero.
            var lid = new GameObject("Lid");
            return Make<Gallanix.LabSystem.LabPanel>(l =>
            {
                (l.ingredentPanel, l.productPanel) = (shelf, products);
                l.mixers = new[] { new GameObject("Mixer1").AddComponent<Image>(), new GameObject("Mixer2").AddComponent<Image>() };
                l.trashcanButton = new GameObject("Trash").AddComponent<Button>();
                // The trashcan is built and activated inside the lab's setup, so it is awake
                // before the LabPanel itself activates.
                l.trashcan = Make<Trashcan>(t => t.trashcanLid = lid);
            });
        }

        /// <summary>
        /// Creates a mono clip at 1000 samples per second, so the sample count is seconds times
        /// 1000. For example, Clip("show", 1f) is 1000 samples, lasting one second.
        /// </summary>
        protected static AudioClip Clip(string name, float seconds) =>
            AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }
}
