/*
 * Tests login and persistence through the ServerTest base, which can start and stop a server,
 * connect, and wait on conditions. It covers online and offline login through LoginPanel and
 * LoginManager, and the localized error popups. It also covers choosing between the local save and
 * the server save, full save round trips, and connectivity. The last tests check level loading,
 * popups and music. Assertions read state from the singletons: SaveStateManager,
 * PlayerDataManager, LocalAccountManager, PopupManager, LoadingManager and MusicManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Gallanix.Tests
{
    public class LoginTests : ServerTest
    {
        /// <summary>
        /// The popup panel is looked up fresh under PopupManager each time, so asserts read
        /// whatever panel is currently in place.
        /// </summary>
        private static PopupPanel Popup => PopupManager.Instance.GetComponentInChildren<PopupPanel>();
        private static string Scene => SceneManager.GetActiveScene().name;

        private static LoginPanel Login(string user, string password)
        {
            var panel = Make<LoginPanel>(p =>
            {
                p.usernameError = new GameObject("UserError");
                p.passwordError = new GameObject("PasswordError");
                p.usernameField = new GameObject("User").AddComponent<InputField>();
                p.passwordField = new GameObject("Password").AddComponent<InputField>();
                // The forgot-password panel starts hidden and is wired in before activation, as a
                // scene would provide it.
                p.forgotPasswordPanel = Make<ForgotPasswordPanel>(f => f.startsHidden = true);
            });
            panel.usernameField.text = user;
            panel.passwordField.text = password;
            return panel;
        }

        private static ProductData Product(string id) => ProductManager.Instance.GetProductFromId(id);

        [Fact]
        public void OnlineLoginAppliesTheSessionStoresTheAccountAndLoadsTheStartScreen()
        {
            StartServer();
            LoginPanel panel = Login("ana", "sunflower");
            Until(() => ConnectivityManager.Instance.IsConnected());
            // The intro music is expected to be playing before any login.
            Assert.Equal("intro_music", MusicManager.Instance.GetComponent<AudioSource>().clip.name);

            panel.Login();
            Until(() => Scene == "StartScreen");
            // A successful online login is expected to set user id 1 and the name. It also stores
            // the account locally so the right password checks out offline and a wrong one does
            // not.
            Assert.Equal(1, SaveStateManager.Instance.PlayerSessionData.userId);
            Assert.Equal("ana", PlayerDataManager.Instance.userName);
            Assert.True(LocalAccountManager.Instance.CheckUserLogin("ana", "sunflower"));
            Assert.False(LocalAccountManager.Instance.CheckUserLogin("ana", "tulip"));
        }

        [Fact]
        public void LoginErrorsShowTheirLocalizedPopups()
        {
            StartServer();
            Assert.True(Connect());
            int answers = 0;
            // Counts server answers that reject the session, so the empty-field cases can show
            // they never reach the server.
            ServerCommsManager.Instance.OnGetSessionFailed += (s, e) => answers++;

            LoginPanel unknown = Login("bob", "sunflower");
            unknown.Login();
            Until(() => answers == 1);
            Assert.Equal("That user does not exist.", Popup.messageText.text);
            // Error popups are alerts with no cancel button.
            Assert.False(Popup.cancelButton.gameObject.activeSelf);

            unknown.usernameField.text = "ana";
            unknown.passwordField.text = "tulip";
            unknown.Login();
            Until(() => answers == 2);
            Assert.Equal("The password is not correct.", Popup.messageText.text);

            // Blank fields are rejected at once without a server call, so the count stays at 2
            // even after 0.5 seconds, and the scene stays Main.
            unknown.usernameField.text = "";
            unknown.Login();
            Assert.Equal("Please enter your user name.", Popup.messageText.text);
            unknown.usernameField.text = "ana";
            unknown.passwordField.text = "";
            unknown.Login();
            Assert.Equal("Please enter your password.", Popup.messageText.text);
            EngineHost.Run(0.5f);
            Assert.Equal(2, answers);
            Assert.Equal("Main", Scene);
        }

        [Fact]
        public void TheNewerOfTheLocalAndTheServerSaveWins()
        {
            StartServer();
            Assert.True(Connect());
            SaveStateManager save = SaveStateManager.Instance;
            save.PlayerSessionData.userId = 1;
            PlayerDataManager.Instance.CurrencyAmount = 5;
            save.SaveLocally(true);
            // The 5 ms sleep makes the server save's timestamp later than the local one.
            Thread.Sleep(5);
            PlayerDataManager.Instance.CurrencyAmount = 7;
            save.SaveToServer();
            // Waits until the server session records this save's time, so the login below sees the
            // newer server save.
            ServerSession(session => session.LastServerSaveTime == save.PlayerSessionData.lastSaveTime);

            Login("ana", "sunflower").Login();
            Until(() => Scene == "StartScreen");
            // The server copy, with 7, is newer than the local copy, with 5, so it wins.
            Assert.Equal(7, PlayerDataManager.Instance.CurrencyAmount);

            PlayerDataManager.Instance.CurrencyAmount = 9;
            // This local save is now newer than the server copy, so logging in again restores 9.
            save.SaveLocally(true);
            PlayerDataManager.Instance.CurrencyAmount = 0;
            Login("ana", "sunflower").Login();
            Until(() => PlayerDataManager.Instance.CurrencyAmount == 9);
        }

        [Fact]
        public void OfflineLoginUsesTheStoredAccount()
        {
            Assert.False(Connect(false));
            // The stored account and a local save with 12 currency are set up, then the player
            // data is cleared, so only the save can bring the 12 back.
            LocalAccountManager.Instance.AddUser("ana", "sunflower", 1);
            SaveStateManager.Instance.PlayerSessionData.userId = 1;
            PlayerDataManager.Instance.CurrencyAmount = 12;
            SaveStateManager.Instance.SaveLocally(true);
            PlayerDataManager.Instance.ResetAll();

            Login("ana", "tulip").Login();
            Assert.Equal("The password is not correct.", Popup.messageText.text);
            Login("bob", "sunflower").Login();
            // Without a connection, a user never stored on this device and password recovery each
            // get their own message.
            Assert.Equal("This user has never logged in on this device. Connect to the internet to log in.", Popup.messageText.text);
            LoginPanel panel = Login("ana", "sunflower");
            panel.ShowForgotPassword();
            Assert.Equal("You need an internet connection to recover your password.", Popup.messageText.text);

            panel.Login();
            // The local save is applied before the call returns; the scene change comes
            // afterwards.
            Assert.Equal(12, PlayerDataManager.Instance.CurrencyAmount);
            Assert.Equal("ana", SaveStateManager.Instance.PlayerSessionData.userName);
            Until(() => Scene == "StartScreen");
        }

        [Fact]
        public void OfflineLoginWithoutALocalSaveStartsAFreshSession()
        {
            Assert.False(Connect(false));
            LocalAccountManager.Instance.AddUser("lina", "daisy", 2);
            // A different name and an unsaved currency sit in memory. With no local save for user
            // 2, login is expected to replace them with a fresh session: id 2, the new name and 0
            // currency.
            SaveStateManager.Instance.PlayerSessionData.userName = "mira";
            PlayerDataManager.Instance.CurrencyAmount = 12;

            Login("lina", "daisy").Login();
            Assert.Equal((2, "lina", 0), (PlayerDataManager.Instance.userId, PlayerDataManager.Instance.userName, PlayerDataManager.Instance.CurrencyAmount));
        }

        [Fact]
        public void LoginManagerAppliesTheSession()
        {
            StartServer();
            // The older LoginManager path is expected to fill the session too.
            var login = Make<LoginManager>(l =>
            {
                l.usernameField = new GameObject("User").AddComponent<InputField>();
                l.passwordField = new GameObject("Password").AddComponent<InputField>();
            });
            login.usernameField.text = "ana";
            login.passwordField.text = "sunflower";
            login.Login();
            Until(() => SaveStateManager.Instance.PlayerSessionData.userId == 1);
            Assert.Equal("ana", SaveStateManager.Instance.PlayerSessionData.userName);
        }

        [Fact]
        public void SaveStateRoundTripsTheFullInventoryLocallyAndThroughTheServer()
        {
            StartServer();
            PlayerDataManager data = PlayerDataManager.Instance;
            SaveStateManager save = SaveStateManager.Instance;
            MonsterData monster = MonsterManager.Instance.GetMonstersByBestiaryPage(2)[3];
            // The deactivated ingredient is fetched with the true flag, so the save must also
            // carry ingredients hidden from the default lookup.
            IngredientData mint = IngredientManager.Instance.GetIngredientFromID("ingredient_6", true);
            void Fill()
            {
                data.CurrencyAmount = 40;
                data.AddIngredient(mint, 3);
                data.AddProduct(Product("emoji_4"), 2);
                data.AddCapturedMonster(monster);
                // Capturing twice gives the "0100" string that Check expects.
                data.AddCapturedMonster(monster);
                data.ClosetItems[2] = new HashSet<int> { 1, 4 };
                data.DrawingList.Add("drawing_1");
                data.BoughtRecipesSet.Add("recipe_3");
                data.AvatarSerializedFeatures = "{\"featureData\":[]}";
                data.emojiId = 6;
            }
            void Check()
            {
                Assert.Equal(40, data.CurrencyAmount);
                Assert.Equal(3, data.GetIngredientCount(mint));
                Assert.Equal(2, data.GetProductCount(Product("emoji_4")));
                Assert.Equal("0100", data.CapturedMonsterBestiaryDict[monster]);
                Assert.Contains(monster, data.GetCapturedBestiaryMonsters(2));
                Assert.Equal(new[] { 1, 4 }, data.ClosetItems[2].OrderBy(i => i));
                Assert.Equal(new[] { "drawing_1" }, data.DrawingList);
                Assert.Contains("recipe_3", data.BoughtRecipesSet);
                Assert.Equal("{\"featureData\":[]}", data.AvatarSerializedFeatures);
                Assert.Equal(6, data.emojiId);
                Assert.Equal("0110", data.levelPicturesEnabled);
                Assert.Equal(3, save.PlayerSessionData.checkPointDict["Level-2"].chunkIndex);
            }

            save.PlayerSessionData.userId = 1;
            save.PlayerSessionData.levelPicturesEnabled = "0110";
            // The picture flags and the checkpoint live on the session data, not the player data,
            // so they are set there.
            save.PlayerSessionData.checkPointDict["Level-2"] = new SaveStateManager.CheckpointInfo("Level-2", 3, 7);
            Fill();
            save.SaveLocally(true);
            save.SaveToServer();
            long sent = save.PlayerSessionData.lastSaveTime;
            data.ResetAll();
            // Clearing the checkpoints as well means Check can only pass if loading restores them.
            save.PlayerSessionData.checkPointDict.Clear();

            // The local save is restored from the slot for user id 1.
            save.LoadLocally(1);
            Check();

            data.ResetAll();
            // The same data is restored from the server session whose save time matches the one
            // sent, and the session also supplies the user name.
            save.SetStateFromSessionArgs(ServerSession(session => session.LastServerSaveTime == sent));
            Check();
            Assert.Equal("ana", save.PlayerSessionData.userName);
        }

        [Fact]
        public void ConnectivityFollowsTheServer()
        {
            // Connecting with no server fails; it succeeds once the server starts and fails again
            // after it stops.
            Assert.False(Connect(false));
            StartServer();
            Assert.True(Connect());
            StopServer();
            Assert.False(Connect(false));
        }

        [Fact]
        public void LoadingSavesBeforeALevelAndKeepsWhatPersists()
        {
            StartServer();
            Assert.True(Connect());
            SaveStateManager.Instance.PlayerSessionData.userId = 1;
            var kept = new GameObject("Kept");
            // Objects marked DontDestroyOnLoad survive the scene change, while plain objects are
            // destroyed and then compare as false.
            Object.DontDestroyOnLoad(kept);
            var dropped = new GameObject("Dropped");

            LoadingManager.Instance.LoadLevel("Level-1");
            LoadingPanel panel = LoadingManager.Instance.GetComponentInChildren<LoadingPanel>();
            // The state is saved under the user's PlayerPrefs key before the level loads.
            Assert.True(PlayerPrefs.HasKey("gallanix.savestate.1"));
            // The second request comes while the first load is still running, and the scene still
            // ends up as Level-1.
            LoadingManager.Instance.LoadLevel("Level-2");
            EngineHost.Run(0.5f);
            // By 0.5 seconds the loading panel is fully shown.
            Assert.Equal(1f, panel.CachedCanvasGroup.alpha, 2);

            Until(() => Scene == "Level-1");
            Assert.True(kept);
            Assert.False(dropped);
            Assert.Equal(1f, panel.loadingSlider.value);
            // By 1.7 seconds after the load, the panel has faded out and stopped blocking clicks.
            EngineHost.Run(1.7f);
            Assert.Equal(0f, panel.CachedCanvasGroup.alpha);
            Assert.False(panel.CachedCanvasGroup.blocksRaycasts);
            Assert.Equal("Level-1", Scene);
        }

        [Fact]
        public void PopupAlertsAndAsks()
        {
            PopupManager.Instance.ShowAlert("Saved!");
            PopupPanel popup = Popup;
            Assert.Equal("Saved!", popup.messageText.text);
            Assert.False(popup.cancelButton.gameObject.activeSelf);
            EngineHost.Step(0.1f);
            // The accept button is active after one step, and clicking it closes the popup by the
            // next step.
            Assert.True(popup.acceptButton.gameObject.activeInHierarchy);
            popup.acceptButton.onClick.Invoke();
            EngineHost.Step(0.1f);
            Assert.False(popup.acceptButton.gameObject.activeInHierarchy);

            var answers = new List<string>();
            PopupManager.Instance.ShowDialogue("Log out?", () => answers.Add("yes"), () => answers.Add("no"));
            Assert.True(popup.cancelButton.gameObject.activeInHierarchy);
            popup.acceptButton.onClick.Invoke();
            // Accept runs the first dialogue's yes callback and cancel runs the second one's no
            // callback. A dialogue with no callbacks adds nothing.
            PopupManager.Instance.ShowDialogue("Log out?", () => answers.Add("yes"), () => answers.Add("no"));
            popup.cancelButton.onClick.Invoke();
            PopupManager.Instance.ShowDialogue("Log out?");
            popup.cancelButton.onClick.Invoke();
            EngineHost.Step(0.1f);
            Assert.Equal(new[] { "yes", "no" }, answers);
            Assert.Equal(0f, popup.CachedCanvasGroup.alpha);
        }

        [Fact]
        public void MusicLoopsOneTrackAtATime()
        {
            AudioSource source = MusicManager.Instance.GetComponent<AudioSource>();
            MusicManager.Instance.PlayMusic(EMusic.HomeMusic);
            // After three seconds the home track is still playing on loop.
            EngineHost.Run(3f);
            Assert.True(source.isPlaying && source.loop);
            Assert.Equal("home_music", source.clip.name);
            // Switching tracks replaces the clip right away.
            MusicManager.Instance.PlayMusic(EMusic.IntroMusic);
            Assert.Equal("intro_music", source.clip.name);
            MusicManager.Instance.StopMusic();
            Assert.False(source.isPlaying);
        }
    }
}
