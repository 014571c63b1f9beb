/*
 * Runs the platforming side of the game: player movement and landing, the tongue attack, monsters
 * breaking into ingredient bubbles, bubble pickup, coins and drawings, checkpoints, chunk
 * teleports, enemy spawners that start battles, path-following actors and small animated props.
 * `Box` lays out colliders, `MakePlayer` builds a fully wired player, and `Level` builds a
 * three-chunk level. The engine is advanced with `EngineHost`, and input is faked with
 * `SetAxis`/`SetButton`. Trigger callbacks are fired directly through `SendMessage`, with no
 * physics overlap needed. Timings in the assertions follow from the durations each helper
 * configures.
 */
using System.Collections.Generic;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.PlatformSystem;
using Gallanix.ServerComms;
using TelneRen.Gameplay;
using TelneRen.Pooling;
using TelneRen.Spine;
using TelneRen.UserInput;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Player = Gallanix.PlatformSystem.Player;

namespace Gallanix.Tests
{
    public class PlatformTests : ServerTest
    {
        /// <summary>
        /// Creates a lone box collider, optionally parented, on the named layer and tag. The
        /// position is set after parenting, so `center` is always in world space.
        /// </summary>
        private static BoxCollider Box(Vector3 center, Vector3 size, string layer = "Default", string tag = "Untagged", Transform parent = null)
        {
            var box = new GameObject("Box").AddComponent<BoxCollider>();
            box.transform.SetParent(parent, false);
            box.transform.position = center;
            box.size = size;
            box.gameObject.layer = LayerMask.NameToLayer(layer);
            box.tag = tag;
            return box;
        }

        /// <summary>
        /// Builds the player with the movement, audio, animation and tongue setup its code reads. A
        /// `StackedControllers` object is created in the scene before the player is made.
        /// </summary>
        private static Player MakePlayer(Vector3 at)
        {
            new GameObject("Controllers").AddComponent<StackedControllers>();
            return Make<Player>(p =>
            {
                p.tag = "Player";
                p.gameObject.layer = LayerMask.NameToLayer("Player");
                p.transform.position = at;
                (p.moveSpeed, p.acceleration, p.jumpSpeed, p.gravity, p.terminalVelocity) = (8f, 10f, 14f, 20f, 20f);
                (p.jumpSFX, p.landFX, p.walkSFX) = (Clip("jump", 0.5f), Clip("land", 0.5f), Clip("walk", 0.5f));
                p.gameObject.AddComponent<SpineAvatar>().skin = ScriptableObject.CreateInstance<AvatarSkin>();
                Animations(p.transform, "Run", "Idle", "Land", "Wake Up", "Fall", "Jump");
                p.weapon = Child<TongueWeapon>(p.transform);
                p.weapon.weaponRotationHolder = new GameObject("Holder");
                p.weapon.tongue = new GameObject("Tongue");
                (p.weapon.attackRate, p.weapon.maxDistance) = (1f, 4f);
            }, null, typeof(CharacterController), typeof(AudioSource));
        }

        /// <summary>
        /// Name of the animation currently played by the component's Spine player.
        /// </summary>
        private static string Animation(Component c) => c.GetComponentInChildren<SpineAnimationPlayer>().currentAnimationName;

