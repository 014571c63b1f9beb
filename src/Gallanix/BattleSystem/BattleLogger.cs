/*
 * Records each battle move as a log entry and sends the battle to the server or writes it to a CSV
 * file. BattleManager calls StartBattle to clear the queue and zero the timer and energies, then
 * calls Log once per move and EndBattle with the result. Update adds frame time to the timer only
 * while a battle runs. SendToServer reads a copy of the queue, so the entries stay. ExportToCVS
 * dequeues every entry, so the queue is empty after an export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Gallanix.LabSystem;
using TelneRen.Utils;
using TelneRen.IO;
using TelneRen.SimpleJSON;
using Gallanix.ServerComms;

namespace Gallanix.BattleSystem
{
	public class BattleLogger : MonoSingleton<BattleLogger>
	{
		/// <summary>
		/// Entries stay in the order they were logged. StartBattle, Reset and ExportToCVS empty it.
		/// </summary>
		private Queue<BattleLog> battleLog;
		private MonsterData monsterData;
		private bool battleRunning;
		/// <summary>
		/// Seconds since StartBattle, counted only until EndBattle stops the timer.
		/// </summary>
		private float battleTimer;
		private bool battleWon;
		/// <summary>
		/// Set only by Log, so this holds the energy from the player's most recently logged move.
		/// </summary>
		private int playerCurrentEnergy;
		private int enemyCurrentEnergy;

		public override void Init()
		{
			base.Init();

			battleLog = new Queue<BattleLog>();
			Reset();
		}

		private void OnEnable()
		{
			ServerCommsManager.Instance.OnSaveBattleFailed += HandleBattleFailed;
			ServerCommsManager.Instance.OnSaveBattleSuccess += HandleBattleSuccess;
		}

		private void HandleBattleFailed(object sender, ResponseErrorArgs args)
		{
			Debug.Log(args.ErrorMessage);
		}

		private void HandleBattleSuccess(object sender, EventArgs args)
		{
			Debug.Log("Battle data saved");
		}

		private void Update()
		{
			if (battleRunning)
			{
				battleTimer += Time.deltaTime;
			}
		}

		public void StartBattle(MonsterData monsterData)
		{
			this.monsterData = monsterData;
			battleRunning = true;
			battleWon = false;
			playerCurrentEnergy = 0;
			enemyCurrentEnergy = 0;
			battleTimer = 0.0f;
			battleLog.Clear();
		}

		public void EndBattle(bool battleWon)
		{
			battleRunning = false;
			this.battleWon = battleWon;
		}

		/// <summary>
		/// A finalProductValue of -1 means the product's own GetValue is logged. Callers pass 0 or
		/// a modified value to record something else. A null productData needs an explicit value,
		/// because -1 would call GetValue on it.
		/// </summary>
		public void Log(Character character, ProductData productData, int finalProductValue = -1, String specialEffectName = "None")
		{
			// Anything that is not an Enemy is logged as the player, type 1.
			int logType = 1; //1: player, 2: enemy
			if (character is Enemy)
			{
				logType = 2;
				enemyCurrentEnergy = (int)character.GetCurrentEnergy();
			}
			else
			{
				playerCurrentEnergy = (int)character.GetCurrentEnergy();
			}

			BattleLog log = new BattleLog
			{
				logType = logType,
				characterName = character.name,
				characterStatus = character.currentStatus.ToString(),
				product = productData,
				specialEffect = specialEffectName,
				finalValue = finalProductValue == -1 ? productData.GetValue() : finalProductValue,
				characterEnergy = (int)character.GetCurrentEnergy(),
				characterEnergyProgress = character.GetEnergyProgress()
			};

			battleLog.Enqueue(log);
		}

		public void Reset()
		{
			battleLog.Clear();
		}

		/// <summary>
		/// Each entry becomes a JSON object with type, product_id and danio, where danio is the
		/// logged final value. All entries go to the server in one SaveBattle call with the timer,
		/// the two last energies and the result.
		/// </summary>
		public void SendToServer()
		{
			//Only save battle data if we have the expected playerSessionData (userId)
			if (SaveStateManager.Instance.PlayerSessionData.userId > -1)
			{
				Queue<BattleLog> battleActionsCopy = new Queue<BattleLog>(battleLog);
				JSONArray battleActions = new JSONArray();

				while (battleActionsCopy.Count > 0)
				{
					BattleLog log = battleActionsCopy.Dequeue();
					// Entries with no product, such as crying turns, are left out of the server
					// payload.
					if (log.product == null) continue;

					JSONObject jsonLog = new JSONObject();
					jsonLog["type"] = log.logType;
					// Only the text after the last underscore is sent, so an ID such as "emoji_12"
					// gives "12".
					string[] productIdSplit = log.product.ID.Split('_');
					jsonLog["product_id"] = productIdSplit[productIdSplit.Length - 1];
					jsonLog["danio"] = log.finalValue;

					battleActions.Add(jsonLog);
				}

				// The level number is the part of the scene name after the first hyphen, so a
				// scene named "Level-3" gives 3. Without a hyphen, or with text that is not a
				// number, this throws.
				int levelNumber = int.Parse(SceneManager.GetActiveScene().name.Split('-')[1]);
				if (levelNumber == 0) // adjust tutorial
				{
					levelNumber = 4; 
				}

				ServerCommsManager.Instance.SaveBattle(
					SaveStateManager.Instance.PlayerSessionData.userId.ToString(),
					levelNumber.ToString(),
					int.Parse(monsterData.ID.Split('_')[1]).ToString(),
					battleActions.ToString(),
					battleTimer,
					players: playerCurrentEnergy,
					enemy: enemyCurrentEnergy,
					win: battleWon);
			}
			else
			{
				Debug.LogWarning("Can't send battle data to server because session data has not been retreived.");
			}
		}

		/// <summary>
		/// Writes a header line and then one comma-separated line per entry. Fields are not quoted,
		/// so a comma inside a name or effect shifts the columns.
		/// </summary>
		public void ExportToCVS()
		{
			StringBuilder sb = new StringBuilder();

			//Add header
			sb.Append("LogType,Character,Status,EmojiPlayed,EmojiValue,SpecialConditions,EmojiFinalValue,CurrentPower,WinProgress");
			sb.Append(Environment.NewLine);

			while (battleLog.Count > 0)
			{
				BattleLog log = battleLog.Dequeue();

				string logCsvLine = String.Format(
					"{0},{1},{2},{3},{4},{5},{6},{7},{8}",
					log.logType,
					log.characterName,
					log.characterStatus,
					log.product == null ? "None" : log.product.GetName(),
					log.product == null ? "--" : log.product.GetValue().ToString(),
					log.specialEffect,
					log.finalValue,
					log.characterEnergy,
					log.characterEnergyProgress);

				sb.Append(logCsvLine);
				sb.Append(Environment.NewLine);
			}

			CreateFile(sb.ToString());
		}

		/// <summary>
		/// In the editor, the file goes under the asset path in "-RepoIgnored/BattleLogs/". In a
		/// build, it goes under the persistent data path in "BattleLogs/". The folder and the file
		/// are created first if they are missing. The timestamp in the name only goes to the
		/// second.
		/// </summary>
		private void CreateFile(string data)
		{
			string path = "BattleLogs" + Path.DirectorySeparatorChar;
			string filename = "BattleLog_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

			if (Application.isEditor)
			{
				path = "-RepoIgnored" + Path.DirectorySeparatorChar + path;
			}

			UnityPath rootPath = Application.isEditor ? UnityPath.ASSET_PATH : UnityPath.PERSISTANT_DATA_PATH;

			if (!FileUtils.FolderExistsWithinPath(rootPath, path))
			{
				FileUtils.CreateFolderWithinPath(rootPath, path);
			}

			string pathToNewFile = path + filename;
			if (!FileUtils.FileExistsWithinPath(rootPath, pathToNewFile))
			{
				FileUtils.CreateFileWithinPath(rootPath, pathToNewFile);
			}

			FileUtils.WriteFileWithinPath(rootPath, pathToNewFile, data);
		}

		#region structs
		/// <summary>
		/// One logged move. finalValue is the value after any special rule, and
		/// characterEnergyProgress is the fraction of energy toward the character's goal.
		/// </summary>
		private struct BattleLog
		{
			public int logType;
			public string characterName;
			public string characterStatus;
			public ProductData product;
			public String specialEffect;
			public int finalValue;
			public int characterEnergy;
			public float characterEnergyProgress;
		};
		#endregion
	}
}
