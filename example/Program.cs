// The host's part for one battle, and no more: builds the battle's objects as the level scene holds
// them, gives the player some products, starts the battle through the GameManager against a monster
// from the MonsterManager, and plays it out frame by frame, clicking an emoji whenever the tray
// takes one, as a player would. Then it prints each move the log recorded and the outcome, and
// exports the CSV.
using System;
using System.IO;
using System.Linq;
using Gallanix;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Spine.Unity;
using TelneRen.Spine;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BattlePlayer = Gallanix.BattleSystem.Player;
using Random = System.Random;

public static class Program
{
    /// <summary>
    /// Makes a child object that carries a RectTransform from the start, so
    /// Add&lt;RectTransform&gt; reuses that one instead of adding a second. SetParent with false
    /// keeps local position, rotation and scale as created. Without a name, the object is named
    /// after the component type.
    /// </summary>
    private static T Add<T>(Transform parent, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a SpineAnimationPlayer with a SkeletonAnimation child whose data asset is a fresh
    /// instance fed hand-written JSON. The JSON names six animations: Idle, Attack, Error, Grow and
    /// Damage, and Death. Each has one root scale key at time 0.5, so every animation has a
    /// duration to report.
    /// </summary>
    private static SpineAnimationPlayer Animations(Transform parent)
    {
        var player = Add<SpineAnimationPlayer>(parent);
        var skeleton = Add<SkeletonAnimation>(player.transform);
        skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        // In the interpolated string, doubled braces are literal braces, so each name becomes one
        // "Name":{...} entry, and Join puts commas between them.
        string animations = string.Join(",", new[] { "Idle", "Attack", "Error", "Grow", "Damage", "Death" }
            .Select(a => $"\"{a}\":{{\"bones\":{{\"root\":{{\"scale\":[{{\"time\":0.5}}]}}}}}}"));
        skeleton.skeletonDataAsset.skeletonJSON = new TextAsset("{\"animations\":{" + animations + "}}");
        return player;
    }

    /// <summary>
    /// The emoji image must be set here, before the level is activated, because SpeechBubble.Awake
    /// reads its anchored position.
    /// </summary>
    private static SpeechBubble Bubble(Transform parent)
    {
        var bubble = Add<SpeechBubble>(parent);
        bubble.emojiImage = Add<Image>(bubble.transform);
        return bubble;
    }

    private static Gallanix.BattleSystem.CharacterInfo Info(Transform parent)
    {
        var info = Add<Gallanix.BattleSystem.CharacterInfo>(parent);
        info.powerBar = Add<Image>(info.transform);
        return info;
    }

    /// <summary>
    /// Each trail gets five footprints, and each footprint gets a footprint image and a glow image.
    /// </summary>
    private static FootprintHolder Trail(Transform parent)
    {
        var trail = Add<FootprintHolder>(parent);
        trail.footprintList = Enumerable.Range(0, 5).Select(i =>
        {
            var footprint = Add<Footprint>(trail.transform);
            footprint.footprint = Add<Image>(footprint.transform);
            footprint.footprintGlow = Add<Image>(footprint.transform);
            return footprint;
        }).ToList();
        return trail;
    }

    public static void Main()
    {
        SceneManager.LoadScene("Level-1");

        // The level stays inactive while it is wired. Because of this, Awake on its components
        // (SpeechBubble, for one) runs only at the SetActive(true) below, once every reference is
        // filled in.
        var level = new GameObject("Level");
        level.SetActive(false);
        var game = Add<GameManager>(level.transform);
        // This is the tag the GameManager's own summary gives its object.
        game.tag = "GameManager";
        var battle = game.battleManager = Add<BattleManager>(level.transform);
        battle.enemy = Add<Enemy>(battle.transform);
        battle.enemy.gameObject.AddComponent<AudioSource>();
        battle.player = Add<BattlePlayer>(battle.transform);
        battle.player.gameObject.AddComponent<AudioSource>();
        var panel = battle.battlePanel = Add<BattlePanel>(battle.transform);
        var tray = panel.emojiSelectionArea = Add<EmojiSelectionArea>(panel.transform);
        // The Emoji children of this Display object are what the frame loop looks for and clicks.
        tray.emojiDisplay = Add<RectTransform>(tray.transform, "Display").gameObject;
        tray.decorator = Add<RectTransform>(tray.transform, "Decorator");
        panel.playerSpeechBubble = Bubble(panel.transform);
        panel.enemySpeechBubble = Bubble(panel.transform);
        panel.playerCharacterInfo = Info(panel.transform);
        panel.enemyCharacterInfo = Info(panel.transform);
        panel.playerAnimationPlayer = Animations(panel.transform);
        panel.enemyAnimationPlayer = Animations(panel.transform);
        panel.enemyImage = Add<Image>(panel.transform);
        panel.battleWonPanel = Add<PanelBase>(level.transform, "Won");
        panel.battleLostPanel = Add<PanelBase>(level.transform, "Lost");
        // Over() ends the run as soon as any of these canvas groups has alpha above zero, so the
        // won and lost panels are set to start hidden.
        panel.battleWonPanel.startsHidden = panel.battleLostPanel.startsHidden = true;
        var ranAway = panel.ranAwayPanel = Add<RanAwayPanel>(level.transform);
        // Over() also reads this CanvasGroup to detect the ran-away screen.
        ranAway.gameObject.AddComponent<CanvasGroup>();
        ranAway.backgroundImage = Add<Image>(ranAway.transform);
        ranAway.monsterFootprintHolder = Trail(ranAway.transform);
        ranAway.playerFootprintHolder = Trail(ranAway.transform);
        ranAway.resetButton = Add<RectTransform>(ranAway.transform, "Reset").gameObject;
        // The object already has a RectTransform, so GetComponent returns the banner's rect, and
        // the CanvasGroup added by Add stays on it.
        ranAway.monsterBanner = Add<CanvasGroup>(ranAway.transform, "MonsterBanner").GetComponent<RectTransform>();
        ranAway.playerBanner = Add<CanvasGroup>(ranAway.transform, "PlayerBanner").GetComponent<RectTransform>();
        level.SetActive(true);
        EngineHost.Step(1f / 60f);

        // The cast requires every listed product to be a PlayerProductData; any other kind throws.
        // Every product outside the RUN category is added with a count of 2.
        foreach (ProductData product in ProductManager.Instance.ProductDataList.Where(p => ((PlayerProductData)p).category != PlayerProductData.Category.RUN))
        {
            PlayerDataManager.Instance.AddProduct(product, 2);
        }

        // First throws if bestiary page 1 holds no NAUGHTY monster.
        MonsterData monster = MonsterManager.Instance.GetMonstersByBestiaryPage(1).First(m => m.type == MonsterData.MonsterType.NAUGHTY);
        Console.WriteLine($"Battle against {monster.name} ({monster.type}, level {monster.level}, energy {monster.energy})");
        // SwitchToBattle as shown does not use the spawner, so null is accepted.
        game.SwitchToBattle(monster, null);

        // The fixed seed 7 repeats the same sequence of picks on every run, given the same tray
        // contents.
        var random = new Random(7);
        bool Over() => panel.battleWonPanel.CachedCanvasGroup.alpha > 0 || panel.battleLostPanel.CachedCanvasGroup.alpha > 0
            || ranAway.GetComponent<CanvasGroup>().alpha > 0;
        // The cap is 60 × 600 = 36,000 frames, that is 600 seconds at 60 steps per second, after
        // which the loop stops even if no end screen showed.
        for (int frame = 0; frame < 60 * 600 && !Over(); frame++)
        {
            EngineHost.Step(1f / 60f);
            // GetComponentsInChildren skips inactive objects by default, so only emojis currently
            // shown can be picked.
            Emoji[] items = tray.emojiDisplay.GetComponentsInChildren<Emoji>();
            if (items.Length > 0)
            {
                // random.Next(n) returns 0 to n − 1. With three emojis it picks index 0, 1 or 2.
                items[random.Next(items.Length)].button.OnPointerClick(null);
            }
        }

        BattleLogger.Instance.ExportToCVS();
        // The newest file by last write time in BattleLogs is taken as the export just made.
        // GetFiles throws if that folder does not exist.
        string file = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "BattleLogs")).OrderBy(File.GetLastWriteTimeUtc).Last();
        Console.WriteLine("Moves (as logged):");
        // Skip(1) drops the header row. Columns are read by position (1, 3, 5, 6, 7), so a row
        // with fewer than eight fields throws, and a field containing a comma shifts the rest.
        foreach (string line in File.ReadAllLines(file).Skip(1))
        {
            string[] move = line.Split(',');
            Console.WriteLine($"  {move[1],-8} played {move[3],-13} value {move[6],4}  power {move[7],4}  {move[5]}");
        }

        // The capture check comes first, then GetPlayerLost. Every other ending is reported as a
        // run-away.
        string outcome = PlayerDataManager.Instance.CapturedMonsterSet.Contains(monster) ? "won: the monster is captured"
            : battle.GetPlayerLost() ? "lost" : "someone ran away";
        Console.WriteLine($"Outcome: {outcome}");
        Console.WriteLine($"CSV exported to {file}");
    }
}