        [Fact]
        public void PlayerRunsJumpsOnceFallsAndLandsThroughOneWayPlatforms()
        {
            // The ground is 1 thick at y = 0, so its top is at 0.5. The one-way ledge tops out at
            // 4.5, and the player rests 1 above any surface it stands on.
            Box(Vector3.zero, new Vector3(40f, 1f, 2f));
            BoxCollider ledge = Box(new Vector3(6f, 4f, 0f), new Vector3(4f, 1f, 2f), "OneWayPlatform");
            Player player = MakePlayer(new Vector3(0f, 3f, 0f));
            AudioSource audio = player.CachedAudioSource;
            // Dropped from y = 3, the player is falling at 0.2 s. By 1.2 s it has landed at y =
            // 1.5, playing the "Land" animation and its land clip.
            EngineHost.Run(0.2f);
            Assert.Equal("Fall", Animation(player));
            EngineHost.Run(1f);
            Assert.Equal(1.5f, player.transform.position.y, 3);
            Assert.Equal(("Land", "land", true), (Animation(player), audio.clip.name, audio.isPlaying));
            EngineHost.Run(1.2f);
            Assert.Equal("Idle", Animation(player));

            // Holding right for 1.2 s carries the player 4–6 units. Facing right shows as y
            // rotation 0 with `xSpeed` 1, and the walk clip loops.
            EngineHost.SetAxis("Horizontal", 1f);
            EngineHost.Run(1.2f);
            Assert.InRange(player.transform.position.x, 4f, 6f);
            Assert.Equal((1f, 0f), (player.xSpeed, player.transform.eulerAngles.y));
            Assert.Equal(("Run", "walk", true), (Animation(player), audio.clip.name, audio.isPlaying));
            EngineHost.SetAxis("Horizontal", 0f);
            EngineHost.Run(0.5f);

            // A single frame of the jump button is enough to switch to the jump animation and
            // clip.
            EngineHost.SetButton("Jump", true);
            EngineHost.Step(1f / 60f);
            Assert.Equal(("Jump", "jump"), (Animation(player), audio.clip.name));
            EngineHost.SetButton("Jump", false);
            EngineHost.Run(0.3f);
            // One frame of right input in mid-air sets `xSpeed` to 1.3.
            EngineHost.SetAxis("Horizontal", 1f);
            EngineHost.Step(1f / 60f);
            Assert.Equal(1.3f, player.xSpeed);
            EngineHost.SetAxis("Horizontal", 0f);
            // Jump is held for 90 frames (1.5 s) while the peak is tracked. The player must rise
            // through the one-way ledge from below, peak no higher than 7 without jumping again,
            // and settle on the ledge at 4.5 + 1 = 5.5.
            EngineHost.SetButton("Jump", true);
            float peak = 0f;
            for (int i = 0; i < 90; i++)
            {
                EngineHost.Step(1f / 60f);
                peak = Mathf.Max(peak, player.transform.position.y);
            }
            Assert.InRange(peak, ledge.bounds.max.y + 1f, 7f);
            Assert.Equal(ledge.bounds.max.y + 1f, player.transform.position.y, 3);

            // Moving left turns the player to face 180°.
            EngineHost.SetAxis("Horizontal", -1f);
            EngineHost.Run(0.3f);
            Assert.Equal(180f, player.transform.eulerAngles.y, 3);

            // Two boxes under x = -40 have tops at -4.5 and -9.5. `WakeUp` places the player 1
            // above the nearer one, at y = -3.5.
            Box(new Vector3(-40f, -10f, 0f), new Vector3(4f, 1f, 2f));
            Box(new Vector3(-40f, -5f, 0f), new Vector3(4f, 1f, 2f));
            player.transform.position = new Vector3(-40f, 0f, 0f);
            player.WakeUp();
            Assert.Equal(new Vector3(-40f, -3.5f, 0f), player.transform.position);
        }

        [Fact]
        public void TongueAttacksTheNearestTargetWithACooldown()
        {
            Player player = MakePlayer(Vector3.zero);
            TongueWeapon tongue = player.weapon;
            var trigger = Child<TongueWeaponTrigger>(tongue.transform);
            EngineHost.Step(0.01f);
            // The enemy sits 5 units to the right, and the bubble 3 units up is the nearest
            // target. The untagged box is also entered, but it must not become a target.
            BoxCollider far = Box(new Vector3(5f, 0f, 0f), Vector3.one, tag: "Enemy"), near = Box(new Vector3(0f, 3f, 0f), Vector3.one, tag: "IngredientBubble");
            trigger.SendMessage("OnTriggerEnter", far);
            trigger.SendMessage("OnTriggerEnter", near);
            trigger.SendMessage("OnTriggerEnter", Box(Vector3.one, Vector3.one));
            EngineHost.Step(0.01f);

            // The first attack aims the holder straight up at the bubble, extends the tongue and
            // has it fully retracted again about 0.4 s later.
            EngineHost.SetButton("Fire1", true);
            EngineHost.Run(0.05f);
            Near(Vector3.up, tongue.weaponRotationHolder.transform.forward);
            Assert.True(tongue.tongue.transform.localScale.x > 0f);
            EngineHost.Run(0.35f);
            Assert.Equal(0f, tongue.tongue.transform.localScale.x);

            // Once the bubble leaves, an attack 0.46 s after the first one does nothing, because
            // it is inside the 1 s `attackRate`. After 0.7 s more (about 1.16 s in total) the next
            // attack aims right at the enemy.
            EngineHost.SetButton("Fire1", false);
            trigger.SendMessage("OnTriggerExit", near);
            EngineHost.Step(0.01f);
            player.SendMessage("Attack");
            EngineHost.Run(0.05f);
            Assert.Equal(0f, tongue.tongue.transform.localScale.x);
            EngineHost.Run(0.7f);
            player.SendMessage("Attack");
            EngineHost.Run(0.05f);
            Near(Vector3.right, tongue.weaponRotationHolder.transform.forward);
        }

        private static IngredientData Ingredient(string id) => IngredientManager.Instance.GetIngredientFromID(id, true);
        private static IngredientBubble[] Bubbles() => Object.FindObjectsOfType<IngredientBubble>();

        /// <summary>
        /// Makes a component prefab carrying a `PooledObject` and deactivates it, so only pooled
        /// copies ever become active. The pooled handle is returned for the fields that expect one.
        /// </summary>
        private static PooledObject Prefab<T>(System.Action<T> setup = null, params System.Type[] extra) where T : Component
        {
            T prefab = Make(setup, null, extra.Append(typeof(PooledObject)).ToArray());
            prefab.gameObject.SetActive(false);
            return prefab.GetComponent<PooledObject>();
        }

