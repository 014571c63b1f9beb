using System.Collections.Generic;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using Gallanix.PlatformSystem;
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

        private static string Animation(Component c) => c.GetComponentInChildren<SpineAnimationPlayer>().currentAnimationName;

        [Fact]
        public void PlayerRunsJumpsOnceFallsAndLandsThroughOneWayPlatforms()
        {
            Box(Vector3.zero, new Vector3(40f, 1f, 2f));
            BoxCollider ledge = Box(new Vector3(6f, 4f, 0f), new Vector3(4f, 1f, 2f), "OneWayPlatform");
            Player player = MakePlayer(new Vector3(0f, 3f, 0f));
            AudioSource audio = player.CachedAudioSource;
            EngineHost.Run(0.2f);
            Assert.Equal("Fall", Animation(player));
            EngineHost.Run(1f);
            Assert.Equal(1.5f, player.transform.position.y, 3);
            Assert.Equal(("Land", "land"), (Animation(player), audio.clip.name));
            EngineHost.Run(1.2f);
            Assert.Equal("Idle", Animation(player));

            EngineHost.SetAxis("Horizontal", 1f);
            EngineHost.Run(1.2f);
            Assert.InRange(player.transform.position.x, 4f, 6f);
            Assert.Equal((1f, 0f), (player.xSpeed, player.transform.eulerAngles.y));
            Assert.Equal(("Run", "walk", true), (Animation(player), audio.clip.name, audio.isPlaying));
            EngineHost.SetAxis("Horizontal", 0f);
            EngineHost.Run(0.5f);

            EngineHost.SetButton("Jump", true);
            EngineHost.Step(1f / 60f);
            Assert.Equal(("Jump", "jump"), (Animation(player), audio.clip.name));
            EngineHost.SetButton("Jump", false);
            EngineHost.Run(0.3f);
            EngineHost.SetAxis("Horizontal", 1f);
            EngineHost.Step(1f / 60f);
            Assert.Equal(1.3f, player.xSpeed);
            EngineHost.SetAxis("Horizontal", 0f);
            EngineHost.SetButton("Jump", true);
            float peak = 0f;
            for (int i = 0; i < 90; i++)
            {
                EngineHost.Step(1f / 60f);
                peak = Mathf.Max(peak, player.transform.position.y);
            }
            Assert.InRange(peak, ledge.bounds.max.y + 1f, 7f);
            Assert.Equal(ledge.bounds.max.y + 1f, player.transform.position.y, 3);

            EngineHost.SetAxis("Horizontal", -1f);
            EngineHost.Run(0.3f);
            Assert.Equal(180f, player.transform.eulerAngles.y, 3);
        }

        [Fact]
        public void TongueAttacksTheNearestTargetWithACooldown()
        {
            Player player = MakePlayer(Vector3.zero);
            TongueWeapon tongue = player.weapon;
            var trigger = Child<TongueWeaponTrigger>(tongue.transform);
            EngineHost.Step(0.01f);
            BoxCollider far = Box(new Vector3(5f, 0f, 0f), Vector3.one, tag: "Enemy"), near = Box(new Vector3(0f, 3f, 0f), Vector3.one, tag: "IngredientBubble");
            trigger.SendMessage("OnTriggerEnter", far);
            trigger.SendMessage("OnTriggerEnter", near);
            trigger.SendMessage("OnTriggerEnter", Box(Vector3.one, Vector3.one));
            EngineHost.Step(0.01f);

            EngineHost.SetButton("Fire1", true);
            EngineHost.Run(0.05f);
            Near(Vector3.up, tongue.weaponRotationHolder.transform.forward);
            Assert.True(tongue.tongue.transform.localScale.x > 0f);
            EngineHost.Run(0.35f);
            Assert.Equal(0f, tongue.tongue.transform.localScale.x);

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
    }
}
