/*
 * Drives whole battles through the game's own UI and checks their outcomes, scores, inventory,
 * currency, CSV logs and the payload sent to the test server. Each test builds the battle scene
 * once into the game, battle and panel fields, then calls Fight or Play. These seed the inventory,
 * start the battle and step the engine at 60 frames a second, clicking the tray emoji whose sprite
 * matches the next queued product. Log then exports the CSV and reads the newest file back as
 * rows. PlayerValues and EnemyMoves pick columns out of those rows: LogType 1 is a player row and
 * 2 an enemy row, column 3 is EmojiPlayed, column 5 SpecialConditions and column 6
 * EmojiFinalValue.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Gallanix.Tests
{
    public class BattleTests : ServerTest
    {
        private GameManager game;
        private BattleManager battle;
        private BattlePanel panel;

        private void BuildScene()
        {
            game = BuildBattle();
            battle = game.battleManager;
            panel = battle.battlePanel;
        }

        private static ProductData Product(string id) => ProductManager.Instance.GetProductFromId(id);

        private static MonsterData Monster(MonsterData.MonsterType type, int level, int energy, params string[] moves)
        {
            var monster = ScriptableObject.CreateInstance<MonsterData>();
            monster.ID = "monster_7";
            monster.type = type;
            monster.level = level;
            monster.energy = energy;
            monster.moves = moves.Select(m => Resources.Load<EnemyProductData>("Products/EnemyProducts/" + m)).ToList();
            return monster;
        }

        /// <summary>
        /// A battle counts as over once any of the three end panels (won, lost, ran away) has a
        /// canvas alpha above zero.
        /// </summary>
        private bool Over => panel.battleWonPanel.CachedCanvasGroup.alpha > 0 || panel.battleLostPanel.CachedCanvasGroup.alpha > 0
            || panel.ranAwayPanel.GetComponent<CanvasGroup>().alpha > 0;

        /// <summary>
        /// Runs a battle, clicking the tray's emoji for each move in turn as a player would, until it
        /// ends or the enemy has answered the last move; returns the rows of the battle's CSV log.
        /// </summary>
        private string[][] Fight(MonsterData monster, params string[] moves)
        {
            Play(monster, moves);
            return Log();
        }

        /// <summary>
        /// The same battle, with its log left for the server.
        /// </summary>
        private void Play(MonsterData monster, params string[] moves)
        {
            // Built lazily so a test can call SceneManager.LoadScene first and still share one
            // scene across several fights.
            if (game == null) BuildScene();
            // Infinite products get no stock. Each other product gets one unit per time it
            // appears, so ("emoji_1", "emoji_1") adds 2 and leaves 0 once both are played.
            foreach (string id in moves.Distinct())
                if (!ProductManager.Instance.IsProductInfiniteInLevel(Product(id)))
                    PlayerDataManager.Instance.AddProduct(Product(id), moves.Count(m => m == id));
            var picks = new Queue<string>(moves);
            // stopAt starts as a 60 s cap (3600 frames).
            int frame = 0, stopAt = 60 * 60;
            // The last move is logged within 3 s of its pick, and the enemy's next one within 5 s.
            panel.emojiSelectionArea.OnPlayerEmojiSelected.AddListener(p =>
            {
                picks.Dequeue();
                // After the last pick, 6 × 60 = 360 more frames are run.
                if (picks.Count == 0) stopAt = frame + 6 * 60;
            });
            game.SwitchToBattle(monster, null);
            for (; frame < stopAt && !Over; frame++)
            {
                EngineHost.Step(1f / 60f);
                // Clicks are tried every frame while picks remain, because the tray ignores clicks
                // until selection is enabled. A pick counts only when OnPlayerEmojiSelected fires
                // and dequeues it. If no tray item has the wanted sprite, nothing is clicked that
                // frame.
                if (picks.Count > 0)
                    panel.emojiSelectionArea.emojiDisplay.GetComponentsInChildren<Emoji>()
                        .FirstOrDefault(e => e.image.sprite == Product(picks.Peek()).sprite)?.button.OnPointerClick(null);
            }
            // RemoveAllListeners drops the test's own listener and any other.
            // battle.OnPlayerSelection is then added back so a later fight in the same test still
            // reaches the battle.
            panel.emojiSelectionArea.OnPlayerEmojiSelected.RemoveAllListeners();
            panel.emojiSelectionArea.OnPlayerEmojiSelected.AddListener(battle.OnPlayerSelection);
        }

        private static string[][] Log()
        {
            BattleLogger.Instance.ExportToCVS();
            // Takes the most recently written file in BattleLogs, asserts the header, and deletes
            // the file after reading it. The returned rows exclude the header.
            string file = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "BattleLogs")).OrderBy(File.GetLastWriteTimeUtc).Last();
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("LogType,Character,Status,EmojiPlayed,EmojiValue,SpecialConditions,EmojiFinalValue,CurrentPower,WinProgress", lines[0]);
            File.Delete(file);
            return lines.Skip(1).Select(l => l.Split(',')).ToArray();
        }

        /// <summary>
        /// Player rows whose EmojiPlayed is "None" are skipped. A row such as
        /// "1,Player,…,emoji,25,…,30,…" yields 30 from EmojiFinalValue.
        /// </summary>
        private static int[] PlayerValues(string[][] log) => log.Where(r => r[0] == "1" && r[3] != "None").Select(r => int.Parse(r[6])).ToArray();
        private static string[] EnemyMoves(string[][] log) => log.Where(r => r[0] == "2").Select(r => r[3]).ToArray();

        [Fact]
        public void BattlesEndInAWinALossOrTheRunAway()
        {
            int ended = 0, back = 0;
            // A level 3 monster with 50 energy: two emoji_1 at 30 each give the player 60, which
            // wins and fills the power bar.
            MonsterData beaten = Monster(MonsterData.MonsterType.NAUGHTY, 3, 50, "Grumble");
            string[][] log = Fight(beaten, "emoji_1", "emoji_1");
            // Handlers are attached after the fight, so the counts reflect only the
            // BackToPlataforming call below.
            game.OnBattleEnded += (s, e) => ended++;
            game.OnBackToPlataforming += () => back++;
            Assert.True(game.IsCurrentlyInBattle());
            Assert.Equal(1f, panel.battleWonPanel.CachedCanvasGroup.alpha);
            Assert.Contains(beaten, PlayerDataManager.Instance.CapturedMonsterSet);
            Assert.Equal(new[] { 30, 30 }, PlayerValues(log));
            Assert.Equal(60f, battle.player.GetCurrentEnergy());
            Assert.Equal(1f, panel.playerCharacterInfo.powerBar.fillAmount);
            Assert.Equal(0, PlayerDataManager.Instance.GetProductCount(Product("emoji_1")));

            game.BackToPlataforming();
            Assert.False(game.IsCurrentlyInBattle());
            Assert.Equal((1, 1), (ended, back));

            Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 30, "Roar"), "emoji_5");
            Assert.True(battle.GetPlayerLost());
            Assert.Equal(52f, battle.enemy.GetCurrentEnergy());
            Assert.Equal(1f, panel.battleLostPanel.CachedCanvasGroup.alpha);
            game.BackToPlataforming();

            // emoji_9 makes the player run away after the enemy's single Roar. Running 3 more
            // seconds lets the ran-away panel show the player's banner.
            log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 500, "Roar"), "emoji_9");
            Assert.Equal(new[] { "Roar" }, EnemyMoves(log));
            Assert.Equal("| Ran Away |", log.Last()[5]);
            EngineHost.Run(3f);
            Assert.True(panel.ranAwayPanel.playerBanner.gameObject.activeSelf);
        }

        [Fact]
        public void GoodMonstersRunFromAttacksAndAreWonOverByThreeEnables()
        {
            // A good monster answers an attack with Flee after its first Grumble, and the
            // monster's banner is shown instead.
            string[][] log = Fight(Monster(MonsterData.MonsterType.GOOD, 3, 1000, "Grumble"), "emoji_1");
            Assert.Equal(new[] { "Grumble", "Flee" }, EnemyMoves(log));
            Assert.Equal("| Ran Away |", log.Last()[5]);
            EngineHost.Run(3f);
            Assert.True(panel.ranAwayPanel.monsterBanner.gameObject.activeSelf);
            game.BackToPlataforming();

            // Against a good monster, a verbal attack scores -20, emoji_5 scores 0 and each enable
            // scores 35. The third enable triggers the special win, so the player's energy ends at
            // -20 + 0 + 35 + 35 = 50, and no currency is awarded.
            log = Fight(Monster(MonsterData.MonsterType.GOOD, 3, 1000, "Grumble"), "emoji_2", "emoji_5", "emoji_3", "emoji_3", "emoji_3");
            Assert.Equal(new[] { "| GoodMonster + VerbalAtk -> -20 |", "| GoodMonster + [Paralyze|Cry|Help|Assert] -> 0 |", "| GoodMonster + Enable -> 35 |" },
                log.Where(r => r[0] == "1").Take(3).Select(r => r[5]));
            Assert.Equal(new[] { -20, 0, 35 }, PlayerValues(log).Take(3));
            Assert.Equal(-20f + 0f + 35f + 35f, battle.player.GetCurrentEnergy());
            Assert.Equal("| Special Win Condition: GoodMonster+Enablex3 |", log.Last()[5]);
            Assert.Equal(1f, panel.battleWonPanel.CachedCanvasGroup.alpha);
            Assert.Equal(0, PlayerDataManager.Instance.CurrencyAmount);
        }

        [Fact]
        public void NaughtyMonstersScaleAttacksByLevelAndPunishTwoCriesAtLowLevels()
        {
            // At level 1 a physical move is multiplied by 0.6 (30 → 18) and a verbal one by 1.4
            // (25 → 35). At level 5 the multipliers swap, giving 42 + 15 = 57.
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 1, 1000, "Grumble"), "emoji_1", "emoji_2");
            Assert.Equal(new[] { 18, 35 }, PlayerValues(log));
            Assert.Equal("| Physical+MonsterLvl1 -> Mult:0.6 |", log.First(r => r[0] == "1")[5]);
            game.BackToPlataforming();
            Fight(Monster(MonsterData.MonsterType.NAUGHTY, 5, 1000, "Grumble"), "emoji_1", "emoji_2");
            Assert.Equal(30f * 1.4f + 25f * 0.6f, battle.player.GetCurrentEnergy(), 3);
            game.BackToPlataforming();

            log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 2, 1000, "Grumble"), "emoji_4", "emoji_4");
            // After the opening row, player (1) and enemy (2) rows alternate. The fourth row
            // records the cry, and a second cry against a level 1–2 monster ends the battle as a
            // loss.
            Assert.Equal(new[] { "1", "2", "1", "2", "1" }, log.Select(r => r[0]).Skip(1).Take(5));
            Assert.Equal("Crying", log[3][5]);
            Assert.Equal("| Special Lose Condition: MonsterLvl1or2+Cry+Cry |", log.Last()[5]);
            Assert.True(battle.GetPlayerLost());
        }

        [Fact]
        public void TheVerbalMultiplierKeepsWholePointsBetweenLevels()
        {
            // Level 2 multiplies verbal by 1.2, so 25 becomes a whole 30.
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 2, 1000, "Grumble"), "emoji_2");
            Assert.Equal(new[] { 30 }, PlayerValues(log));
            Assert.Equal("| Verbal+MonsterLvl2 -> Mult:1.2 |", log.Last(r => r[0] == "1")[5]);
        }

        [Fact]
        public void HidingMakesTheEnemysNextMoveMiss()
        {
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 1000, "Stomp"), "emoji_8", "emoji_1");
            // Row 2 is the enemy's move just after the hide: it is tagged Player Hidden and its
            // final value is 0.
            Assert.Equal("| Player Hidden |", log[2][5]);
            Assert.Equal("0", log[2][6]);
            Assert.Equal(20f + 20f, battle.enemy.GetCurrentEnergy());
        }

        [Fact]
        public void AstonishmentAwardsBitsNullsAttacksAndFlipsEnable()
        {
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 1000, "Grumble"),
                "emoji_1", "emoji_7", "emoji_1", "emoji_7", "emoji_3");
            Assert.Equal(new[] { "Grumble", "Grumble", "Astonishment", "Grumble", "Astonishment", "Grumble" }, EnemyMoves(log));
            // Astonishment nulls the next attack, so the third player value is 0. The closing
            // enable is logged as positive, bringing the total to 30 + 25 + 0 + 25 + 20 = 100,
            // with 20 bits awarded.
            Assert.Equal(new[] { 30, 25, 0, 25 }, PlayerValues(log).Take(4));
            Assert.Equal("| Astonishment+Enable -> Positive |", log.Last(r => r[0] == "1")[5]);
            Assert.Equal(30f + 25f + 0f + 25f + 20f, battle.player.GetCurrentEnergy());
            Assert.Equal(20, PlayerDataManager.Instance.CurrencyAmount);
        }

        [Fact]
        public void AssertiveAndHelpPairsForceAstonishment()
        {
            // Repeating emoji_7 or emoji_6 back to back makes the enemy reply with Astonishment
            // four times in a row before it returns to Grumble.
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 1000, "Grumble"),
                "emoji_7", "emoji_7", "emoji_6", "emoji_6", "emoji_7", "emoji_1");
            Assert.Equal(new[] { "Grumble", "Grumble", "Astonishment", "Astonishment", "Astonishment", "Astonishment", "Grumble" }, EnemyMoves(log));
        }

        [Fact]
        public void UpgradesAddToTheEnemysNextMoveAndStack()
        {
            Fight(Monster(MonsterData.MonsterType.NAUGHTY, 4, 1000, "Grumble"), "emoji_7", "emoji_1");
            Assert.Equal(10f + 12f + 10f, battle.enemy.GetCurrentEnergy());

            Enemy enemy = battle.enemy;
            // Two upgrades plus a ×2 multiplier turn 10 into 30, consistent with (10 + 2 + 3) × 2.
            // After one step of the modifier track, 10 comes back unchanged.
            enemy.UpgradeNextMove(2);
            enemy.UpgradeNextMove(3);
            enemy.AddModifier(new Modifier("double", Modifier.ModifierType.Multiply, 2));
            Assert.Equal(30f, enemy.ApplyModifiersToValue(10));
            enemy.AdvanceModifierTrack(1);
            Assert.Equal(10f, enemy.ApplyModifiersToValue(10));
        }

        [Fact]
        public void TheFirstTwoEnablesGiveBitsOnce()
        {
            // Three enables award 10 bits, not 10 per enable.
            Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 1000, "Grumble"), "emoji_3", "emoji_3", "emoji_3");
            Assert.Equal(10, PlayerDataManager.Instance.CurrencyAmount);
            Assert.Equal(10f + 12f + 12f + 12f, battle.enemy.GetCurrentEnergy());
        }

        [Fact]
        public void InfiniteProductsAreNotUsedUp()
        {
            // In Level-0, emoji_1 is infinite: Play stocks none and two uses leave the count at 0.
            // emoji_2 gets 1 unit here plus 1 from Play, and one use leaves 1.
            SceneManager.LoadScene("Level-0");
            PlayerDataManager.Instance.AddProduct(Product("emoji_2"), 1);
            Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 1000, "Grumble"), "emoji_1", "emoji_1", "emoji_2");
            Assert.Equal(0, PlayerDataManager.Instance.GetProductCount(Product("emoji_1")));
            Assert.Equal(1, PlayerDataManager.Instance.GetProductCount(Product("emoji_2")));
            Assert.Equal(30f + 30f + 25f, battle.player.GetCurrentEnergy());
        }

        [Fact]
        public void TrayListsInfiniteProductsFirstOneItemPerUnitAndTakesClicksOnlyWhenAllowed()
        {
            SceneManager.LoadScene("Level-0");
            BuildScene();
            EmojiSelectionArea area = panel.emojiSelectionArea;
            // emoji_5 is disabled and emoji_4 has 0 units, so neither appears in the tray.
            // items[0] must be the infinite product. The rest are compared sorted, since their
            // order is not checked.
            Product("emoji_5").disabled = Product("emoji_3").disabled = true;
            var inventory = new Dictionary<ProductData, int> { [Product("emoji_1")] = 3, [Product("emoji_2")] = 2, [Product("emoji_4")] = 0, [Product("emoji_5")] = 1 };
            area.UpdateEmojiDisplay(inventory);
            EngineHost.Step(0.01f);
            Emoji[] items = area.emojiDisplay.GetComponentsInChildren<Emoji>();
            Assert.Equal("run", items[0].image.sprite.name);
            Assert.Equal(new[] { "punch", "shout", "shout" }, items.Skip(1).Select(e => e.image.sprite.name).OrderBy(n => n));

            var picked = new List<ProductData>();
            area.OnPlayerEmojiSelected.AddListener(picked.Add);
            // The click on items[2] comes before EnableSelection and the one on items[1] after
            // DisableSelection, so only items[0]'s product is recorded.
            items[2].button.OnPointerClick(null);
            area.EnableSelection();
            items[0].button.OnPointerClick(null);
            area.DisableSelection();
            items[1].button.OnPointerClick(null);
            Assert.Equal(new[] { items[0].image.sprite.name }, picked.Select(p => p.sprite.name));
        }

        [Fact]
        public void BattleLogSendsTheServerPayloadAndWritesTheCsv()
        {
            StartServer();
            SceneManager.LoadScene("Level-0");
            SaveStateManager.Instance.PlayerSessionData.userId = 1;
            string[][] log = Fight(Monster(MonsterData.MonsterType.NAUGHTY, 3, 50, "Grumble"), "emoji_2", "emoji_2");
            Assert.Equal(4, log.Length);
            // The first row is the enemy's opening Grumble, logged before any player move.
            Assert.Equal(new[] { "2", "Enemy", "NORMAL", "Grumble", "10", "None", "10", "10", "0.2" }, log[0]);
            Assert.Equal("Shout", log[1][3]);

            // A second identical battle leaves its log unexported. BackToPlataforming then sends
            // it, and Until waits for the server to receive it.
            Play(Monster(MonsterData.MonsterType.NAUGHTY, 3, 50, "Grumble"), "emoji_2", "emoji_2");
            game.BackToPlataforming();
            Until(() => server.Battles.Count == 1);
            Dictionary<string, string> sent = server.Battles[0];
            // monsterId "7" comes from the "monster_7" ID set in Monster(). win "1" means the
            // 50-energy monster was beaten by the two shouts.
            Assert.Equal(("1", "4", "7", "1", "50", "20"), (sent["userId"], sent["level"], sent["monsterId"], sent["win"], sent["players"], sent["enemy"]));
            JArray actions = JArray.Parse(sent["actions"]);
            Assert.Equal(4, actions.Count);
            // Each action carries the move type, the product id and the damage ("danio"). The
            // second action is the player's shout at 25.
            Assert.Equal(new JObject { ["type"] = 1, ["product_id"] = "2", ["danio"] = 25 }, actions[1]);
            Assert.Equal("1", (string)actions[0]["product_id"]);
        }
    }
}