        /// <summary>A spawner of bubbles that despawn after 4 s, with the top bar and camera a level has.</summary>
        private static IngredientBubbleSpawner BubbleSpawner()
        {
            // Collected ingredient icons fly to the object tagged "TopBar", and its mixer button
            // is placed at (300, 40) in that panel. The main camera is needed alongside it.
            new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
            var topBar = Make<TopBarPanel>(t =>
            {
                t.tag = "TopBar";
                t.mixerButton = Child<Button>(t.transform);
                t.mixerButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(300f, 40f);
                t.pauseButton = Child<Button>(t.transform);
            }, null, typeof(RectTransform));
            // Both despawn times are 4, so every bubble made here disappears exactly 4 s after
            // spawning.
            PooledObject bubble = Prefab<IngredientBubble>(b =>
            {
                (b.minDespawnTime, b.maxDespawnTime, b.amplitudeMaxX, b.angleSpeedMaxX) = (4f, 4f, 2f, 90f);
                b.ingredientSpriteRenderer = Child<SpriteRenderer>(b.transform);
                b.bubbleSpriteRenderer = Child<SpriteRenderer>(b.transform);
                b.bubblePopEffect = Prefab<Transform>();
                b.bubblePopAudioClip = Clip("pop", 0.2f);
                // The pop effect and the collected icon are pooled prefabs too. The icon gets a
                // `RectTransform` and an `Image` so it can live under the top bar.
                b.collectedIngredientPObj = Prefab<CollectedIngredient>(null, typeof(RectTransform), typeof(Image));
            }, typeof(Rigidbody));
            return Make<IngredientBubbleSpawner>(s => (s.ingredientBubble, s.angleSpread, s.initialExplosionForce, s.ingredientGeneralYSpeed) = (bubble, 90f, 100f, 1f));
        }

        [Fact]
        public void MonstersPlayTheirHitThenBreakDropBubblesAndHide()
        {
            // Runs in "Level-2", whose setting governs the drops of a monster with an empty
            // ingredient pool at the end of this fact.
            SceneManager.LoadScene("Level-2");
            IngredientBubbleSpawner spawner = BubbleSpawner();
            AudioClip hit = Clip("hit", 1f);
            EmotionMonster Monster(bool oneOfEach, params string[] pool) => Make<EmotionMonster>(m =>
            {
                // A maximum health of 2 against a damager of 1 means the first hit only plays the
                // hit clip and the second one kills.
                m.GetComponent<Killable>().maxHealth = 2;
                m.animationTarget = Animations(m.transform, "Idle", "Break");
                m.ingredientPool = pool.Select(Ingredient).ToList();
                (m.spawnMinCount, m.spawnMaxCount, m.forceOneOfEachSpawn, m.ingredientSpawner, m.hitClip, m.deathClip) = (2, 4, oneOfEach, spawner, hit, hit);
            }, null, typeof(BoxCollider));
            var damager = Make<Damager>(d => d.damage = 1);
            EngineHost.Step(0.01f);
            // Sprite names of all live bubbles, sorted, so that drops can be compared as sets.
            string[] Drops() => Bubbles().Select(b => b.ingredientSpriteRenderer.sprite.name).OrderBy(n => n).ToArray();

            EmotionMonster monster = Monster(false, "ingredient_5");
            EngineHost.Step(0.01f);
            damager.SendMessage("OnTriggerEnter", monster.GetComponent<BoxCollider>());
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == hit && s.isPlaying);
            Assert.Empty(Bubbles());
            damager.SendMessage("OnTriggerEnter", monster.GetComponent<BoxCollider>());
            // The killing hit plays "Break", releases 2–4 bubbles drawn only from the
            // single-ingredient pool, and deactivates the monster within 0.7 s.
            Assert.True(monster.killed);
            Assert.Equal("Break", monster.animationTarget.currentAnimationName);
            Assert.InRange(Bubbles().Length, 2, 4);
            Assert.All(Drops(), name => Assert.Equal("lemon", name));
            EngineHost.Run(0.7f);
            Assert.False(monster.gameObject.activeSelf);

            // `forceOneOfEachSpawn` with three ingredients yields exactly one bubble of each.
            // Lemon bubbles from the earlier kill are still inside their 4 s life, so they are
            // filtered out.
            Monster(true, "ingredient_1", "ingredient_2", "ingredient_3").SpawnIngredients();
            Assert.Equal(new[] { "pepper", "salt", "sugar" }, Drops().Where(n => n != "lemon"));
            // Running 5 s clears every earlier bubble. A monster with an empty pool in "Level-2"
            // then drops only sugar, pepper or honey.
            EngineHost.Run(5f);
            Monster(false).SpawnIngredients();
            Assert.All(Drops(), name => Assert.Contains(name, new[] { "sugar", "pepper", "honey" }));
        }

