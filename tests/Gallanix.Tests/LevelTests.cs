/*
 * Tests level-side components built directly in code. LevelChunksManager teleports the player
 * between chunks and raises an enter event. CupTransporter picks chunks at random, and Damager and
 * Killable handle health. The ran-away panel plays a timed sequence, the power bar liquid scrolls,
 * and the trashcan lid moves on key presses. Each test builds its objects with Make or small local
 * helpers, then drives time with EngineHost.Step or Run and checks the state reached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Gallanix.Tests
{
    public class LevelTests : EngineTest
    {
        /// <summary>
        /// Chunk i has its entrance at x = 100 * i, y = 5, so a player position shows which chunk
        /// the player was moved to.
        /// </summary>
        private static List<LevelChunk> Chunks(int count) => Enumerable.Range(0, count).Select(i =>
        {
            var chunk = new GameObject("Chunk" + i).AddComponent<LevelChunk>();
            chunk.entrance = new GameObject("Entrance").transform;
            chunk.entrance.SetParent(chunk.transform);
            chunk.entrance.position = new Vector3(100f * i, 5f, 0f);
            return chunk;
        }).ToList();

        [Fact]
        public void ChunksManagerMovesThePlayerAndActivatesOnlyThatChunk()
        {
            List<LevelChunk> chunks = Chunks(3);
            var player = new GameObject("Player").transform;
            var manager = Make<LevelChunksManager>(m => { m.levelChunks = chunks; m.player = player; });
            var entered = new List<int>();
            manager.OnChunkTeleportationEnter += (sender, args) => entered.Add(args.ChunkId);
            // One frame lets the manager start before any move is requested.
            EngineHost.Step(0.01f);

            manager.MovePlayerToChunk(chunks[1]);
            // The player is placed at the entrance at once, before any time passes.
            Assert.Equal(new Vector3(100f, 5f, 0f), player.position);
            // By 0.12 seconds the current chunk is 1 and only that chunk is active. The enter
            // event comes later, between 0.12 and 0.24 seconds.
            EngineHost.Run(0.12f);
            Assert.Equal(1, manager.CurrentChunk);
            Assert.Equal(new[] { false, true, false }, chunks.Select(c => c.gameObject.activeSelf));
            Assert.Empty(entered);
            EngineHost.Run(0.12f);
            Assert.Equal(new[] { 1 }, entered);

            var visited = new List<int>();
            for (int i = 0; i < 2; i++)
            {
                manager.MovePlayerToRandomChunk();
                EngineHost.Run(0.25f);
                visited.Add(manager.CurrentChunk);
            }
            // Two random moves from chunk 1 are expected to visit chunks 0 and 2 in some order,
            // never repeating a chunk.
            Assert.Equal(new[] { 0, 2 }, visited.OrderBy(v => v));
            // Enter events are expected in visiting order, one for each move.
            Assert.Equal(new[] { 1, visited[0], visited[1] }, entered);

            // A chunk outside the manager's list leaves the player at the last entrance visited.
            manager.MovePlayerToChunk(new GameObject("Elsewhere").AddComponent<LevelChunk>());
            Assert.Equal(new Vector3(visited[1] * 100f, 5f, 0f), player.position);
        }

        [Fact]
        public void CupTransporterPicksEveryChunkOnceBeforeRepeating()
        {
            List<LevelChunk> chunks = Chunks(4);
            var cup = Make<CupTransporter>(c => c.chunks = chunks);
            EngineHost.Step(0.01f);

            var firstRound = Enumerable.Range(0, 4).Select(i => cup.GetRandomChunk()).ToList();
            // The first four picks are expected to be four different chunks; the fifth pick is
            // still one of them.
            Assert.Equal(4, firstRound.Distinct().Count());
            Assert.Contains(cup.GetRandomChunk(), chunks);
        }

        [Fact]
        public void DamagerHitsAndKillsAKillableThatCanBeRestored()
        {
            // The BoxCollider gives the Killable the collider that is passed into the damager's
            // trigger message.
            var killable = Make<Killable>(k => k.maxHealth = 3, null, typeof(BoxCollider));
            var damager = Make<Damager>(d => d.damage = 2);
            var hits = new List<int>();
            int deaths = 0, restores = 0;
            killable.OnHit += (sender, args) => { hits.Add(args.damage); Assert.Same(damager, args.damageSource); };
            killable.OnDeath += (sender, args) => deaths++;
            killable.OnHealthRestore += (sender, args) => restores++;
            EngineHost.Step(0.01f);
            // Starting up is expected to raise one health-restore event.
            Assert.Equal(1, restores);

            // With 3 health and 2 damage, the first hit leaves 1, so the target is alive. The
            // second hit takes it to -1 and raises one death.
            damager.SendMessage("OnTriggerEnter", killable.GetComponent<Collider>());
            Assert.Equal(new[] { 2 }, hits);
            Assert.False(killable.Dead);

            damager.SendMessage("OnTriggerEnter", killable.GetComponent<Collider>());
            Assert.Equal(1, deaths);
            Assert.True(killable.Dead);

            // Passing the damager's own collider is expected to have no effect on the killable.
            damager.SendMessage("OnTriggerEnter", damager.GetComponent<Collider>());
            // Restoring full health revives the target and raises a second restore event.
            killable.RestoreFullHealth();
            Assert.False(killable.Dead);
            Assert.Equal(2, restores);
        }

        [Fact]
        public void RanAwayPanelPlaysItsSequenceAndEndsOnTheResetButton()
        {
            var panel = Make<RanAwayPanel>(WireRanAwayPanel, null, typeof(CanvasGroup));
            var group = panel.GetComponent<CanvasGroup>();
            Assert.Equal(0f, group.alpha);
            Assert.False(panel.resetButton.activeSelf);

            // StartCoroutine runs up to the first yield at once, which is why alpha is already 1
            // on the next line.
            panel.StartCoroutine(panel.ShowRanAwayCoroutine(true));
            Assert.Equal(1f, group.alpha);
            // At 1.2 seconds only the player's trail shows, with its first footprint on and its
            // third still off.
            EngineHost.Run(1.2f);
            Assert.True(panel.playerFootprintHolder.gameObject.activeSelf);
            Assert.False(panel.monsterFootprintHolder.gameObject.activeSelf);
            Assert.True(panel.playerFootprintHolder.footprintList[0].footprint.gameObject.activeSelf);
            Assert.False(panel.playerFootprintHolder.footprintList[2].footprint.gameObject.activeSelf);

            // By 2.2 seconds every footprint and the player banner are on, and the background is
            // at 0.95 alpha. The reset button is still hidden.
            EngineHost.Run(1f);
            Assert.True(panel.playerFootprintHolder.footprintList.All(f => f.footprint.gameObject.activeSelf));
            Assert.True(panel.playerBanner.gameObject.activeSelf);
            Assert.False(panel.monsterBanner.gameObject.activeSelf);
            Assert.Equal(0.95f, panel.backgroundImage.canvasRenderer.GetAlpha(), 3);
            Assert.False(panel.resetButton.activeSelf);

            // The reset button appears by 4.7 seconds. By 6.2 seconds the banner is fully opaque
            // and the button is scaled to about one.
            EngineHost.Run(2.5f);
            Assert.True(panel.resetButton.activeSelf);
            EngineHost.Run(1.5f);
            Assert.Equal(1f, panel.playerBanner.GetComponent<CanvasGroup>().alpha);
            Near(Vector3.one, panel.resetButton.transform.localScale);

            // TurnOff hides the button and footprints and clears the background alpha.
            panel.TurnOff();
            Assert.False(panel.resetButton.activeSelf);
            Assert.False(panel.playerFootprintHolder.footprintList[0].footprint.gameObject.activeSelf);
            Assert.Equal(0f, panel.backgroundImage.canvasRenderer.GetAlpha());
        }

        [Fact]
        public void PowerBarLiquidWrapsItsImagesEndlessly()
        {
            RectTransform Image(float x)
            {
                var image = (RectTransform)new GameObject("Liquid", typeof(RectTransform)).transform;
                image.sizeDelta = new Vector2(100f, 10f);
                image.anchoredPosition = new Vector2(x, 0f);
                return image;
            }
            // The two 100-wide images start side by side at x = 0 and x = 100.
            var effect = Make<PowerBarLiquidEffect>(e => { e.image1 = Image(0f); e.image2 = Image(100f); }, null, typeof(RectTransform));

            float lowest = 0f;
            // 600 steps of 1/60 second cover ten seconds. Through them the images keep exactly 100
            // apart and never go past -100, while image1 moves below -90, so it does scroll left
            // and wrap.
            for (int i = 0; i < 600; i++)
            {
                EngineHost.Step(1f / 60f);
                lowest = Mathf.Min(lowest, effect.image1.anchoredPosition.x);
                Assert.Equal(100f, Mathf.Abs(effect.image1.anchoredPosition.x - effect.image2.anchoredPosition.x), 2);
                Assert.True(effect.image1.anchoredPosition.x >= -100f && effect.image2.anchoredPosition.x >= -100f);
            }
            Assert.True(lowest < -90f);
            Assert.True(effect.image1.anchoredPosition.x > 0f || effect.image2.anchoredPosition.x > 0f);
        }

        [Fact]
        public void TrashcanLidOpensOnNAndClosesOnM()
        {
            var lid = new GameObject("Lid");
            lid.transform.localPosition = new Vector3(10f, 4f, 0f);
            // The lid starts at (10, 4, 0). N moves it 30 left to -20 within 0.3 seconds, and M
            // brings it back to 10, leaving y and z unchanged.
            var trashcan = Make<Trashcan>(t => t.trashcanLid = lid);

            EngineHost.SetKey(KeyCode.N, true);
            EngineHost.Run(0.3f);
            Assert.Equal(new Vector3(-20f, 4f, 0f), lid.transform.localPosition);

            EngineHost.SetKey(KeyCode.N, false);
            EngineHost.SetKey(KeyCode.M, true);
            EngineHost.Run(0.3f);
            Assert.Equal(new Vector3(10f, 4f, 0f), lid.transform.localPosition);
        }
    }
}
