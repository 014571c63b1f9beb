// Stand-in for the Spine runtime (spine-csharp and spine-unity): skeleton data read from the
// skeleton JSON's slots, skins and animations; skeletons with slots, skins and attachments; an
// animation state whose track entries advance with the frame loop. Nothing is posed or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Spine
{
    public class ExposedList<T>
    {
        private readonly List<T> list = new List<T>();
        /// <summary>
        /// Each read copies the list into a new array exactly Count long, so writing to it does not
        /// change the list. In spine-csharp, Items is the backing array itself, and it may be
        /// longer than Count.
        /// </summary>
        public T[] Items => list.ToArray();
        public int Count => list.Count;
        internal void Add(T item) => list.Add(item);
        internal IEnumerable<T> All => list;
    }

    public class SlotData
    {
        internal SlotData(int index, string name, string attachmentName) { Index = index; Name = name; AttachmentName = attachmentName; }
        public int Index { get; }
        public string Name { get; }
        /// <summary>The attachment the slot shows in the setup pose.</summary>
        public string AttachmentName { get; }
    }

    public class Attachment
    {
        public Attachment(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class Skin
    {
        public struct AttachmentKeyTuple : IEquatable<AttachmentKeyTuple>
        {
            public readonly int slotIndex;
            public readonly string name;
            public AttachmentKeyTuple(int slotIndex, string name) { this.slotIndex = slotIndex; this.name = name; }
            public bool Equals(AttachmentKeyTuple other) => slotIndex == other.slotIndex && name == other.name;
            public override bool Equals(object obj) => obj is AttachmentKeyTuple k && Equals(k);
            public override int GetHashCode() => HashCode.Combine(slotIndex, name);
        }

        public Skin(string name) { Name = name; }
        public string Name { get; }
        public Dictionary<AttachmentKeyTuple, Attachment> Attachments { get; } = new Dictionary<AttachmentKeyTuple, Attachment>();

        public void AddAttachment(int slotIndex, string name, Attachment attachment) => Attachments[new AttachmentKeyTuple(slotIndex, name)] = attachment;

        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments) =>
            attachments.AddRange(Attachments.Where(a => a.Key.slotIndex == slotIndex).Select(a => a.Value));

        internal Attachment GetAttachment(int slotIndex, string name) =>
            Attachments.TryGetValue(new AttachmentKeyTuple(slotIndex, name), out Attachment a) ? a : null;
    }

    public class Animation
    {
        internal Animation(string name, float duration) { Name = name; Duration = duration; }
        public string Name { get; }
        public float Duration { get; }
    }

    /// <summary>Read from skeleton JSON: "slots" [{name, attachment}], "skins" [{name, attachments: {slot: {attachment: {}}}}]
    /// and "animations" {name: timelines}, whose duration is the last key time in them.</summary>
    public class SkeletonData
    {
        public ExposedList<SlotData> Slots { get; } = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public Skin DefaultSkin => FindSkin("default");

        internal SkeletonData(string json)
        {
            JObject root = JObject.Parse(json);
            foreach (JToken slot in root["slots"] ?? new JArray())
                Slots.Add(new SlotData(Slots.Count, (string)slot["name"], (string)slot["attachment"]));
            foreach (JToken skinJson in root["skins"] ?? new JArray())
            {
                var skin = new Skin((string)skinJson["name"]);
                foreach (JProperty slot in ((JObject)skinJson["attachments"] ?? new JObject()).Properties())
                    foreach (JProperty attachment in ((JObject)slot.Value).Properties())
                        skin.AddAttachment(Slots.All.First(s => s.Name == slot.Name).Index, attachment.Name, new Attachment((string)attachment.Value["name"] ?? attachment.Name));
                Skins.Add(skin);
            }
            foreach (JProperty animation in ((JObject)root["animations"] ?? new JObject()).Properties())
            {
                float duration = animation.Value.SelectTokens("..time").Select(t => (float)t).DefaultIfEmpty(0f).Max();
                Animations.Add(new Animation(animation.Name, duration));
            }
        }

        public Skin FindSkin(string skinName) => Skins.All.FirstOrDefault(s => s.Name == skinName);
        public Animation FindAnimation(string animationName) => Animations.All.FirstOrDefault(a => a.Name == animationName);
    }

    public class Slot
    {
        private readonly Skeleton skeleton;

        internal Slot(SlotData data, Skeleton skeleton) { Data = data; this.skeleton = skeleton; }
        public SlotData Data { get; }
        public Attachment Attachment { get; private set; }
        public float R { get; private set; } = 1f;
        public float G { get; private set; } = 1f;
        public float B { get; private set; } = 1f;
        public float A { get; private set; } = 1f;

        public void SetColor(Color color)
        {
            R = color.r;
            G = color.g;
            B = color.b;
            A = color.a;
        }

        internal void SetToSetupPose() =>
            Attachment = Data.AttachmentName == null ? null : skeleton.Skin?.GetAttachment(Data.Index, Data.AttachmentName) ?? skeleton.Data.DefaultSkin?.GetAttachment(Data.Index, Data.AttachmentName);
    }

    public class Skeleton
    {
        internal Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (SlotData slot in data.Slots.All) Slots.Add(new Slot(slot, this));
            SetSlotsToSetupPose();
        }

        public SkeletonData Data { get; }
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public Skin Skin { get; private set; }

        public Slot FindSlot(string slotName) => Slots.All.FirstOrDefault(s => s.Data.Name == slotName);
        /// <summary>
        /// This only stores the skin. spine-csharp's SetSkin also attaches the new skin's
        /// attachments to the slots. Here, slots keep their current attachments until
        /// SetSlotsToSetupPose runs.
        /// </summary>
        public void SetSkin(Skin newSkin) => Skin = newSkin;

        /// <summary>Each slot shows its setup attachment from the skin, else from the default skin.</summary>
        public void SetSlotsToSetupPose()
        {
            foreach (Slot slot in Slots.All) slot.SetToSetupPose();
        }
    }

    public class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }
        public Animation Animation { get; }
        public bool Loop { get; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
        public override string ToString() => Animation.Name;
    }

    public class AnimationState
    {
        private readonly SkeletonData data;
        private readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        internal AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = data.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return tracks[trackIndex] = new TrackEntry(animation, loop);
        }

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out TrackEntry entry) ? entry : null;

        internal void Update(float delta)
        {
            foreach (TrackEntry entry in tracks.Values) entry.TrackTime += delta * entry.TimeScale;
        }
    }
}