        [Fact]
        public void BubblesDriftBlinkDespawnAndPopIntoTheInventory()
        {
            IngredientBubbleSpawner spawner = BubbleSpawner();
            // The player and its tongue box sit 50 units away, so nothing is collected by accident
            // while the first bubble drifts.
            Player player = MakePlayer(new Vector3(50f, 0f, 0f));
            var tongue = Box(new Vector3(50f, 0f, 0f), Vector3.one, tag: "Tongue", parent: player.transform);
            var sugar = new List<IngredientData> { Ingredient("ingredient_1") };
            EngineHost.Step(0.01f);

            spawner.SpawnIngredientsRandom(1, sugar);
            IngredientBubble bubble = Bubbles().Single();
            // Timeline for the 4 s bubble: it has drifted after 1 s. During the next 100 frames
            // (about 1.67 s) its sprite must blink through both enabled states. After 1.4 s more
            // (about 4.07 s in all) it has despawned.
            EngineHost.Run(1f);
            Assert.True(Vector3.Distance(spawner.transform.position, bubble.transform.position) > 0.5f);
            Assert.True(bubble.bubbleSpriteRenderer.enabled);
            var seen = new HashSet<bool>();
            for (int i = 0; i < 100; i++)
            {
                EngineHost.Step(1f / 60f);
                seen.Add(bubble.bubbleSpriteRenderer.enabled);
            }
            Assert.Equal(2, seen.Count);
            EngineHost.Run(1.4f);
            Assert.False(bubble.gameObject.activeSelf);

            // The player's own collider and a box tagged "Tongue" can both collect a bubble. Each
            // pickup hides the bubble, sends an icon to the top bar that is gone within 1.2 s, and
            // adds one sugar, for 2 in total.
            foreach (Collider collector in new Collider[] { player.CachedCollider, tongue })
            {
                spawner.SpawnIngredientsRandom(1, sugar);
                bubble = Bubbles().Single();
                EngineHost.Run(0.6f);
                bubble.SendMessage("OnTriggerEnter", collector);
                Assert.False(bubble.gameObject.activeSelf);
                var icon = Object.FindObjectOfType<CollectedIngredient>();
                Assert.Equal("TopBar", icon.transform.parent.tag);
                EngineHost.Run(1.2f);
                Assert.False(icon.gameObject.activeSelf);
            }
            Assert.Equal(2, PlayerDataManager.Instance.GetIngredientCount(sugar[0]));
        }

        [Fact]
        public void CoinsAndDrawingsAreCollected()
        {
            StartServer();
            SceneManager.LoadScene("Level-2");
            Player player = MakePlayer(Vector3.zero);
            // User id 1 routes local saves to the `.1` key.
            SaveStateManager.Instance.PlayerSessionData.userId = 1;
            T Collectible<T>(System.Action<T> setup = null) where T : Component =>
                Make<T>(c => { Child<SpriteRenderer>(c.transform); setup?.Invoke(c); });
            // Collecting a worth-5 coin adds 5 to the currency and deactivates the coin with its
            // sprite renderer disabled.
            var coin = Collectible<Coin>(c => (c.value, c.collectedClip) = (5, Clip("coin", 0.2f)));
            coin.SendMessage("OnTriggerEnter", player.CachedCollider);
            Assert.Equal(5, PlayerDataManager.Instance.CurrencyAmount);
            Assert.False(coin.gameObject.activeSelf);
            Assert.False(coin.GetComponentInChildren<SpriteRenderer>(true).enabled);

            var drawings = Make<Drawing>(d => (d.startsHidden, d.levelDrawings) = (true, Enumerable.Range(0, 3).Select(i => Child<Image>(d.transform).gameObject).ToArray()));
            EngineHost.Step(0.01f);
            // Picking up a drawing in "Level-2" sets the third flag of the level-picture string.
            // That gives "001", shows the third drawing, and is saved locally.
            Collectible<DrawingCollectible>().SendMessage("OnTriggerEnter", player.CachedCollider);
            Assert.Equal("001", SaveStateManager.Instance.PlayerSessionData.levelPicturesEnabled);
            Assert.Equal(new[] { false, false, true }, drawings.levelDrawings.Select(d => d.activeSelf));
            Assert.Contains("\"levelPicturesEnabled\":\"001\"", PlayerPrefs.GetString("gallanix.savestate.1"));

            // With the server connected, a drawing in "Level-0" sets the first flag ("101"). The
            // test waits for that save on the server and checks that the session's `lastSaveTime`
            // matches the server's.
            Assert.True(Connect());
            SceneManager.LoadScene("Level-0");
            Collectible<DrawingCollectible>().SendMessage("OnTriggerEnter", MakePlayer(Vector3.zero).CachedCollider);
            SessionArgs session = ServerSession(s => s.ServerSave.Contains("\"levelPicturesEnabled\":\"101\""));
            Assert.Equal(session.LastServerSaveTime, SaveStateManager.Instance.PlayerSessionData.lastSaveTime);
        }

