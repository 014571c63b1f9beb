/*
 * Runs the menu-side behaviour end to end: the main menu opening its panels and starting the home
 * music, the lab sliding in and out and saving, logging out through a confirmation popup, level
 * buttons gated by captures, the pause menu, the bestiary and the notices shown on return from
 * battle. Each fact builds its panels with the shared `Make`, `Child` and `Hidden` helpers and
 * advances the engine with `EngineHost.Step`/`Run`. Saves are checked through `PlayerPrefs` keys
 * of the form `gallanix.savestate.<userId>`, so the suffix tells which session wrote them. The
 * logout fact also drives a running server session.
 */
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using TelneRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Gallanix.Tests
{
    public class MenuTests : ServerTest
    {
        /// <summary>
        /// Name of the active scene; `Until` polls it to wait for an asynchronous scene load to
        /// finish.
        /// </summary>
        private static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Builds a panel with `startsHidden` set before the caller's own setup runs, so every
        /// panel created this way starts at canvas alpha 0 until something shows it.
        /// </summary>
        private static T Hidden<T>(System.Action<T> setup = null) where T : PanelBase => Make<T>(p => { p.startsHidden = true; setup?.Invoke(p); });
        /// <summary>
        /// The music player's `AudioSource`, read to check which clip plays and whether it is
        /// running.
        /// </summary>
        private static AudioSource Music => MusicManager.Instance.GetComponent<AudioSource>();

        /// <summary>
        /// Wires up a bestiary panel with the smallest object graph its code touches: a button
        /// prefab whose icon is a child `Image`, plus a holder for the buttons, a large image and a
        /// details object.
        /// </summary>
        private static BestiaryPanel Bestiary() => Hidden<BestiaryPanel>(b =>
        {
            b.buttonPrefab = Make<BestiaryMonsterButton>(m => m.monsterIcon = Child<Image>(m.transform), null, typeof(RectTransform), typeof(Button));
            (b.buttonHolder, b.monsterImage, b.monsterDetails) = (Child<RectTransform>(b.transform), Child<Image>(b.transform), Child<RectTransform>(b.transform).gameObject);
        });

        /// <summary>
        /// Wires up the lab panel. Its product panel gets the display, decorator and arrow children
        /// it uses, and an `AudioSource`.
        /// </summary>
        private static MojiMixPanel MojiMix() => Hidden<MojiMixPanel>(m =>
        {
            var products = Make<ProductPanel>(p => (p.emojiDisplay, p.decorator, p.panelArrows) =
                (Child<RectTransform>(p.transform).gameObject, Child<RectTransform>(p.transform), Child<RectTransform>(p.transform)), null, typeof(RectTransform), typeof(AudioSource));
            m.labPanel = Lab(products);
            // The 600 height matters. Hidden, the lab sits at anchored y = 600, one panel height
            // above its shown position of y = 0, and the slide tests assert those two values.
            m.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(800f, 600f);
        });

        [Fact]
        public void MainMenuButtonsShowTheirPanelsAndTheHomeMusicFollowsASecondLater()
        {
            // Every panel the main menu can open starts hidden. The info panel is found by the
            // "TutoPanel" tag, and the drawing panel gets an empty drawings array so that it has
            // nothing to toggle.
            PanelBase[] panels = { MojiMix(), Bestiary(), Hidden<ClosetPanel>(), Hidden<Drawing>(d => d.levelDrawings = new GameObject[0]), Hidden<InfoPanel>(i => i.tag = "TutoPanel"), Hidden<SettingsPanel>() };
            var menu = Make<MainMenuPanel>();
            // The home music starts about a second after the menu. It is still silent at 0.9 s and
            // playing "home_music" by 1.1 s.
            EngineHost.Run(0.9f);
            Assert.False(Music.isPlaying);
            EngineHost.Run(0.2f);
            Assert.Equal("home_music", Music.clip.name);
            Assert.All(panels, p => Assert.Equal(0f, p.CachedCanvasGroup.alpha));

            // Each `Show*` call raises its own panel to alpha 1, so after all six calls every
            // panel must read 1.
            menu.ShowMojiMix();
            menu.ShowBestiary();
            menu.ShowCloset();
            menu.ShowDrawing();
            menu.ShowInfo();
            menu.ShowSettings();
            Assert.All(panels, p => Assert.Equal(1f, p.CachedCanvasGroup.alpha));
        }

        [Fact]
        public void TheLabClosesAndSavesInTheMainMenu()
        {
            MojiMixPanel lab = MojiMix();
            var menu = Make<MainMenuPanel>();
            EngineHost.Step(0.01f);
            menu.ShowMojiMix();
            lab.HandleHide();
            // No user id has been set in this fact, so the save lands under the `-1` suffix.
            Assert.True(PlayerPrefs.HasKey("gallanix.savestate.-1"));
            // After 1.1 s the hide slide has finished, and the lab is back at its hidden y of 600.
            EngineHost.Run(1.1f);
            Assert.Equal(600f, lab.CachedRectTransform.anchoredPosition.y);
        }

        [Fact]
        public void LoggingOutAsksThenSavesDropsThePersistentUiAndLoadsLogin()
        {
            var menu = Make<MainMenuPanel>();
            SaveStateManager save = SaveStateManager.Instance;
            save.PlayerSessionData.userId = 1;
            // The tag is kept exactly as the menu code spells it. The object is carried across
            // scene loads, so only the logout itself can remove it.
            var ui = new GameObject("UI") { tag = "PersinstantUI" };
            Object.DontDestroyOnLoad(ui);
            menu.LogOut();
            PopupPanel popup = PopupManager.Instance.GetComponentInChildren<PopupPanel>();
            Assert.Equal("Do you want to log out?", popup.messageText.text);
            // Calling `LogOut` only asks for confirmation. Nothing is saved until the accept
            // button runs.
            Assert.False(PlayerPrefs.HasKey("gallanix.savestate.1"));
            popup.acceptButton.onClick.Invoke();
            Assert.True(PlayerPrefs.HasKey("gallanix.savestate.1"));
            Until(() => Scene == "Login");
            // Unity's overloaded bool conversion makes a destroyed object read false, which proves
            // that the logout dropped the persistent UI.
            Assert.False(ui);

            StartServer();
            Assert.True(Connect());
            menu = Make<MainMenuPanel>();
            menu.LogOut();
            // The popup component is reused for the second logout, so the same accept button
            // confirms it.
            popup.acceptButton.onClick.Invoke();
            // The `lastSaveTime` stamped on the session must reach the server session and the
            // local JSON unchanged, so both checks compare against this one value.
            long sent = save.PlayerSessionData.lastSaveTime;
            ServerSession(session => session.LastServerSaveTime == sent);
            Assert.Contains($"\"lastSaveTime\":{sent}", PlayerPrefs.GetString("gallanix.savestate.1"));
            Until(() => Scene == "Login");
            menu = Make<MainMenuPanel>();
            EngineHost.Run(2.5f);
            // Loading the menu from the login scene must return to the "MainMenu" scene.
            menu.LoadMenu();
            Until(() => Scene == "MainMenu");
        }

        [Fact]
        public void LevelButtonsShowCapturesUnlockAndLoadTheirLevel()
        {
            MenuLevelButton Level(int level, int toUnlock) => Make<MenuLevelButton>(b =>
            {
                (b.level, b.monstersToUnlock, b.capturedMonstersLabel, b.lockImage) = (level, toUnlock, Child<Text>(b.transform), new GameObject("Lock"));
                // Buttons start disabled, so any interactable button has been enabled by the level
                // button's own code.
                b.GetComponent<Button>().interactable = false;
            }, null, typeof(Button));
            MenuLevelButton first = Level(1, 0);
            EngineHost.Step(0.01f);
            // The label reads captured/total per level, and nothing is captured yet.
            Assert.Equal("0/8", first.capturedMonstersLabel.text);
            first.LoadLevel();
            // The first load of level 1 lands in the "Level-0" scene. The later `Level(1,
            // 0).LoadLevel()` at the end of this fact lands in "Level-1".
            Until(() => Scene == "Level-0");
            EngineHost.Run(2.5f);

            // Capturing three bestiary-page-2 monsters lifts level 2's label to 3/8. Level 2 needs
            // 3 and so unlocks, with its lock hidden. Level 3 needs 4, stays at 0/8 and keeps its
            // lock shown.
            foreach (MonsterData monster in MonsterManager.Instance.GetMonstersByBestiaryPage(2).Take(3))
                PlayerDataManager.Instance.AddCapturedMonster(monster);
            MenuLevelButton open = Level(2, 3), closed = Level(3, 4);
            EngineHost.Step(0.01f);
            Assert.Equal(("3/8", "0/8"), (open.capturedMonstersLabel.text, closed.capturedMonstersLabel.text));
            Assert.Equal((true, false), (open.GetComponent<Button>().interactable, open.lockImage.activeSelf));
            Assert.Equal((false, true), (closed.GetComponent<Button>().interactable, closed.lockImage.activeSelf));
            Level(1, 0).LoadLevel();
            Until(() => Scene == "Level-1");
        }

        [Fact]
        public void TheLabScreenSlidesPlaysMusicSavesAndOpensFromTheTopBarAndPause()
        {
            // The lab is opened inside a level with a battle setup, so both the top bar and the
            // pause panel have a mixer button to press.
            SceneManager.LoadScene("Level-1");
            GameManager game = BuildBattle();
            var pause = Hidden<PausePanel>(p => p.mixerButton = Child<Button>(p.transform));
            var topBar = Make<TopBarPanel>(t => (t.mixerButton, t.pauseButton, t.pausePanel) = (Child<Button>(t.transform), Child<Button>(t.transform), pause));
            MojiMixPanel lab = MojiMix();
            IngredientData sugar = IngredientManager.Instance.GetIngredientFromID("ingredient_1");
            PlayerDataManager.Instance.AddIngredient(sugar, 1);
            EngineHost.Step(0.01f);
            // Before anything opens it, the lab rests at its hidden y of 600.
            Assert.Equal(600f, lab.CachedRectTransform.anchoredPosition.y);
            lab.labPanel.AddToMixer(sugar);

            // With sugar already placed in the mixer, opening the lab from the top bar still
            // leaves a sugar count of 1. Opening also starts music and slides the lab down to y =
            // 0 within 1.1 s.
            topBar.mixerButton.onClick.Invoke();
            Assert.Equal(1, PlayerDataManager.Instance.GetIngredientCount(sugar));
            Assert.True(Music.isPlaying);
            EngineHost.Run(1.1f);
            Assert.Equal(0f, lab.CachedRectTransform.anchoredPosition.y);

            lab.labPanel.AddToMixer(sugar);
            // Hiding the lab with sugar in the mixer saves, stops the music and slides the lab
            // back to 600. The sugar count still reads 1 afterwards.
            lab.HandleHide();
            Assert.True(PlayerPrefs.HasKey("gallanix.savestate.-1"));
            Assert.False(Music.isPlaying);
            EngineHost.Run(1.1f);
            Assert.Equal(600f, lab.CachedRectTransform.anchoredPosition.y);
            Assert.Equal(1, PlayerDataManager.Instance.GetIngredientCount(sugar));

            // Pausing freezes time. The pause panel's own mixer button must show the lab, and
            // `RemovePause` must restore a time scale of 1.
            topBar.pauseButton.onClick.Invoke();
            Assert.Equal(0f, Time.timeScale);
            pause.mixerButton.onClick.Invoke();
            Assert.Equal(1f, lab.CachedCanvasGroup.alpha);
            lab.RemovePause();
            Assert.Equal(1f, Time.timeScale);

            // Clearing the prefs makes the final key check see only what happens during battle.
            // There, removing the pause and hiding the lab leave time frozen and write no save.
            PlayerPrefs.DeleteAll();
            game.SwitchToBattle(MonsterManager.Instance.MonsterList[0], null);
            topBar.pauseButton.onClick.Invoke();
            lab.RemovePause();
            lab.HandleHide();
            Assert.Equal(0f, Time.timeScale);
            Assert.False(PlayerPrefs.HasKey("gallanix.savestate.-1"));
        }

        [Fact]
        public void BestiaryButtonsShowCaughtMonstersAndPassThemOn()
        {
            // Indices 4 and 5 let the test read the matching bestiary buttons at the same
            // positions. Caught monsters show a white icon, uncaught ones a black icon that still
            // uses their bestiary sprite.
            MonsterData caught = MonsterManager.Instance.MonsterList[4], missing = MonsterManager.Instance.MonsterList[5];
            PlayerDataManager.Instance.AddCapturedMonster(caught);
            BestiaryPanel bestiary = Bestiary();
            bestiary.HandleShow();
            BestiaryMonsterButton[] buttons = bestiary.buttonHolder.GetComponentsInChildren<BestiaryMonsterButton>();
            Assert.Equal(24, buttons.Length);
            Assert.Equal(new[] { Color.white, Color.black }, new[] { buttons[4], buttons[5] }.Select(b => b.monsterIcon.color));
            Assert.Same(missing.bestiaryIcon, buttons[5].monsterIcon.sprite);

            // Clicking a button passes its monster to the panel. A caught monster shows its sprite
            // in white with details; an uncaught one shows it in black with details hidden.
            buttons[4].GetComponent<Button>().onClick.Invoke();
            Assert.Equal((caught.sprite, Color.white, true), (bestiary.monsterImage.sprite, bestiary.monsterImage.color, bestiary.monsterDetails.activeSelf));
            buttons[5].GetComponent<Button>().onClick.Invoke();
            Assert.Equal((missing.sprite, Color.black, false), (bestiary.monsterImage.sprite, bestiary.monsterImage.color, bestiary.monsterDetails.activeSelf));
        }

        [Fact]
        public void ReturningToPlatformingShowsTheUnlockAndCompletionNotices()
        {
            GameManager game = BuildBattle();
            // The battle root, both notices and the completion panel are kept across the scene
            // load, so the same instances are checked after "Level-1" loads.
            Object.DontDestroyOnLoad(game.transform.root.gameObject);
            NewLevelUnlockPanel unlock = Hidden<NewLevelUnlockPanel>();
            BestiaryCompleted completed = Make<BestiaryCompleted>(b => b.myPanel = Hidden<PanelBase>());
            Object.DontDestroyOnLoad(unlock);
            Object.DontDestroyOnLoad(completed);
            Object.DontDestroyOnLoad(completed.myPanel);
            SceneManager.LoadScene("Level-1");
            EngineHost.Step(0.01f);
            int shown = 0;
            // Captures one monster at a time and returns from battle after each. Whenever the
            // unlock notice is visible, the test adds the current capture count to `shown`, then
            // hides the notice for the next round.
            foreach (MonsterData monster in MonsterManager.Instance.MonsterList)
            {
                PlayerDataManager.Instance.AddCapturedMonster(monster);
                game.BackToPlataforming();
                EngineHost.Step(0.01f);
                if (unlock.CachedCanvasGroup.alpha > 0) shown += PlayerDataManager.Instance.CapturedMonsterSet.Count;
                unlock.HandleHide();
                EngineHost.Step(0.01f);
            }
            // The 5 + 10 total matches unlock notices appearing after the fifth and the tenth
            // capture. Once every monster is caught, the bestiary-completed panel is shown.
            Assert.Equal(5 + 10, shown);
            Assert.Equal(1f, completed.myPanel.CachedCanvasGroup.alpha);
            // After the player hides it, returning to platforming again must not reopen the
            // completion panel.
            completed.myPanel.Hide(false);
            game.BackToPlataforming();
            EngineHost.Step(0.01f);
            Assert.Equal(0f, completed.myPanel.CachedCanvasGroup.alpha);
        }
    }
}
