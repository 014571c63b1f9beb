// Stand-in for Unity's rendering: nothing is drawn. Materials keep the values set on them, Camera.main
// is the camera tagged MainCamera, and the host sends cameras' render messages each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { name = shader.name; }

        public void SetColor(string propertyName, Color value) => values[propertyName] = value;
        public Color GetColor(string propertyName) => values.TryGetValue(propertyName, out object v) ? (Color)v : default;
        public void SetFloat(string propertyName, float value) => values[propertyName] = value;
        public float GetFloat(string propertyName) => values.TryGetValue(propertyName, out object v) ? (float)v : 0f;
        public void SetTexture(string propertyName, Texture value) => values[propertyName] = value;
        public Texture GetTexture(string propertyName) => values.TryGetValue(propertyName, out object v) ? (Texture)v : null;
        public bool SetPass(int pass) => true;
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Perspective projection along the camera's forward axis; z is the depth.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float height = p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float width = height * pixelWidth / pixelHeight;
            return new Vector3((p.x / width + 1f) * 0.5f, (p.y / height + 1f) * 0.5f, p.z);
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1) { }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Viewport(Rect pixelRect) { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void Begin(int mode) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void End() { }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Alive for its duration after Play, until Stop; the time is scaled.</summary>
    public class ParticleSystem : Component
    {
        [System.NonSerialized] private double playTime = double.MinValue;
        [System.NonSerialized] private bool playing;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get => system.duration; set => system.duration = value; }
        }

        private float duration = 5f;

        public bool isPlaying => IsAlive();

        public void Play()
        {
            playTime = EngineHost.time;
            playing = true;
        }

        public void Stop() => playing = false;

        public bool IsAlive() => playing && EngineHost.time < playTime + duration;
    }
}