        /// <summary>Three chunks 100 apart, each with ground and an entrance, under the tagged level manager.</summary>
        private static LevelChunksManager Level(Player player, params CheckPoint[] checkpoints)
        {
            // The tag lets other components find this manager. Each chunk's ground top is at y =
            // 0.5, and its entrance is at (100·i, 2).
            var manager = Make<LevelChunksManager>(m =>
            {
                m.tag = "LevelManager";
                m.player = player.transform;
                m.levelChunks = Enumerable.Range(0, 3).Select(i =>
                {
                    var chunk = new GameObject("Chunk" + i).AddComponent<LevelChunk>();
                    Box(new Vector3(100f * i, 0f, 0f), new Vector3(40f, 1f, 2f), parent: chunk.transform);
                    chunk.entrance = new GameObject("Entrance").transform;
                    chunk.entrance.SetParent(chunk.transform);
                    chunk.entrance.position = new Vector3(100f * i, 2f, 0f);
                    return chunk;
                }).ToList();
            });
            // The checkpoint list lives on the same object as the chunk manager.
            manager.gameObject.AddComponent<CheckPointsManager>().checkpoints = checkpoints;
            return manager;
        }

        [Fact]
        public void ACheckpointIsSavedAndTheLevelRestartsAtIt()
        {
            SceneManager.LoadScene("Level-1");
            // Checkpoint id 7 sits in chunk 2's span, at x = 205.
            CheckPoint Checkpoint() => Make<CheckPoint>(c => (c.id, c.transform.position) = (7, new Vector3(205f, 1f, 0f)));
            CheckPoint checkpoint = Checkpoint();
            Player player = MakePlayer(new Vector3(0f, 30f, 0f));
            LevelChunksManager level = Level(player, checkpoint);
            // The player starts high at y = 30 so that it falls onto chunk 0 during the first 0.5
            // s.
            EngineHost.Run(0.5f);
            Assert.Equal(0, level.CurrentChunk);
            level.MovePlayerToChunk(2);
            EngineHost.Run(0.3f);
            checkpoint.SendMessage("OnTriggerEnter", player.CachedCollider);
            // Checkpoints are stored per scene name, together with the chunk index and the
            // checkpoint id.
            SaveStateManager.CheckpointInfo saved = SaveStateManager.Instance.PlayerSessionData.checkPointDict["Level-1"];
            Assert.Equal(("Level-1", 2, 7), (saved.sceneName, saved.chunkIndex, saved.checkPointId));

            // Reloading the scene with a fresh level restores the save. Only chunk 2 is active,
            // and the player appears near (205, 7).
            SceneManager.LoadScene("Level-1");
            player = MakePlayer(Vector3.zero);
            level = Level(player, Checkpoint());
            EngineHost.Step(0.01f);
            Assert.Equal(new[] { false, false, true }, level.levelChunks.Select(c => c.gameObject.activeSelf));
            Near(new Vector3(205f, 7f, 0f), player.transform.position);
        }

        [Fact]
        public void TriggersSendThePlayerThroughACupAndAwardTheTutorialsIngredients()
        {
            Player player = MakePlayer(new Vector3(0f, 1.5f, 0f));
            LevelChunksManager level = Level(player);
            var camera = Make<GameCamera>(c =>
            {
                (c.tag, c.target, c.followSpeed) = ("MainCamera", player.transform, 5f);
                var fade = c.gameObject.AddComponent<FadeTransition>();
                (fade.transitionId, fade.transitionMaterial, fade.transitionInDuration, fade.transitionOutDuration) = ("FADE", new Material(Shader.Find("Fade")), 0.5f, 0.5f);
                c.cameraTransition = fade;
            }, null, typeof(Camera));
            var cup = Make<CupTransporter>(c => c.chunks = new List<LevelChunk> { level.levelChunks[1] });
            Collider cupCollider = Box(Vector3.zero, Vector3.one, tag: "Cup", parent: cup.transform);
            EngineHost.Run(0.5f);

            player.SendMessage("OnTriggerEnter", cupCollider);
            EngineHost.Run(0.2f);
            Assert.True(camera.IsTransitioning());
            Assert.Equal(0, level.CurrentChunk);
            EngineHost.Run(1f);
            Assert.False(camera.IsTransitioning());
            Assert.Equal(1, level.CurrentChunk);
            Assert.Equal(100f, camera.transform.position.x, 1);

            // Salt is already at 2 and sugar at 0, so the tutorial award tops up only what is
            // missing: sugar becomes 1 and salt stays 2.
            IngredientData sugar = Ingredient("ingredient_1"), salt = Ingredient("ingredient_2");
            PlayerDataManager.Instance.AddIngredient(salt, 2);
            var panel = Make<MojiMixTutorialPanel>(p => (p.tag, p.startsHidden) = ("TutorialPanel", true));
            var tutorial = Make<AwardMissingIngredients>(a => (a.tag, a.ingredients) = ("Tutorial", new List<IngredientData> { sugar, salt }), null, typeof(BoxCollider));
            EngineHost.Step(0.01f);
            player.SendMessage("OnTriggerEnter", tutorial.GetComponent<Collider>());
            EngineHost.Step(0.01f);
            Assert.Equal((1, 2), (PlayerDataManager.Instance.GetIngredientCount(sugar), PlayerDataManager.Instance.GetIngredientCount(salt)));
            Assert.Equal(1f, panel.CachedCanvasGroup.alpha);
            // The award trigger removes its own object after use, and it also shows the tutorial
            // panel.
            Assert.False(tutorial);
        }

