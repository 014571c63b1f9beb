// Stand-in for Unity's Texture2D and WWW. A texture holds RGBA pixels, row 0 at the bottom as in
// Unity, and really encodes and decodes PNG and JPG through StbImageSharp and StbImageWriteSharp.
// WWW fetches a file:// URL (read at once) or an http:// one, or posts a WWWForm, really and in the
// background; it is a yield instruction that ends when the request is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private byte[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        private void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public void SetPixel(int x, int y, Color color)
        {
            int i = (y * width + x) * 4;
            pixels[i] = ToByte(color.r);
            pixels[i + 1] = ToByte(color.g);
            pixels[i + 2] = ToByte(color.b);
            pixels[i + 3] = ToByte(color.a);
        }

        public Color GetPixel(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        private static byte ToByte(float value) => (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);

        public void Apply() { }

        public byte[] EncodeToPNG() => Encode((writer, data, stream) => writer.WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream));

        public byte[] EncodeToJPG(int quality = 75) => Encode((writer, data, stream) => writer.WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality));

        private byte[] Encode(Action<ImageWriter, byte[], Stream> write)
        {
            using var stream = new MemoryStream();
            write(new ImageWriter(), Flip(pixels, width, height), stream);
            return stream.ToArray();
        }

        /// <summary>Replaces the size and pixels with the decoded PNG or JPG; false when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            pixels = Flip(image.Data, image.Width, image.Height);
            return true;
        }

        /// <summary>Image files run top to bottom, Unity's textures bottom to top.</summary>
        private static byte[] Flip(byte[] data, int width, int height)
        {
            var flipped = new byte[data.Length];
            int row = width * 4;
            for (int y = 0; y < height; y++) Array.Copy(data, y * row, flipped, (height - 1 - y) * row, row);
            return flipped;
        }
    }

    public class WWWForm
    {
        internal readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> fields =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new System.Collections.Generic.KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly Task<byte[]> request;
        /// <summary>Each request has a connection of its own, as Unity's WWW.</summary>
        private static readonly HttpClient client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };

        public WWW(string url)
        {
            request = url.StartsWith("file://")
                ? Task.FromResult(File.ReadAllBytes(url.Substring("file://".Length)))
                : client.GetByteArrayAsync(url);
        }

        /// <summary>Posts the form's fields, url-encoded.</summary>
        public WWW(string url, WWWForm form)
        {
            request = Post(url, form);
        }

        private static async Task<byte[]> Post(string url, WWWForm form)
        {
            using HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public override bool keepWaiting => !request.IsCompleted;
        public string error => request.IsFaulted ? request.Exception.InnerException.Message : null;
        public byte[] bytes => request.IsCompletedSuccessfully ? request.Result : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                return texture.LoadImage(bytes) ? texture : null;
            }
        }
    }
}
