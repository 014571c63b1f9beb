/*
 * Runs one battle as a coroutine loop in which the enemy moves first and the player second in each
 * round. The loop stops only when an outcome trigger ends it, or when Reset stops all coroutines.
 * Each move is put at the front of a history list, so index 0 is the latest move. Special win,
 * loss, run and modifier rules read these sequences. The player's choice comes from the selection
 * area's event through OnPlayerSelection, which sets the shared selection field while the
 * coroutine checks it every frame. Every move and outcome is reported to BattleLogger, and the
 * triggers hand the result to BattlePanel and PlayerDataManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Utils;
using Gallanix.LabSystem;

namespace Gallanix.BattleSystem
{
	public class BattleManager : MonoBehaviour
	{
		public Enemy enemy;
		public Player player;
		public BattlePanel battlePanel;
		public AudioClip cageFallsSFX;
		public AudioClip battleLostSFX;
		
		/// <summary>
		/// Newest first. An entry is added only when that side actually moves, so index 0 may be
		/// from an earlier round if the side skipped turns.
		/// </summary>
		private List<PlayerProductData> playerMoveHistory;
		private List<EnemyProductData> monsterMoveHistory;
		/// <summary>
		/// Holds the current move. The player-turn loop sets it to null and waits until
		/// OnPlayerSelection fills it.
		/// </summary>
		private ProductData selection;
		private int astonishmentBitsAward = 10;
		private int naughtyMonsterEnableBits = 10;

		/// <summary>
		/// Per-turn values for BattleLogger.Log. A value of -1 tells the logger to record the
		/// product's raw value.
		/// </summary>
		private string loggerSpecialEffect;
		private int loggerFinalVal;

		private bool playerLost;
		/// <summary>
		/// Makes sure the double-enable bonus is paid at most once per battle. Reset clears it.
		/// </summary>
		private bool naughtyMonsterEnableBitsAwarded;

		private MonsterData refMonsterData;

		private void Awake()
		{
			playerMoveHistory = new List<PlayerProductData>();
			monsterMoveHistory = new List<EnemyProductData>();
		}

		private void Start()
		{
			battlePanel.emojiSelectionArea.OnPlayerEmojiSelected.AddListener(OnPlayerSelection);
		}

		/// <summary>
		/// Reset runs first so that any earlier battle coroutine is stopped before the new one
		/// starts. The player's winning energy target comes from the monster's energy.
		/// </summary>
		public void StartBattle(MonsterData monsterData)
		{
			refMonsterData = monsterData;
			Reset();
			enemy.SetMonsterData(monsterData);
			player.energyToWin = monsterData.energy;
			StartCoroutine(BattleCoroutine(enemy));
			BattleLogger.Instance.StartBattle(monsterData);
		}

		public void Reset()
		{
			// Stopping the coroutine ends a running battle without any trigger, so the logger is
			// not told the outcome.
			StopAllCoroutines();
			battlePanel.ResetValues();
			player.ResetValues();
			enemy.ResetValues();
			playerMoveHistory.Clear();
			monsterMoveHistory.Clear();
			naughtyMonsterEnableBitsAwarded = false;
			playerLost = false;
		}

		public bool GetPlayerLost()
		{
			return playerLost;
		}

		private IEnumerator BattleCoroutine(Enemy enemyToBattle)
		{
			battlePanel.PlayPlayerAnimation("Idle", true);
			
			battlePanel.StartBattle(enemyToBattle.monsterData);
			yield return battlePanel.BattleIntroAnimationCoroutine();
			yield return new WaitForSeconds(0.5f);

			// The loop has no exit condition. Each outcome leaves it with yield break.
			while (true)
			{
				#region ENEMY TURN
				//CHECK FOR STATUS (ENEMY WAIT TURNS OR STATUS AMOUNTS + REMOVE ALL OTHER CONDITIONS)
				yield return CheckAndRemoveSpecialStatus(enemyToBattle);

				// If the enemy has any other status, it skips its move this round, but its
				// modifiers still advance.
				if (enemyToBattle.currentStatus == Character.Status.NORMAL)
				{
					loggerSpecialEffect = "None";
					loggerFinalVal = -1;

					//Enumy selects
					selection = enemyToBattle.GetNextProduct();
					battlePanel.playerSpeechBubble.ResetValues();

					// The enemy's current move becomes index 0, so the checks below refer to it.
					monsterMoveHistory.Insert(0, selection as EnemyProductData);
					battlePanel.SayEmoji(false, selection);

					//Clash animation and other
					if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT))
					{
						battlePanel.PlayEnemyAnimation("Error", true);
					}
					else
					{
						battlePanel.PlayEnemyAnimation("Attack", true);
					}
					enemy.CachedAudioSource.Play(enemy.attackSFX);
					yield return new WaitForSeconds(2.0f);

					//Enemy with basic ESPTIRAR never attacks + has enemy gain bits above a certain value
					if (CheckEnemyMoveCategory(0, EnemyProductData.Category.RUN))
					{
						BattleLogger.Instance.Log(enemy, selection, 0, "| Ran Away |");
						TriggerEnemyRanAway();
						yield break;
					}
					else if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT)) //Astonishment used by enemy gives player some bits
					{
						PlayerDataManager.Instance.CurrencyAmount += astonishmentBitsAward;
					}

					//Reduce player points or miss
					if (player.currentStatus != Character.Status.HIDDEN)
					{
						float prevEnergy = enemyToBattle.GetCurrentEnergy();
						enemyToBattle.AddEnergy(enemyToBattle.ApplyModifiersToValue(selection.GetValue()));
						battlePanel.enemyCharacterInfo.SetCharacterPower(enemyToBattle.GetEnergyProgress());

						// The Damage animation also plays when the energy did not change.
						if (enemyToBattle.GetCurrentEnergy() > prevEnergy)
						{
							battlePanel.PlayEnemyAnimation("Grow", true);
							enemy.CachedAudioSource.Play(enemy.earnPointSFX);
						}
						else
						{
							battlePanel.PlayEnemyAnimation("Damage", true);
						}
					}
					else
					{
						//Player evaded this move
						loggerSpecialEffect = "| Player Hidden |";
						loggerFinalVal = 0;
						yield return new WaitForSeconds(0.25f);
						battlePanel.enemySpeechBubble.SendEmojiHiddenOpponent(new Vector2(-950.0f, -550.0f));
						player.CachedAudioSource.Play(player.evadeSFX);
						yield return new WaitForSeconds(1.0f);
						battlePanel.enemySpeechBubble.ReturnEmoji();
					}

					//Log
					BattleLogger.Instance.Log(enemy, selection, loggerFinalVal, loggerSpecialEffect);

					// When the enemy fills its energy, a GOOD monster runs away and any other
					// monster makes the player lose.
					if (enemyToBattle.GetEnergyProgress() >= 1.0f)
					{
						if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD)
						{
							BattleLogger.Instance.Log(enemy, selection, 0, "| Ran Away |");
							TriggerEnemyRanAway(); //Enemy has ran away
						}
						else
						{
							TriggerBattleLost(); //Player has lost battle
						}
						
						yield break;
					}
				}
				
				selection = null;

				//ADVANCE ENEMY MOVE MODIFIERS
				enemyToBattle.AdvanceModifierTrack(1);
				#endregion
				
				#region PLAYER TURN

				//CHECK FOR STATUS (PLAYER WAIT TURNS OR STATUS AMOUNTS + REMOVE ALL OTHER CONDITIONS)
				yield return CheckAndRemoveSpecialStatus(player);

				//AVAILABLE TO HAVE A TURN
				if (player.currentStatus == Character.Status.NORMAL)
				{
					loggerSpecialEffect = "None";
					loggerFinalVal = -1;

					battlePanel.emojiSelectionArea.UpdateEmojiDisplay(PlayerDataManager.Instance.Products);
					battlePanel.emojiSelectionArea.EnableSelection();
					battlePanel.emojiSelectionArea.Show();
					selection = null;

					// Waits one frame at a time. Only OnPlayerSelection ends this wait.
					while (selection == null)
					{
						yield return null;
					}

					battlePanel.emojiSelectionArea.DisableSelection();

					battlePanel.enemySpeechBubble.ResetValues();

					//If it's not an infinite emoji, remove the selected one
					if (!ProductManager.Instance.IsProductInfiniteInLevel(selection))
					{
						PlayerDataManager.Instance.RemoveProduct(selection, 1);
					}

					// Assign and show Emoji
					battlePanel.SayEmoji(true, selection);
					// The player's move becomes index 0, so the sequence checks below include the
					// current move.
					playerMoveHistory.Insert(0, selection as PlayerProductData);
					battlePanel.PlayPlayerAnimation("Attack", true);
					player.CachedAudioSource.Play(player.attackSFX);
					yield return new WaitForSeconds(0.5f);
					battlePanel.emojiSelectionArea.Hide();
					yield return new WaitForSeconds(1.5f);

					//ESPTIRAR player move doesn't attack + runs away!
					if (CheckPlayerMoveCategory(0, PlayerProductData.Category.RUN))
					{
						BattleLogger.Instance.Log(player, selection, 0, "| Ran Away |");
						TriggerPlayerRanAway();
						yield break;
					}
					else if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(2, PlayerProductData.Category.ENABLE))
					{
						BattleLogger.Instance.Log(player, selection, -1, "| Special Win Condition: GoodMonster+Enablex3 |");
						TriggerBattleWon();
						yield break;
					}
					else if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD && enemyToBattle.monsterData.level <= 2 && CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) && CheckPlayerMoveCategory(1, PlayerProductData.Category.CRY))
					{
						BattleLogger.Instance.Log(player, selection, -1, "| Special Lose Condition: MonsterLvl1or2+Cry+Cry |");
						TriggerBattleLost();
						yield break;
					}

					if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD)
					{
						// Against a GOOD monster, these four categories are multiplied to 0.
						// VERBAL_ATTACK is replaced with -20, and ENABLE is replaced with 35.
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PARALYZE) || CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) || CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) || CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE))
						{
							loggerFinalVal = 0;
							loggerSpecialEffect = "| GoodMonster + [Paralyze|Cry|Help|Assert] -> 0 |";
							player.AddModifier(new Modifier("GoodMnstrToZero", Modifier.ModifierType.Multiply, 0.0f));
						}

						//Special event for player move against good monster
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
						{
							loggerFinalVal = -20;
							loggerSpecialEffect = "| GoodMonster + VerbalAtk -> -20 |";
							player.AddModifier(new Modifier("GoodMnstrVerbal", Modifier.ModifierType.Substitute, -20.0f));
						}

						//Special event for player move against good monster
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE))
						{
							loggerFinalVal = 35;
							loggerSpecialEffect = "| GoodMonster + Enable -> 35 |";
							player.AddModifier(new Modifier("GoodMnstrEnable", Modifier.ModifierType.Substitute, 35.0f));
						}
					}
					else
					{
						// Effects are added to this text, so several labels can appear in one log
						// entry. If nothing is added, an empty string is logged instead of "None".
						loggerSpecialEffect = string.Empty;

						//Special event for player move against naughty monster
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
						{
							// The multiplier rises with monster level: 0.6 at level 1, 1.0 at
							// level 3 and 1.4 at level 5.
							loggerSpecialEffect += "| Physical+MonsterLvl" + enemyToBattle.monsterData.level + " -> Mult:" + (0.6f + 0.2f * (enemyToBattle.monsterData.level - 1)) + " |";
							player.AddModifier(new Modifier("PhyAtkLvl", Modifier.ModifierType.Multiply, 0.6f + 0.2f * (enemyToBattle.monsterData.level - 1)));
						}
						else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
						{
							// The multiplier is the mirror of the physical one: level 1 gives 1.4,
							// level 3 gives 1.0, level 5 gives 0.6.
							loggerSpecialEffect += "| Verbal+MonsterLvl" + enemyToBattle.monsterData.level + " -> Mult:" + (0.6f + 0.2f * (5 - enemyToBattle.monsterData.level)) + " |";
							player.AddModifier(new Modifier("VrbAtkLvl", Modifier.ModifierType.Multiply, 0.6f + 0.2f * (5 - enemyToBattle.monsterData.level)));
						}

						//Card special interactions to null
						if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
						{
							loggerSpecialEffect += "| Astonishment+PhysAtk -> 0 |";
							player.AddModifier(new Modifier("AstonishmentPhysAtk", Modifier.ModifierType.Multiply, 0.0f));
						}
						if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK))
						{
							loggerSpecialEffect += "| Astonishment+VerbalAtk -> 0 |";
							player.AddModifier(new Modifier("AstonishmentVerbalAtk", Modifier.ModifierType.Multiply, 0.0f));
						}
						if (CheckEnemyMoveCategory(0, EnemyProductData.Category.ASTONISHMENT) && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE))
						{
							loggerSpecialEffect += "| Astonishment+Enable -> Positive |";
							player.AddModifier(new Modifier("AstonishmentEnable", Modifier.ModifierType.Multiply, -1.0f));
						}
					}

					// The logged value is the selection's value after the modifiers added above
					// are applied. The same call is made again to change the energy.
					loggerFinalVal = (int)player.ApplyModifiersToValue(selection.GetValue());

					float previousEnergy = player.GetCurrentEnergy();

					// Add/remove energy stat
					player.AddEnergy(player.ApplyModifiersToValue(selection.GetValue()));

					// Animate the UI (changed order for final animations)
					if (player.GetCurrentEnergy() > previousEnergy)
					{
						battlePanel.PlayPlayerAnimation("Grow", true);
						player.CachedAudioSource.Play(player.earnPointSFX);
					}
					else if (!CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY))
					{
						battlePanel.PlayPlayerAnimation("Damage", true);
					}

					battlePanel.playerCharacterInfo.SetCharacterPower(player.GetEnergyProgress());

					//APPLY RELEVANT CONDITIONS IF THIS IS A NOT A GOOD MONSTER
					if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD)
					{
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY))
						{
							// CRYING for 1 turn is not removed by the next status check, because
							// its remaining turns are above 0. The player therefore spends at
							// least their next turn in the crying branch.
							player.ApplyStatus(Character.Status.CRYING, 1);
							player.CachedAudioSource.Play(player.crySFX);
						}
						else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.HIDE))
						{
							// HIDDEN with 0 turns protects against the next enemy move, which
							// checks for HIDDEN. It is then removed by the status check at the
							// start of the player's following turn.
							player.ApplyStatus(Character.Status.HIDDEN, 0);
						}

						// Hold pause to see the animations
						yield return new WaitForSeconds(1.0f);
					}

					//GIVE PLAYER 10 BITS IF THIS IS THEIR FIRST TIME PLAYING AGAINST A NAUGHTY MONSTER ONLY FIRST TWO ENEMY MOVES ARE ENABLE
					if (enemyToBattle.monsterData.type != MonsterData.MonsterType.GOOD && !naughtyMonsterEnableBitsAwarded && CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ENABLE))
					{
						naughtyMonsterEnableBitsAwarded = true;
						PlayerDataManager.Instance.CurrencyAmount += naughtyMonsterEnableBits;
					}

					//Log
					BattleLogger.Instance.Log(player, selection, loggerFinalVal, loggerSpecialEffect);

					//Did player win by adding energy?
					if (player.GetEnergyProgress() >= 1.0f)
					{
						TriggerBattleWon();
						yield break;
					}
					else if (enemyToBattle.monsterData.type == MonsterData.MonsterType.GOOD) //These are special rules!
					{
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.RUN);
						}
						else if (CheckPlayerMoveCategory(0, PlayerProductData.Category.VERBAL_ATTACK) && CheckPlayerMoveCategory(1, PlayerProductData.Category.VERBAL_ATTACK))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.RUN);
						}
					}
					else //Regular rules for non good monsters
					{
						//Assertive and Physical attack causes Astonishment+no damage
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.PHYSICAL_ATTACK))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);
						}

						//Assertive and Assertive move causes Astonishment+no damage
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASSERTIVE))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);
						}

						//two consecutives Help moves results in Astonishment and no damage.
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASK_FOR_HELP))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);
						}

						//Help followed by Assertive in sequence results in Astonishment and no damage.
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASK_FOR_HELP) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASSERTIVE))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);
						}

						//Assertive followed by Help in sequence results in Astonishment and no damage.
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE) && CheckPlayerMoveCategory(1, PlayerProductData.Category.ASK_FOR_HELP))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.ASTONISHMENT);
						}

						//If the player plays three consecutive Attacks, this will cause the Monster to use their ESCAPE emoji
						//This emoji is only used in this case.
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.PHYSICAL_ATTACK) && CheckPlayerMoveCategory(1, PlayerProductData.Category.PHYSICAL_ATTACK) && CheckPlayerMoveCategory(2, PlayerProductData.Category.PHYSICAL_ATTACK))
						{
							enemyToBattle.ForceNextMove(SpecialEmoji.RUN);
						}

						//Assertive against level 4 and level 5 monsters causes a movement upgrade
						if (enemyToBattle.monsterData.level >= 4 && CheckPlayerMoveCategory(0, PlayerProductData.Category.ASSERTIVE))
						{
							enemyToBattle.UpgradeNextMove(2);
						}

						// Play use on Capacitar, Cry or Paralyze: +2 to monster's next power
						if (CheckPlayerMoveCategory(0, PlayerProductData.Category.ENABLE) || CheckPlayerMoveCategory(0, PlayerProductData.Category.CRY) || CheckPlayerMoveCategory(0, PlayerProductData.Category.PARALYZE))
						{
							enemyToBattle.UpgradeNextMove(2);
						}
					}
				}
				else if (player.currentStatus == Character.Status.CRYING)
				{
					// The entry is logged with a null product and an explicit 0. The server
					// payload skips it, and the CSV shows "None".
					if(player.currentStatusRemainingTurns > 0)
					{
						BattleLogger.Instance.Log(player, null, 0, "Crying");
						player.CryingShakeEffect();
						player.AdvanceStatusTrack(1);

						player.CachedAudioSource.Play(player.crySFX);
					}

					yield return new WaitForSeconds(2.0f);
					battlePanel.enemySpeechBubble.ResetValues();
				}

				selection = null;

				// ADVANCE PLAYER MODIFIERS
				player.AdvanceModifierTrack(1);
				#endregion
				
				// Waits one frame between rounds.
				yield return null;
			}
		}

		/// <summary>
		/// Removes a status other than NORMAL only when its remaining turns have reached 0 or less,
		/// and then pauses for 2 seconds. Otherwise it finishes without waiting.
		/// </summary>
		private IEnumerator CheckAndRemoveSpecialStatus(Character character)
		{
			if (character.currentStatus != Character.Status.NORMAL && character.currentStatusRemainingTurns <= 0)
			{
				character.RemoveCurrentStatus();
				yield return new WaitForSeconds(2.0f);
			}
		}

		/// <summary>
		/// Registered in Start on the selection area's event. A value set while no player turn is
		/// waiting is cleared when the loop next sets selection to null.
		/// </summary>
		public void OnPlayerSelection(ProductData productData)
		{
			selection = productData;
		}

		/// <summary>
		/// Index 0 is the latest move. An index past the end returns false, so the sequence rules
		/// cannot fire before enough moves exist.
		/// </summary>
		private bool CheckPlayerMoveCategory(int moveIndex, PlayerProductData.Category category)
		{
			if (moveIndex > (playerMoveHistory.Count - 1))
			{
				return false;
			}

			return playerMoveHistory[moveIndex].category == category;
		}

		private bool CheckEnemyMoveCategory(int moveIndex, EnemyProductData.Category category)
		{
			if (moveIndex > (monsterMoveHistory.Count - 1))
			{
				return false;
			}

			return monsterMoveHistory[moveIndex].category == category;
		}

		#region TRIGGERS
		/// <summary>
		/// Tells the logger the battle was won and adds the monster to the player's captured
		/// monsters. A GOOD monster plays Grow while any other monster plays Death.
		/// </summary>
		private void TriggerBattleWon()
		{
			BattleLogger.Instance.EndBattle(true);

			if (refMonsterData.type == MonsterData.MonsterType.GOOD)
			{
				battlePanel.PlayEnemyAnimation("Grow", false, true);
			}
			else
			{
				battlePanel.PlayEnemyAnimation("Death");
			}

			battlePanel.PlayPlayerAnimation("Grow", true);
			battlePanel.StartBattleWon(refMonsterData);
			PlayerDataManager.Instance.AddCapturedMonster(refMonsterData);
		}

		/// <summary>
		/// Sets the flag that GetPlayerLost reports.
		/// </summary>
		private void TriggerBattleLost()
		{
			BattleLogger.Instance.EndBattle(false);
			battlePanel.StartBattleLost();
			battlePanel.PlayPlayerAnimation("Death", true);
			playerLost = true;
		}

		/// <summary>
		/// Running away is reported to the logger as a battle not won.
		/// </summary>
		private void TriggerPlayerRanAway()
		{
			BattleLogger.Instance.EndBattle(false);
			battlePanel.StartRanAway(true);
		}

		/// <summary>
		/// Also reported as not won. A fleeing GOOD monster plays the Death animation before the
		/// ran-away screen.
		/// </summary>
		private void TriggerEnemyRanAway()
		{
			BattleLogger.Instance.EndBattle(false);
			
			if (refMonsterData.type == MonsterData.MonsterType.GOOD)
			{
				battlePanel.PlayEnemyAnimation("Death");
			}

			battlePanel.StartRanAway(false);
		}
		#endregion
	}
}