        [Fact]
        public void SpawnersSpawnUnusedKindsAndTheBattleTheyStartEndsWithTheirEnemyGone()
        {
            GameManager game = BuildBattle();
            Player player = MakePlayer(new Vector3(0f, 1.5f, 0f));
            LevelChunksManager level = Level(player);
            MonsterData monster = MonsterManager.Instance.GetMonstersByBestiaryPage(1)[1];
            // Three prefab kinds share one monster, and each has an "Idle" and a "Grow" animation.
            PooledObject[] kinds = Enumerable.Range(0, 3).Select(i => Prefab<PlaformingCharacter>(c =>
            {
                (c.monsterData, c.name) = (monster, "Kind" + i);
                Animations(c.transform, "Idle", "Grow");
            }, typeof(AudioSource))).ToArray();
            // All three spawners sit in chunk 0 and draw from the same kinds.
            PlataformerEnemySpawner Spawner() => Make<PlataformerEnemySpawner>(s => (s.tag, s.enemyPrefabs) = ("EnemySpawner", kinds), level.levelChunks[0].transform, typeof(BoxCollider));
            PlataformerEnemySpawner first = Spawner(), second = Spawner(), third = Spawner();
            PlaformingCharacter[] Enemies() => Object.FindObjectsOfType<PlaformingCharacter>();

            EngineHost.Step(0.01f);
            level.MovePlayerToChunk(0);
            EngineHost.Run(0.3f);
            // Entering chunk 0 makes every spawner spawn. The spawned names are exactly Kind1 and
            // Kind2, and within 2 s every enemy has finished growing to scale 1.
            Assert.True(first.enemySpawned && second.enemySpawned && third.enemySpawned);
            Assert.Equal(new[] { "Kind1(Clone)", "Kind2(Clone)" }, Enemies().Select(e => e.name).Distinct().OrderBy(n => n));
            EngineHost.Run(2f);
            Assert.All(Enemies(), e => Assert.Equal(Vector3.one, e.transform.localScale));

            // Teleporting to chunk 2 clears all enemies and disables the spawners' colliders.
            // Coming back to chunk 0 respawns one enemy at the first spawner, linked to it by
            // `refSpawner`.
            level.OnChunkTeleportationEnter(level, new LevelChunksManager.ChunkTeleportationArgs(2));
            Assert.Empty(Enemies());
            Assert.False(first.GetComponent<Collider>().enabled);
            level.OnChunkTeleportationEnter(level, new LevelChunksManager.ChunkTeleportationArgs(0));
            PlaformingCharacter enemy = Enemies().Single(e => Vector3.Distance(e.transform.position, first.transform.position) < 0.1f && e.refSpawner == first);

            EngineHost.SetAxis("Horizontal", 1f);
            // Touching a spawner while walking takes control from the player, stops the walk
            // sound, returns to "Idle" and grows the enemy past scale 1. The battle with the
            // spawner's monster has begun by 2.2 s.
            player.SendMessage("OnTriggerEnter", first.GetComponent<Collider>());
            EngineHost.Run(1f);
            Assert.False(player.canControl);
            Assert.Equal(("Idle", false), (Animation(player), player.CachedAudioSource.isPlaying));
            Assert.True(enemy.transform.localScale.x > 1f);
            EngineHost.Run(1.2f);
            Assert.True(game.IsCurrentlyInBattle());
            Assert.Same(monster, game.battleManager.enemy.monsterData);

            // Returning to platforming hides the fought enemy and gives control back, while the
            // other spawners stay marked as spawned.
            game.BackToPlataforming();
            Assert.False(enemy.gameObject.activeSelf);
            Assert.True(second.enemySpawned);
            Assert.True(player.canControl);
        }