namespace Spine.Unity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : PropertyAttribute
    {
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public TextAsset skeletonJSON;
        private SkeletonData skeletonData;

        /// <summary>
        /// quiet is ignored here. A null skeletonJSON throws, whereas spine-unity's GetSkeletonData
        /// returns null in that case.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) => skeletonData ??= new SkeletonData(skeletonJSON.text);
    }

    /// <summary>What SkeletonAnimation and SkeletonGraphic share: a skeleton and an animation state built from the data asset.</summary>
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        /// <summary>The starting animation.</summary>
        public string AnimationName;
        public bool loop;
        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        /// <summary>Starts with no skin set, so its slots show the default skin's attachments.</summary>
        public Skeleton Skeleton => skeleton ??= new Skeleton(skeletonDataAsset.GetSkeletonData(false));
        /// <summary>Plays the starting animation, when one is set, on track 0.</summary>
        public AnimationState AnimationState
        {
            get
            {
                if (state != null) return state;
                state = new AnimationState(skeletonDataAsset.GetSkeletonData(false));
                if (!string.IsNullOrEmpty(AnimationName)) state.SetAnimation(0, AnimationName, loop);
                return state;
            }
        }

        private void Update()
        {
            // This only advances track times. spine-unity also applies the animation state to the
            // skeleton each frame, so in this stub an animation never changes slots or
            // attachments.
            if (skeletonDataAsset != null) AnimationState.Update(Time.deltaTime);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
    }

    /// <summary>
    /// In spine-unity, SkeletonGraphic derives from MaskableGraphic, not from SkeletonRenderer.
    /// </summary>
    public class SkeletonGraphic : SkeletonRenderer
    {
    }
}
