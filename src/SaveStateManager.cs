using System;
using System.Collections.Generic;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.ServerComms;
using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// The player's saved state: the session (user, save time, drawings, checkpoints) and the data
/// PlayerDataManager holds, kept by ID. It moves between PlayerPrefs, the server and
/// PlayerDataManager.
/// </summary>
public class SaveStateManager : MonoSingleton<SaveStateManager>
{
    private const string SaveKey = "gallanix.savestate.";

    [Serializable]
    public class CheckpointInfo
    {
        public string sceneName;
        public int chunkIndex;
        public int checkPointId;

        public CheckpointInfo(string sceneName, int chunkIndex, int checkPointId)
        {
            this.sceneName = sceneName;
            this.chunkIndex = chunkIndex;
            this.checkPointId = checkPointId;
        }
    }

    [Serializable]
    public class SessionData
    {
        /// <summary>
        /// Below 0 until a session is known.
        /// </summary>
        public int userId = -1;
        public string userName;
        /// <summary>
        /// Unix time in milliseconds of the save this state was last stamped with.
        /// </summary>
        public long lastSaveTime;
        public string levelPicturesEnabled = "";
        public Dictionary<string, CheckpointInfo> checkPointDict = new Dictionary<string, CheckpointInfo>();

        public int currency;
        public Dictionary<string, int> ingredients = new Dictionary<string, int>();
        public Dictionary<string, int> products = new Dictionary<string, int>();
        /// <summary>
        /// Each captured monster's bestiary state.
        /// </summary>
        public Dictionary<string, string> capturedMonsters = new Dictionary<string, string>();
        public Dictionary<int, HashSet<int>> closetItems = new Dictionary<int, HashSet<int>>();
        public List<string> drawings = new List<string>();
        public HashSet<string> boughtRecipes = new HashSet<string>();
        public string avatarFeatures;
        public int emojiId;
    }

    private SessionData playerSessionData;

    public SessionData PlayerSessionData
    {
        get
        {
            if (playerSessionData == null)
            {
                playerSessionData = new SessionData();
            }

            return playerSessionData;
        }
    }

    /// <summary>
    /// Writes the state to PlayerPrefs. A save the server did not get takes a new save time, so
    /// that it is newer than the server's copy; one the server got keeps the time it was sent with.
    /// </summary>
    public void SaveLocally(bool newSaveTime)
    {
        ReadPlayerData();

        if (newSaveTime)
        {
            PlayerSessionData.lastSaveTime = Now();
        }

        PlayerPrefs.SetString(SaveKey + PlayerSessionData.userId, JsonUtility.ToJson(PlayerSessionData));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loads the user's local save into the session and PlayerDataManager; a user without one
    /// starts a fresh session.
    /// </summary>
    public void LoadLocally(int userId)
    {
        playerSessionData = PlayerPrefs.HasKey(SaveKey + userId) ? JsonUtility.FromJson<SessionData>(PlayerPrefs.GetString(SaveKey + userId)) : new SessionData();
        WritePlayerData();
    }

    public void SaveToServer()
    {
        ReadPlayerData();
        PlayerSessionData.lastSaveTime = Now();
        MonoSingleton<ServerCommsManager>.Instance.SaveState(PlayerSessionData.userId, PlayerSessionData.lastSaveTime, JsonUtility.ToJson(PlayerSessionData));
    }

    /// <summary>
    /// Takes the server's save, under the session's user and save time.
    /// </summary>
    public void SetStateFromSessionArgs(SessionArgs args)
    {
        playerSessionData = string.IsNullOrEmpty(args.ServerSave) ? new SessionData() : JsonUtility.FromJson<SessionData>(args.ServerSave);
        PlayerSessionData.userId = args.UserData.UserId;
        PlayerSessionData.userName = args.UserData.UserName;
        PlayerSessionData.lastSaveTime = args.LastServerSaveTime;
        WritePlayerData();
    }

    private static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    private void ReadPlayerData()
    {
        PlayerDataManager data = MonoSingleton<PlayerDataManager>.Instance;
        SessionData session = PlayerSessionData;

        session.currency = data.CurrencyAmount;
        session.ingredients = data.Ingredients.ToDictionary(i => i.Key.ID, i => i.Value);
        session.products = data.Products.ToDictionary(p => p.Key.ID, p => p.Value);
        session.capturedMonsters = data.CapturedMonsterBestiaryDict.ToDictionary(m => m.Key.ID, m => m.Value);
        session.closetItems = data.ClosetItems;
        session.drawings = data.DrawingList;
        session.boughtRecipes = data.BoughtRecipesSet;
        session.avatarFeatures = data.AvatarSerializedFeatures;
        session.emojiId = data.emojiId;
    }

    private void WritePlayerData()
    {
        PlayerDataManager data = MonoSingleton<PlayerDataManager>.Instance;
        SessionData session = PlayerSessionData;

        data.userId = session.userId;
        data.userName = session.userName;
        data.levelPicturesEnabled = session.levelPicturesEnabled;
        data.CurrencyAmount = session.currency;
        data.Ingredients = session.ingredients.ToDictionary(i => MonoSingleton<IngredientManager>.Instance.GetIngredientFromID(i.Key, true), i => i.Value);
        data.Products = session.products.ToDictionary(p => MonoSingleton<ProductManager>.Instance.GetProductFromId(p.Key), p => p.Value);

        Dictionary<string, MonsterData> monsters = MonoSingleton<MonsterManager>.Instance.MonsterList.ToDictionary(m => m.ID);
        data.CapturedMonsterBestiaryDict = session.capturedMonsters.ToDictionary(m => monsters[m.Key], m => m.Value);
        data.CapturedMonsterSet = new HashSet<MonsterData>(data.CapturedMonsterBestiaryDict.Keys);
        data.ClosetItems = session.closetItems;
        data.DrawingList = session.drawings;
        data.BoughtRecipesSet = session.boughtRecipes;
        data.AvatarSerializedFeatures = session.avatarFeatures;
        data.emojiId = session.emojiId;
    }
}