        [Fact]
        public void ALevelWakingAsASceneNumbersItsChunksSoTheEnteredChunksSpawnerSpawns()
        {
            // The whole level is built under an inactive root, and its chunks are added after the
            // manager exists. Activating the root then wakes everything together, which is the
            // case this fact checks.
            var scene = new GameObject("Scene");
            scene.SetActive(false);
            Player player = MakePlayer(new Vector3(0f, 1.5f, 0f));
            PooledObject kind = Prefab<PlaformingCharacter>(c =>
            {
                c.monsterData = MonsterManager.Instance.MonsterList[0];
                Animations(c.transform, "Idle", "Grow");
            }, typeof(AudioSource));
            var level = Make<LevelChunksManager>(m => (m.tag, m.player, m.levelChunks) = ("LevelManager", player.transform, new List<LevelChunk>()), scene.transform);
            PlataformerEnemySpawner[] spawners = Enumerable.Range(0, 3).Select(i =>
            {
                var chunk = new GameObject("Chunk" + i).AddComponent<LevelChunk>();
                (chunk.transform.parent, chunk.entrance) = (scene.transform, chunk.transform);
                level.levelChunks.Add(chunk);
                return Make<PlataformerEnemySpawner>(s => (s.tag, s.enemyPrefabs) = ("EnemySpawner", new[] { kind }), chunk.transform, typeof(BoxCollider));
            }).ToArray();

            scene.SetActive(true);
            EngineHost.Step(0.01f);
            level.MovePlayerToChunk(2);
            EngineHost.Run(0.3f);
            // Only the spawner of the entered chunk 2 spawns.
            Assert.Equal(new[] { false, false, true }, spawners.Select(s => s.enemySpawned));
        }

        /// <summary>
        /// A path of nodes at the given x values, all at ground-standing height 1.5.
        /// </summary>
        private static PathManager.ActorPath Path(params float[] xs) => new PathManager.ActorPath { path = xs.Select(x => new Vector3(x, 1.5f, 0f)).ToList() };

        /// <summary>
        /// `pathDirrection` and `pingPong` are passed straight through as named. Nodes count as
        /// reached within 0.5 units, and `jump` makes the actor jump at each node.
        /// </summary>
        private static GameActor Actor(float x, bool loop, bool pingPong, bool jump = false) => Make<GameActor>(a =>
        {
            a.transform.position = new Vector3(x, 1.5f, 0f);
            a.emotimonster = a.gameObject.AddComponent<EmotionMonster>();
            a.motionSet = new GameActor.ActorMotionSet { speed = 5f, jumpForce = 8f };
            a.pathSet = new GameActor.ActorPathSet { usePath = true, pathDirrection = loop, pingPong = pingPong, distanceToNode = 0.5f, jumpOnNode = jump };
        }, null, typeof(CharacterController));

        /// <summary>
        /// Samples the mover every 0.1 s, giving seconds × 10 readings, through the supplied
        /// projection.
        /// </summary>
        private static float[] Track(Component mover, float seconds, System.Func<Vector3, float> read)
        {
            var samples = new List<float>();
            for (int i = 0; i < seconds * 10; i++)
            {
                EngineHost.Run(0.1f);
                samples.Add(read(mover.transform.position));
            }
            return samples.ToArray();
        }

