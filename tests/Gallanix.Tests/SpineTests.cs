/*
 * Tests the Spine helpers on a small skeleton built from inline JSON: seven slots, three skins and
 * two animations. WithSkeleton places a SkeletonAnimation on that data under the component being
 * tested. The first test checks animation durations, playing on a track with a time scale, the
 * current time, and rejection of unknown names, also with a SkeletonGraphic host. The second
 * checks that avatar features choose per-slot skin attachments and colours, partly from serialized
 * data.
 */
using System;
using System.Linq;
using Spine;
using Spine.Unity;
using TelneRen.Spine;
using UnityEngine;
using Xunit;

namespace Gallanix.Tests
{
    public class SpineTests : EngineTest
    {
        /// <summary>Slots s0..s6 with default attachments s{i}_0; "Skin 1" has s{i}_1 for all, "Skin 2" only s0_2.</summary>
        private static SkeletonDataAsset Data()
        {
            // Each attachment of a skin is named after its slot plus the skin's suffix, so the
            // chosen skin can be read off the attachment names.
            string Attachments(string skin, int slots) => string.Join(",", Enumerable.Range(0, slots).Select(i => $"\"s{i}\":{{\"s{i}\":{{\"name\":\"s{i}_{skin}\"}}}}"));
            string slots = string.Join(",", Enumerable.Range(0, 7).Select(i => $"{{\"name\":\"s{i}\",\"attachment\":\"s{i}\"}}"));
            // Animation lengths come from the last keyframe times: idle lasts 1.5 s and walk lasts
            // 0.8 s.
            string json = $"{{\"slots\":[{slots}],\"skins\":[{{\"name\":\"default\",\"attachments\":{{{Attachments("0", 7)}}}}}," +
                $"{{\"name\":\"Skin 1\",\"attachments\":{{{Attachments("1", 7)}}}}},{{\"name\":\"Skin 2\",\"attachments\":{{{Attachments("2", 1)}}}}}]," +
                "\"animations\":{\"idle\":{\"bones\":{\"root\":{\"rotate\":[{\"time\":0},{\"time\":1.5}]}}},\"walk\":{\"slots\":{\"s0\":{\"color\":[{\"time\":0.8}]}}}}}";
            var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.skeletonJSON = new TextAsset(json);
            return asset;
        }

        private static T WithSkeleton<T>(Action<T> setup = null) where T : Component
        {
            var skeleton = new GameObject("Skeleton").AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Data();
            // The skeleton is parented inside Make's setup callback, before the caller's own setup
            // runs.
            return Make<T>(t => { skeleton.transform.SetParent(t.transform); setup?.Invoke(t); });
        }

        [Fact]
        public void AnimationPlayerPlaysATrackWithItsTimeScale()
        {
            var player = WithSkeleton<SpineAnimationPlayer>();
            Assert.Equal(1.5f, player.GetAninmationDuration("idle"));
            Assert.Equal(0.8f, player.GetAninmationDuration("walk"), 3);

            player.Play(1, "walk", 2f, true);
            Assert.Equal("walk", player.currentAnimationName);
            Assert.Equal(2f, player.timeScale);
            EngineHost.Run(0.5f);
            // At time scale 2, 0.5 s gives a time of 1.0. That is past walk's 0.8 s length, so the
            // reported time is not wrapped.
            Assert.Equal(1f, player.currentAnimationTime, 3);

            player.timeScale = 0.5f;
            EngineHost.Run(1f);
            // Changing timeScale to 0.5 takes effect at once: 1 s more adds 0.5, giving 1.5.
            Assert.Equal(1.5f, player.currentAnimationTime, 3);

            // An unknown animation name throws and leaves the current animation unchanged.
            Assert.Throws<ArgumentException>(() => player.Play(1, "fly"));
            Assert.Equal("walk", player.currentAnimationName);

            var graphic = new GameObject("Graphic").AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = Data();
            // The same player works when the skeleton is a SkeletonGraphic; 0.5 s at the default
            // scale gives a time of 0.5.
            var uiPlayer = Make<SpineAnimationPlayer>(t => graphic.transform.SetParent(t.transform));
            uiPlayer.Play(0, "idle");
            EngineHost.Run(0.5f);
            Assert.Equal("idle", uiPlayer.currentAnimationName);
            Assert.Equal(0.5f, uiPlayer.currentAnimationTime, 3);
        }

        [Fact]
        public void AvatarSkinsEachFeatureSlotAndColoursTheFirstSix()
        {
            var features = Enumerable.Range(0, 7).Select(i =>
            {
                var feature = ScriptableObject.CreateInstance<AvatarFeature>();
                // Besides its real slot, each feature names a slot that does not exist and an
                // empty one, which the avatar must get past.
                feature.slotNames = new[] { "s" + i, "missing", "" };
                return feature;
            }).ToList();
            var skin = ScriptableObject.CreateInstance<AvatarSkin>();
            skin.featureData = features.Select((f, i) => new AvatarSkin.FeatureData { feature = f, vartiationIndex = i == 0 ? 2 : 0, color = Color.blue }).ToList();
            // An empty serialized string is accepted. The JSON that follows overrides only the
            // first feature, with variation 2 and red.
            skin.SetSerializedFeatures("");
            skin.SetSerializedFeatures("{\"featureData\":[{\"vartiationIndex\":2,\"color\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1}}]}");

            var avatar = WithSkeleton<SpineAvatar>(a => a.skin = skin);
            EngineHost.Step(0.01f);

            Skeleton skeleton = avatar.skeleton;
            // Feature 0 shows Skin 2's attachment, and the features at variation 0 show Skin 1's.
            Assert.Equal(new[] { "s0_2", "s1_1", "s2_1", "s3_1", "s4_1", "s5_1", "s6_1" }, skeleton.Slots.Items.Select(s => s.Attachment.Name));
            // Variation 0 is stored back as 1, matching the Skin 1 attachments.
            Assert.Equal(1, skin.featureData[1].vartiationIndex);
            Assert.Equal((1f, 0f, 0f), (skeleton.Slots.Items[0].R, skeleton.Slots.Items[0].G, skeleton.Slots.Items[0].B));
            Assert.Equal((0f, 0f, 1f), (skeleton.Slots.Items[5].R, skeleton.Slots.Items[5].G, skeleton.Slots.Items[5].B));
            // Slot 0 is red from the serialized data and slot 5 keeps its blue, but the seventh
            // slot gets this fixed colour instead of its blue.
            Assert.Equal((185f / 255f, 131f / 255f, 77f / 255f), (skeleton.Slots.Items[6].R, skeleton.Slots.Items[6].G, skeleton.Slots.Items[6].B));

            // Skin 2 has no attachment for s3, so that slot falls back to the default s3_0.
            avatar.SetFeatureSkin(features[3], "Skin 2");
            Assert.Equal("s3_0", skeleton.FindSlot("s3").Attachment.Name);
            avatar.SetFeatureSkin(features[0], "Skin 1");
            // A null skin name leaves slot s1 with its current s1_1 attachment.
            avatar.SetFeatureSkin(features[1], null);
            Assert.Equal(new[] { "s0_1", "s1_1", "s2_1", "s3_0", "s4_1", "s5_1", "s6_1" }, skeleton.Slots.Items.Select(s => s.Attachment.Name));
        }
    }
}
