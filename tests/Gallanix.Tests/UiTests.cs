/*
 * Tests UI helpers: a horizontal loop list that keeps cells only near its viewport, ActionEvent
 * triggers, a draw-mode button, a TextureSerializer that writes numbered gallery files and reads
 * them back, and a Json.NET converter for Texture2D. Components are built through Make and
 * advanced with EngineHost.Step. The serializer test points HOME at a fresh temp folder so its
 * files land there, and restores HOME and deletes the folder in finally even when an assertion
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SG;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gallanix.Tests
{
    public class UiTests : EngineTest
    {
        /// <summary>
        /// Records the index handed to ScrollCellIndex so the test can list which data items
        /// currently have cells. The starting value of -1 marks a cell that was never given one.
        /// </summary>
        private class Cell : MonoBehaviour
        {
            public int index = -1;
            void ScrollCellIndex(int idx) => index = idx;
        }

        /// <summary>
        /// Counts TriggerAction calls so the test can see how often each trigger fired.
        /// </summary>
        private class CountingAction : ActionEvent
        {
            public int count;
            public override void TriggerAction() => count++;
        }

        /// <summary>
        /// Creates a RectTransform with the given width and a height of 100. Passing false to
        /// SetParent keeps the local size and position rather than the world ones.
        /// </summary>
        private static RectTransform Rect(string name, float width, Transform parent = null)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.sizeDelta = new Vector2(width, 100f);
            rect.SetParent(parent, false);
            return rect;
        }

        [Fact]
        public void LoopListKeepsCellsOnlyNearTheViewport()
        {
            RectTransform viewport = Rect("Viewport", 250f);
            RectTransform content = Rect("Content", 0f, viewport);
            GameObject prefab = Rect("Cell", 100f).gameObject;
            prefab.AddComponent<Cell>();
            var list = Make<LoopHorizontalScrollRect>(l =>
            {
                l.content = content;
                l.viewport = viewport;
                l.prefab = prefab;
                l.totalCount = 10;
                l.dataSource = LoopScrollSendIndexSource.Instance;
            }, null, typeof(RectTransform));
            list.gameObject.AddComponent<InitOnStart>();
            int[] Cells() => content.GetComponentsInChildren<Cell>().Select(c => c.index).ToArray();

            EngineHost.Step(0.01f);
            Assert.Equal(new[] { 0, 1, 2 }, Cells());
            Assert.Equal(new Vector2(200f, 0f), content.GetChild(2).GetComponent<RectTransform>().anchoredPosition);

            content.anchoredPosition = new Vector2(-180f, 0f);
            EngineHost.Step(0.01f);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Cells());
            Assert.Equal(-80f, content.anchoredPosition.x);

            content.anchoredPosition = new Vector2(-780f, 0f);
            EngineHost.Step(0.01f);
            Assert.Equal(new[] { 8, 9 }, Cells());

            content.anchoredPosition = new Vector2(120f, 0f);
            EngineHost.Step(0.01f);
            Assert.Equal(new[] { 6, 7, 8, 9 }, Cells());
        }

        [Fact]
        public void ActionEventsRunOnTheirTriggers()
        {
            // One CountingAction is made per ActionTrigger value, and each is sent every message
            // once. The OnEnable action counts its first enable and the re-enable, so its count is
            // 2. Every other action must count exactly 1, showing that it ignores all triggers but
            // its own.
            var counts = new Dictionary<ActionTrigger, CountingAction>();
            foreach (ActionTrigger trigger in Enum.GetValues(typeof(ActionTrigger)))
                counts[trigger] = Make<CountingAction>(a => a.Trigger = trigger);
            EngineHost.Step(0.01f);
            foreach (CountingAction action in counts.Values)
            {
                action.SendMessage("OnClick");
                action.SendMessage("OnDoubleClick");
                action.SendMessage("OnPress", true);
                action.SendMessage("OnPress", false);
                action.SendMessage("OnHover", true);
                action.SendMessage("OnHover", false);
                action.SendMessage("OnTriggerEnter", (Collider)null);
            }
            counts[ActionTrigger.OnEnable].gameObject.SetActive(false);
            counts[ActionTrigger.OnEnable].gameObject.SetActive(true);

            Assert.Equal(2, counts[ActionTrigger.OnEnable].count);
            Assert.All(counts.Where(c => c.Key != ActionTrigger.OnEnable), c => Assert.Equal(1, c.Value.count));
        }

        [Fact]
        public void DrawModeButtonSetsItsCanvasModeOnClick()
        {
            var canvas = new GameObject("Canvas").AddComponent<PaintTexture>();
            // Clicking sets the chosen mode on the assigned canvas. The second button has no
            // canvas, and the test passes only if clicking it does not throw.
            var button = Make<SetDrawModeButton>(b => { b.Canvas = canvas; b.DrawMode = PaintTexture.DrawMode.Erase; });
            button.SendMessage("OnClick");
            Assert.Equal(PaintTexture.DrawMode.Erase, canvas.CurrentDrawMode);

            Make<SetDrawModeButton>().SendMessage("OnClick");
        }

        /// <summary>
        /// Builds a 3x2 texture in which every pixel differs. Red is x/2 (0, 0.5 or 1), green is y
        /// (0 or 1) and blue is fixed at 0.2, so a round trip that swaps or loses pixels fails.
        /// </summary>
        private static Texture2D Picture()
        {
            var texture = new Texture2D(3, 2);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++)
                    texture.SetPixel(x, y, new Color(x / 2f, y, 0.2f, 1f));
            return texture;
        }

        private static void SamePixels(Texture2D expected, Texture2D actual)
        {
            Assert.Equal((expected.width, expected.height), (actual.width, actual.height));
            for (int x = 0; x < expected.width; x++)
                for (int y = 0; y < expected.height; y++)
                    Assert.Equal(expected.GetPixel(x, y), actual.GetPixel(x, y));
        }

        [Fact]
        public void TextureSerializerSavesNumberedGalleryFilesAndLoadsThemBack()
        {
            // HOME is saved and pointed at a temp folder containing Pictures, so gallery files go
            // there instead of the real home folder.
            string home = Environment.GetEnvironmentVariable("HOME");
            string folder = Path.Combine(Path.GetTempPath(), "gallanix-home-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "Pictures"));
            Environment.SetEnvironmentVariable("HOME", folder);
            try
            {
                var image = new GameObject("Drawing").AddComponent<RawImage>();
                image.texture = Picture();
                var saver = Make<TextureSerializer>(s => { s.TextureToSerialize = image; s.EncodeAs = TextureEncoding.PNG; });
                // Each click saves a new numbered file: the first name ends in _1.png and the
                // second in _2.png.
                saver.SendMessage("OnClick");
                string first = saver.GetSerializedString();
                saver.SendMessage("OnClick");
                Assert.True(saver.SerializedCorrectly());
                Assert.EndsWith("_1.png", first);
                Assert.EndsWith("_2.png", saver.GetSerializedString());
                Assert.True(File.Exists(first));
                // A directory placed at the _3.png path makes the next save fail. That save must
                // report neither success nor processing, and the save after the directory is
                // removed must succeed again.
                string third = first.Replace("_1.png", "_3.png");
                Directory.CreateDirectory(third);
                saver.SendMessage("OnClick");
                Assert.False(saver.SerializedCorrectly() || saver.IsProcessing());
                Directory.Delete(third);
                saver.SendMessage("OnClick");
                Assert.True(saver.SerializedCorrectly());

                var display = new GameObject("Display").AddComponent<RawImage>();
                // Loading is asynchronous. IsProcessing is true right after the click, and the
                // result is ready only after a step. PNG is lossless, so the pixels must match
                // exactly.
                var loader = Make<TextureSerializer>(s => { s.SerializerMode = TextureSerializer.Mode.Deserialize; s.TextureToDisplay = display; });
                loader.SetStringToDeserialize(first);
                loader.SendMessage("OnClick");
                Assert.True(loader.IsProcessing());
                EngineHost.Step(0.01f);
                Assert.True(loader.SerializedCorrectly());
                SamePixels((Texture2D)image.texture, (Texture2D)display.texture);

                // Loading a nonexistent file fails, and so does saving when the image has no
                // texture.
                loader.SetStringToDeserialize(Path.Combine(folder, "none.png"));
                loader.SendMessage("OnClick");
                EngineHost.Step(0.01f);
                Assert.False(loader.SerializedCorrectly());
                image.texture = null;
                saver.SendMessage("OnClick");
                Assert.False(saver.SerializedCorrectly());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TextureConverterWritesDataAndSizeAndReadsThemBack()
        {
            // The converter writes Width and Height fields alongside the data, and a PNG round
            // trip reproduces every pixel. Data written with the default converter must read back
            // through the PNG converter at its original 3x2 size.
            Texture2D picture = Picture();
            var png = new Texture2DConverter(TextureEncoding.PNG);
            string json = JsonConvert.SerializeObject(picture, png);
            JObject written = JObject.Parse(json);
            Assert.Equal(3, (int)written["Width"]);
            Assert.Equal(2, (int)written["Height"]);

            SamePixels(picture, JsonConvert.DeserializeObject<Texture2D>(json, png));
            var jpg = JsonConvert.DeserializeObject<Texture2D>(JsonConvert.SerializeObject(picture, new Texture2DConverter()), png);
            Assert.Equal((3, 2), (jpg.width, jpg.height));

            // A Width of 0 yields an 8x8 texture named "Broken Texture" instead of throwing, and a
            // JSON null yields null.
            written["Width"] = 0;
            Texture2D broken = JsonConvert.DeserializeObject<Texture2D>(written.ToString(), png);
            Assert.Equal((8, 8, "Broken Texture"), (broken.width, broken.height, broken.name));
            Assert.Null(JsonConvert.DeserializeObject<Texture2D>("null", png));
        }

        [Fact]
        public void TexturesInAListAreReadBackEachFromItsOwnObject()
        {
            var png = new Texture2DConverter(TextureEncoding.PNG);
            // Two textures of different sizes are serialized together. Each must be read back at
            // its own size, so the converter reads each object's fields rather than carrying
            // values from one element to the next.
            string json = JsonConvert.SerializeObject(new[] { Picture(), new Texture2D(5, 4) }, png);
            Assert.Equal(new[] { (3, 2), (5, 4) }, JsonConvert.DeserializeObject<List<Texture2D>>(json, png).Select(t => (t.width, t.height)));
        }
    }
}