        [Fact]
        public void ActorsFollowTheirPathsChaseOrPatrol()
        {
            Box(Vector3.zero, new Vector3(600f, 1f, 2f));
            // Stage paths: 0→10→5 and 200→210. The general path 0→100→190 joins them.
            Make<PathManager>(p => (p.stagePaths, p.generalPath) = (new List<PathManager.ActorPath> { Path(0f, 10f, 5f), Path(200f, 210f) }, Path(0f, 100f, 190f)));
            GameActor loop = Actor(0f, true, false), pingPong = Actor(0f, false, true, true);
            EngineHost.Run(1f);
            var looped = new List<float>();
            // The loop actor's x is recorded inside the same sampling callback, so both actors are
            // measured over the same 3 s. The loop actor covers nearly 0 to 10. The ping-pong
            // actor stays above 5 and reaches beyond 9 at least twice.
            float[] pingPonged = Track(pingPong, 3f, p => { looped.Add(loop.transform.position.x); return p.x; });
            Assert.True(looped.Min() < 1.5f && looped.Max() > 9f);
            Assert.True(pingPonged.Min() > 5f && pingPonged.Count(x => x > 9f) >= 2);
            // Once its monster is killed the loop actor stops where it is, while the jumping actor
            // keeps rising above 2.5 at nodes.
            loop.emotimonster.killed = true;
            float stopped = loop.transform.position.x;
            float[] jumps = Track(pingPong, 2f, p => p.y);
            Assert.True(jumps.Max() > 2.5f);
            Assert.Equal(stopped, loop.transform.position.x);

            // Asked for stage path 1 from x = -10, the actor starts near its spawn, reaches beyond
            // 205, and never falls back below 185 after passing 190.
            GameActor detour = Actor(-10f, true, false);
            detour.pathSet.pathNumber = 1;
            float[] route = Track(detour, 50f, p => p.x);
            Assert.InRange(route.Min(), -10.5f, 0.5f);
            Assert.True(route.Max() > 205f);
            Assert.True(route.SkipWhile(x => x < 190f).All(x => x > 185f));

            // The ghost looks up objects tagged "GameManager" and "Player". A player at (30, 10)
            // draws it right and upward within 2 s.
            new GameObject("GameManager", typeof(GameManager)).tag = "GameManager";
            var player = new GameObject("Hero") { tag = "Player" }.transform;
            player.position = new Vector3(30f, 10f, 0f);
            GameGhost Ghost(float x, int pathNumber) => Make<GameGhost>(g =>
            {
                g.transform.position = new Vector3(x, 1.5f, 0f);
                g.motionSet = new GameGhost.ActorMotionSet { speedX = 5f, speedY = 5f };
                g.pathSet = new GameGhost.ActorPathSet { usePath = true, pathDirrection = true, distanceToNode = 0.5f, pathNumber = pathNumber };
            }, null, typeof(CharacterController));
            var ghost = Ghost(0f, 0);
            EngineHost.Run(2f);
            Assert.True(ghost.transform.position.x > 5f && ghost.transform.position.y > 2f);
            // With the player 500 away, the reset ghost patrols path 0, so its x peaks between 9
            // and 11.
            player.position = new Vector3(500f, 1.5f, 0f);
            ghost.transform.position = new Vector3(0f, 1.5f, 0f);
            float[] patrol = Track(ghost, 5f, p => p.x);
            Assert.InRange(patrol.Max(), 9f, 11f);
            float[] drift = Track(Ghost(-10f, 1), 50f, p => p.x);
            Assert.True(drift.Max() > 205f && drift.SkipWhile(x => x < 190f).All(x => x > 185f));

            // The 1×1 box scaled by 10 spans x 95–105. The walker must turn back near both edges,
            // exceeding 104 and dropping below 96, without leaving that span.
            var floor = Box(new Vector3(100f, 20f, 0f), Vector3.one);
            floor.transform.localScale = new Vector3(10f, 1f, 2f);
            var walker = Make<EnemyNoFall>(e => (e.transform.position, e.enemySpeed) = (new Vector3(100f, 21.5f, 0f), 3f), null, typeof(CharacterController));
            float[] walk = Track(walker, 10f, p => p.x);
            Assert.All(walk, x => Assert.InRange(x, 95f, 105f));
            Assert.True(walk.Max() > 104f && walk.Min() < 96f);
            float resting = walker.transform.position.y;
            // An upward knockback of 10 lifts the walker only 0.1–1 above its resting height.
            walker.ApplyKnockback(new Vector3(0f, 10f, 0f));
            Assert.InRange(Track(walker, 1f, p => p.y).Max() - resting, 0.1f, 1f);
        }

        [Fact]
        public void IngredientsSwingAndMonsterAreasPopTheirMonster()
        {
            // The angle is fixed at 30 and each swing lasts 1 s. The prop starts at -30 (read as
            // 330), reaches 30 after 1 s, and is back at 330 after 2 s.
            var swing = Make<IngredientRotation>(r => (r.angleMin, r.angleMax, r.rotationDurationMin, r.rotationDurationMax) = (30f, 30f, 1f, 1f));
            EngineHost.Step(0.01f);
            Assert.Equal(330f, swing.transform.eulerAngles.z, 0);
            EngineHost.Run(1f);
            Assert.Equal(30f, swing.transform.eulerAngles.z, 0);
            EngineHost.Run(1f);
            Assert.Equal(330f, swing.transform.eulerAngles.z, 0);
            // Stopping the swing eases it back to 0 within 0.5 s.
            swing.StopRotation();
            EngineHost.Run(0.5f);
            Assert.Equal(0f, swing.transform.eulerAngles.z);

            MonsterData monster = MonsterManager.Instance.GetMonstersByBestiaryPage(3)[0];
            var area = Make<MonsterArea>(a => (a.monsterData, a.monsterSprite) = (monster, Child<SpriteRenderer>(a.transform)));
            EngineHost.Step(0.01f);
            Assert.Same(monster.sprite, area.monsterSprite.sprite);
            Assert.False(area.monsterSprite.enabled);
            // The area takes its monster's sprite but starts hidden. Popping shows it 3 units up,
            // lowers it to 0 at full scale within 2.5 s, and then disables the area component.
            area.StartCoroutine(area.ActivateMonsterCoroutine());
            Assert.True(area.monsterSprite.enabled);
            Assert.Equal(3f, area.monsterSprite.transform.localPosition.y);
            EngineHost.Run(2.5f);
            Assert.Equal(0f, area.monsterSprite.transform.localPosition.y);
            Assert.Equal(Vector3.one, area.monsterSprite.transform.localScale);
            Assert.False(area.enabled);
        }
    }
}
