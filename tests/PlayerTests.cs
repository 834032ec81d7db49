/*
 * Builds small physics rooms or loads the level world's test scene, then drives players with input
 * commands to check movement, grabbing, deaths, respawns, wearable items, the tracking camera and
 * controller vibration. Room starts the program and installs a SceneBuilder that lays a floor,
 * three spawn flags at x = 0, 3 and 6, a camera and a NotingGameManager. It then loads the scene
 * through that builder and respawns every player on the flags. The manager turns each death,
 * respawn and first input into a string, and tests assert on that log. TestLevel loads the
 * ready-made scene instead, and Put moves player 1 within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// A level's game manager that notes what the players tell it.
    public class NotingGameManager : GameManager
    {
        /// <summary>
        /// Entries read "death &lt;index&gt; &lt;type&gt;", "respawn &lt;index&gt;" or "input
        /// &lt;index&gt;", in call order.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public override void OnPlayerDeath(Player player, DeathType deathType) => Calls.Add("death " + player.PlayerIndex + " " + deathType);
        public override void OnPlayerRespawned(Player player) => Calls.Add("respawn " + player.PlayerIndex);
        public override void OnPlayerFirstInput(Player player) => Calls.Add("input " + player.PlayerIndex);
    }

    public class PlayerTests : GameTest
    {
        /// <summary>
        /// Assigned inside the scene builder, so it points at the manager of the room last loaded.
        /// </summary>
        NotingGameManager game;
        Player p1;

        /// The menu (whose managers stay for the levels), then a room: floor, spawn flags, camera, game manager and
        /// the players, respawned at the flags as a level's start does.
        void Room(int players = 1, Action build = null)
        {
            Program.Start();
            Run("wait 4");
            Player.PlayerCount = players;
            // Runs when TestLevel is loaded; the optional build callback adds extra objects after
            // the manager exists.
            SceneManager.SceneBuilder = name => // in the build list's place of the test scene
            {
                var floor = Scenes.Obj("Floor");
                floor.transform.position = new Vector3(0f, -.5f, 0f);
                floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 4f);
                // Flags stand three apart along x; respawned players stand at y = 0.73 on them,
                // player 2 on the flag at x = 3.
                for (int i = 0; i < 3; i++) Scenes.SpawnFlag(new Vector3(i * 3f, 0f, 0f));
                Scenes.GameCamera();
                game = Scenes.Obj("GameManager").AddComponent<NotingGameManager>();
                build?.Invoke();
            };
            SceneManager.LoadScene("TestLevel");
            Engine.Step();
            // After one engine step following the load, the players are placed on the builder's
            // flags, and each respawn reaches the manager's log.
            Player.RespawnAll();
            p1 = Player.GetByIndex(1);
        }

        static AudioSource Voice(Player p) => Scenes.Get<AudioSource>(p, "AudioSource_Voice");

        /// <summary>
        /// Returns the rigidbody so tests can set the box's velocity and position directly.
        /// </summary>
        static Rigidbody Box(string name, Vector3 position, Vector3 size)
        {
            var go = Scenes.Obj(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go.AddComponent<Rigidbody>();
        }

        [Fact]
        public void PlayersComeToExistWithColoursNamesIdsAndRagdolls()
        {
            Room(2);
            Assert.Equal(new[] { "Player 1", "Player 2" }, Player.AllPlayers.Select(p => p.name));
            Player p2 = Player.GetByIndex(2);
            // The body material at index 2 carries the player's colour.
            Assert.Equal(PlayerColors.GetPlayerColor(2), p2.GetComponentInChildren<SkinnedMeshRenderer>().materials[2].color);
            Assert.Equal(new short[] { 1, 21 }, Player.AllPlayers.Select(p => p.nwr_chest.Id));
            Assert.Equal(28, p2.Ragdoll.nwr_head.Id);
            Assert.Equal("Player 2 Ragdoll", p2.Ragdoll.name);
            // While the player lives, the ragdoll is kinematic and on the hidden layer.
            Assert.True(p2.Ragdoll.rb_chest.isKinematic);
            Assert.Equal(LayerHelper.HiddenLayer, p2.Ragdoll.gameObject.layer);
            Assert.Equal(new Vector3(3f, .73f, 0f), p2.transform.position);
            // Both respawns come from the RespawnAll call in Room.
            Assert.Equal(2, game.Calls.Count(c => c.StartsWith("respawn")));
        }

        [Fact]
        public void RollTurnsTheChestAndJumpPushesOffWhatTheFeetKick()
        {
            Room(2);
            Player p2 = Player.GetByIndex(2);
            // A small box at player 1's feet, pushed with force 3 when kicked.
            var ball = Box("Ball", new Vector3(.05f, .05f, .11f), new Vector3(.1f, .1f, .1f));
            ball.gameObject.AddComponent<AddForceOnKicked>().Force = 3f;
            Run("wait 0.5", "press 0 RollRight", "wait 0.1");
            // Holding RollRight spins the chest clockwise about z, past -5 rad/s within 0.1 s.
            Assert.True(p1.rb_chest.angularVelocity.z < -5f);
            Assert.InRange(p1.bp_ears.transform.localEulerAngles.y, 30f, 85f); // the ears swing back from 90 with the spin
            // Player 2 (input 1) jumps off the plain floor and plays the jump-success voice line.
            Run("release 0 RollRight", "press 1 Jump", "wait 0.1");
            Assert.True(p2.rb_chest.velocity.y > 6f, "kicked off the floor");
            Assert.StartsWith("V_JumpSuccess", Voice(p2).clip.name);
            // Player 1's spin and tilt are cleared so the feet face the ball before the jump.
            p1.rb_chest.angularVelocity = Vector3.zero;
            p1.transform.rotation = Quaternion.identity;
            Run("press 0 Jump", "wait 0.1");
            // One kick sends the ball down and the player up.
            Assert.True(ball.velocity.y < -5f, "the ball is kicked away from the feet");
            Assert.True(p1.rb_chest.velocity.y > 6f);
        }

        [Fact]
        public void GrabHoldsWhatTheHandsTouchAndLetsGo()
        {
            Room();
            var crate = Box("Crate", new Vector3(.22f, 1.02f, 0f), new Vector3(.3f, .3f, .6f));
            var modifier = crate.gameObject.AddComponent<PlayerGrabModifier>();
            modifier.CanBeGrabbed = true;
            Run("wait 0.2", "press 0 Grab", "wait 0.1");
            // The grab shows three ways: the arms report the body, a ConfigurableJoint on the
            // chest connects to it, and the modifier lists the player.
            Assert.Equal(crate, p1.arms.GetGrabbedRigidbody());
            Assert.Equal(crate, p1.rb_chest.GetComponent<ConfigurableJoint>().connectedBody);
            Assert.Equal(new[] { p1 }, modifier.GrabbingPlayers);
            // Letting go undoes all three, and the joint is removed.
            Run("release 0 Grab", "wait 0.1");
            Assert.Null(p1.arms.GetGrabbedRigidbody());
            Assert.Empty(modifier.GrabbingPlayers);
            Assert.Null(p1.rb_chest.GetComponent<ConfigurableJoint>());

            // Not grabbable: the hands close on nothing.
            modifier.CanBeGrabbed = false;
            Run("press 0 Grab", "wait 0.1");
            Assert.Null(p1.arms.GetGrabbedRigidbody());
        }

        [Fact]
        public void SweatyHandsTireUnderStrainAndGrabAgainLater()
        {
            Room();
            var crate = Box("Crate", new Vector3(.22f, 1.02f, 0f), new Vector3(.3f, .3f, .6f));
            // Grab is pressed and never released in this test, so the later regrab needs no new
            // input.
            Run("wait 0.2", "press 0 Grab", "wait 0.1");
            crate.velocity = new Vector3(2f, 0f, 0f); // nothing holds it back here: the grip takes the strain
            Run("wait 0.5");
            Assert.Equal(crate, p1.arms.GetGrabbedRigidbody()); // dry hands hold on

            // With sweaty hands the same strain breaks the grip within 0.3 s.
            Player.SetAllSweatyHands(true);
            Run("wait 0.3");
            Assert.Null(p1.arms.GetGrabbedRigidbody());
            // Stopping the crate and putting it back lets the still-held Grab catch it again
            // within 0.25 s.
            crate.velocity = Vector3.zero;
            crate.position = new Vector3(.22f, 1.02f, 0f);
            Run("wait 0.25");
            Assert.Equal(crate, p1.arms.GetGrabbedRigidbody());
        }

        [Fact]
        public void InputIsIgnoredWhilePausedAndTheFirstInputReachesTheGameManager()
        {
            Room();
            UIManager.Instance.PauseAllowed = true;
            Run("wait 1", "tap 0 Pause");
            Assert.True(UIManager.Instance.GameIsPaused);
            // Inputs pressed while paused leave the chest still and do not count as the first
            // input.
            Run("press 0 RollRight", "press 0 Jump", "wait 0.5");
            Assert.Equal(Vector3.zero, p1.rb_chest.angularVelocity);
            Assert.DoesNotContain("input 1", game.Calls);
            // Jump is released before unpausing while RollRight stays held; after resuming, the
            // held roll spins the chest and the manager hears of the first input exactly once.
            Run("release 0 Jump", "tap 0 Pause", "wait 0.2");
            Assert.False(UIManager.Instance.GameIsPaused);
            Assert.True(p1.rb_chest.angularVelocity.z < 0f);
            Assert.Single(game.Calls, "input 1");
        }

        [Fact]
        public void KillSwapsInTheRagdollWithThePoseAndVelocityAndScreams()
        {
            Room(1, () =>
            {
                var zone = Scenes.Obj("KillZone");
                // The build callback adds an out-of-bounds trigger at (6, -3, 0).
                zone.transform.position = new Vector3(6f, -3f, 0f);
                zone.AddComponent<BoxCollider>().isTrigger = true;
                zone.AddComponent<OutOfBoundsTrigger>();
            });
            Run("wait 0.2");
            // The velocity is set before the put, and the ragdoll later carries it over unchanged.
            p1.rb_chest.velocity = new Vector3(1f, -2f, 0f);
            Run("put Player 1 6 -3 0", "wait 0.05");
            Assert.True(p1.Dead);
            Assert.Contains("death 1 Falling", game.Calls);
            Assert.StartsWith("V_ScreamLong", Voice(p1).clip.name);
            // The dead body goes hidden and kinematic, while the ragdoll is shown on the default
            // layer, moving and posed where the body was, its head within 0.1.
            Assert.Equal(LayerHelper.HiddenLayer, p1.gameObject.layer);
            Assert.True(p1.rb_chest.isKinematic);
            PlayerRagdoll ragdoll = p1.Ragdoll;
            Assert.Equal(LayerHelper.DefaultLayer, ragdoll.gameObject.layer);
            Assert.False(ragdoll.rb_chest.isKinematic);
            Assert.Equal(new Vector3(1f, -2f, 0f), ragdoll.rb_chest.velocity);
            Assert.True((ragdoll.bp_head.transform.position - p1.bp_head.transform.position).magnitude < .1f);
            // The bubble particles move onto the ragdoll's mouth.
            Assert.Equal(ragdoll.MouthTransform, ragdoll.GetComponentInChildren<BubbleParticles>().transform.parent);
        }

        /// The level world's test scene (hazards, water, fire), as the dev command testLevel opens it.
        void TestLevel()
        {
            Program.Start();
            Run("wait 4");
            Player.PlayerCount = 1;
            SceneManager.LoadScene("TestLevel");
            Engine.Step();
            Run("wait 0.5");
            p1 = Player.GetByIndex(1);
        }

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal separator, so the command text is the
        /// same under any culture.
        /// </summary>
        void Put(Vector3 at) => Run(FormattableString.Invariant($"put Player 1 {at.x} {at.y} {at.z}"), "wait 0.1");

        [Fact]
        public void SpikesMakeTheBodyBleedAndKillThroughTheNeck()
        {
            TestLevel();
            Vector3 spikes = GameObject.Find("Spikes").transform.position;
            // At 0.9 above the spikes the body is pierced but lives, plays the non-lethal voice
            // line and bleeds at x beyond 5.
            Put(spikes + new Vector3(0f, .9f, 0f));
            Assert.True(p1.Alive);
            Assert.StartsWith("V_ImpaleNonLethal", Voice(p1).clip.name);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), ps => ps.name.StartsWith("Particles_Blood") && ps.transform.position.x > 5f);
            // At 0.2 above, the spikes kill with Impalement.
            Put(spikes + new Vector3(0f, .2f, 0f));
            Assert.Equal(DeathType.Impalement, p1.LastDeathType);
            Assert.True(p1.Dead);
        }

        [Fact]
        public void CrunchyNecksBreakWhenTheHeadIsKnockedAway()
        {
            Room();
            Run("wait 0.6");
            // With ordinary necks, a head flung at 6 units/s is survived.
            p1.rb_head.velocity = new Vector3(6f, 0f, 0f);
            Run("wait 0.2");
            Assert.True(p1.Alive);

            // Respawn first so the player starts fresh; the same blow with crunchy necks then
            // breaks the neck.
            Player.RespawnAll();
            Player.SetAllCrunchyNecks(true);
            Run("wait 0.1");
            p1.rb_head.velocity = new Vector3(6f, 0f, 0f);
            Run("wait 0.2");
            Assert.Contains("death 1 BrokenNeck", game.Calls);
        }

        [Fact]
        public void ABrokenLegGoesLimpAndNoLongerKicks()
        {
            Room();
            var ball = Box("Ball", new Vector3(.05f, .05f, .3f), new Vector3(.1f, .1f, .1f));
            ball.gameObject.AddComponent<AddForceOnKicked>().Force = 3f;
            Run("wait 0.5");
            // Breaking the left leg drops its shin spring to 1 while the right keeps 1000, and
            // plays the non-lethal pain line.
            p1.legs.BreakLeg(PlayerLegs.LegSide.Left);
            Assert.Equal(1f, Scenes.Get<HingeJoint>(p1.legs, "shin_L").spring.spring);
            Assert.Equal(1000f, Scenes.Get<HingeJoint>(p1.legs, "shin_R").spring.spring);
            Assert.StartsWith("V_ImpaleNonLethal", Voice(p1).clip.name);
            p1.transform.rotation = Quaternion.identity;
            Run("press 0 Jump", "wait 0.1");
            // The limp leg no longer kicks the ball, yet the jump still lifts the chest.
            Assert.Equal(Vector3.zero, ball.velocity);
            Assert.True(p1.rb_chest.velocity.y > 6f, "the good leg still jumps");
        }

        [Fact]
        public void DrowningAfterTenSecondsUnderWater()
        {
            TestLevel();
            Put(GameObject.Find("Water").transform.position + new Vector3(6f, 3f, 0f)); // under the surface at +5
            // 9.4 s plus Put's 0.1 s stays under the ten-second limit, so the player is alive and
            // breathing bubbles; 0.6 s more passes it, and the death type is Drowning.
            Run("wait 9.4");
            Assert.True(p1.Alive);
            Assert.True(p1.GetComponentInChildren<BubbleParticles>().GetComponent<ParticleSystem>().emission.enabled);
            Run("wait 0.6");
            Assert.Equal(DeathType.Drowning, p1.LastDeathType);
        }

        [Fact]
        public void BurningToDeathOnceTheBodyIsCharred()
        {
            Room();
            Scenes.Set(p1.flammable_head, "OverridePSMesh", null); // the flames take the head's shape
            Scenes.Set(p1.flammable_head, "debugIgniteNow", true);
            // Three seconds in, the player burns with a factor over 0.1 but lives; ten seconds
            // more and the manager logs a burning death.
            Run("wait 3");
            Assert.True(p1.Alive);
            Assert.True(p1.CurrentBurnFactor > .1f);
            Assert.StartsWith("V_ImpaleNonLethal", Voice(p1).clip.name); // the burn screams
            Run("wait 10");
            Assert.Contains("death 1 Burning", game.Calls);
            // The ragdoll's head takes the fire over and keeps it flaming.
            Run("wait 2");
            Transform head = p1.Ragdoll.flammable_head.transform;
            // The particles must be direct children of the ragdoll's head and still emitting.
            Assert.Contains(head.GetComponentsInChildren<ParticleSystem>(), ps => ps.transform.parent == head && ps.particleCount > 0);
        }

        [Fact]
        public void RespawnAtAFreeFlagAfterTheDelayWhileTheRagdollGoesUpInSmoke()
        {
            Room(2);
            Run("wait 0.2");
            // Killed directly; the ragdoll despawns after 0.5 s and the player respawns after 1 s.
            p1.Kill(DeathType.Explosion);
            p1.Ragdoll.DespawnAfterTime(0.5f);
            p1.RespawnAtRandomAvailableFlag(1f);
            Run("wait 0.6");
            var smoke = UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Single(ps => ps.name.StartsWith("Particles_RagdollDespawn"));
            // At 0.6 s the despawn smoke stands where the ragdoll lay, on the flag at x = 0, and
            // its hue matches player 1's colour to three decimals.
            Assert.Equal(new Vector3(0f, .73f, 0f), smoke.transform.position);
            Color.RGBToHSV(smoke.main.startColor.colorMax, out float hue, out _, out _);
            Color.RGBToHSV(PlayerColors.GetPlayerColor(1), out float playerHue, out _, out _);
            Assert.Equal(playerHue, hue, 3); // tinted with the player's colour
            Run("wait 0.3");
            // At 0.9 s the ragdoll is hidden again, but the respawn delay has not run out.
            Assert.Equal(LayerHelper.HiddenLayer, p1.Ragdoll.gameObject.layer);
            Assert.True(p1.Dead);
            // A unit crate blocks the flag at x = 0 just before the respawn at 1 s.
            Box("Crate", new Vector3(0f, .5f, 0f), Vector3.one);
            Run("wait 0.2");
            // A crate stands on the flag at 0 and player 2 on the one at 3: the flag at 6 is the free one.
            Assert.True(p1.Alive);
            Assert.Equal(new Vector3(6f, .73f, 0f), p1.transform.position);
            Assert.Equal("respawn 1", game.Calls.Last());
        }

        [Fact]
        public void APickupGivesTheJetpackThatFliesWhileJumpIsHeldUntilTheFuelIsGone()
        {
            // The build callback places a jetpack pickup at (0, 5, 0), and player 1 is put onto
            // it.
            Room(1, () => Scenes.Pickup((GameObject)Resources.Load("Prefabs/Items/ItemWearable_Jetpack"), new Vector3(0f, 5f, 0f)));
            Run("wait 0.2", "put Player 1 0 5 0", "wait 0.5");
            var jetpack = p1.GetComponentInChildren<ItemWearableJetpack>();
            // The wearable is parented to the player and the pickup is removed.
            Assert.Equal(p1.transform, jetpack.transform.parent);
            Assert.Null(GameObject.Find("ItemPickup_Jetpack"));
            Run("wait 0.5");
            Assert.Equal(Vector3.zero, p1.rb_chest.velocity);
            Run("press 0 Jump", "wait 1", "release 0 Jump", "wait 0.1");
            // Thrust is measured along the player's up axis, and after a second of Jump it must
            // exceed 10.
            float speed = Vector3.Dot(p1.rb_chest.velocity, p1.transform.up);
            Assert.True(speed > 10f, "thrust along the back: " + speed);
            Run("wait 0.5");
            // Half a second after release, the speed is unchanged to one decimal.
            Assert.Equal(speed, Vector3.Dot(p1.rb_chest.velocity, p1.transform.up), 1);
            Run("press 0 Jump", "wait 5.5");
            // Holding Jump for 5.5 s uses up the fuel: the jetpack is destroyed, so == null holds
            // under Unity's equality, and one despawn sound source is left in the scene.
            Assert.True(jetpack == null);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.name == "JetpackDespawn_SoundEffect");
        }

        [Fact]
        public void MagnetGlovesPullMagneticThingsWhileGrabIsHeld()
        {
            Room();
            var gloves = UnityEngine.Object.Instantiate(Scenes.MagnetGloves()).GetComponent<ItemWearableMagnetGloves>();
            // Given an owner by hand, the gloves turn off ordinary grabbing.
            gloves.ItemOwner = p1;
            Run("wait 0.2");
            Assert.False(p1.arms.GrabbingEnabled);
            Transform beam = Scenes.Get<MeshRenderer>(gloves, "MagnetBeam_R").transform;
            // The iron is 3 units down the right beam and Magnetic; the wood sits 2 above it
            // without that component.
            var iron = Box("Iron", beam.position + beam.forward * 3f, new Vector3(.5f, .5f, .5f));
            iron.gameObject.AddComponent<Magnetic>();
            var wood = Box("Wood", beam.position + beam.forward * 3f + Vector3.up * 2f, new Vector3(.5f, .5f, .5f));
            Run("wait 0.3");
            Assert.Equal(Vector3.zero, iron.velocity);
            // Holding Grab pulls the iron back along the beam at over 1 unit/s and leaves the wood
            // still, while the beam shows and ends at the iron.
            Run("press 0 Grab", "wait 0.3");
            Assert.True(Vector3.Dot(iron.velocity, beam.forward) < -1f);
            Assert.Equal(Vector3.zero, wood.velocity);
            Assert.True(Scenes.Get<MeshRenderer>(gloves, "MagnetBeam_R").gameObject.activeSelf);
            Assert.InRange(beam.localScale.z, .1f, 2.75f); // the beam ends at the iron
        }

        [Fact]
        public void TheCameraFramesTheEnabledTargetsAndAVolumeTurnsItsTargetOn()
        {
            CameraTarget lookout = null;
            Room(2, () =>
            {
                // A tracking target at y = 8, off at first, and a 3-unit volume at (-6, 4, 0) that
                // switches it on.
                lookout = Scenes.Obj("CameraTarget", Scenes.Obj("Lookout").transform).AddComponent<CameraTarget>();
                lookout.transform.parent.position = new Vector3(0f, 8f, 0f);
                Scenes.Set(lookout, "trackingEnabled", false);
                var volume = Scenes.Obj("CameraTargetVolume").AddComponent<CameraTargetVolume>();
                volume.transform.position = new Vector3(-6f, 4f, 0f);
                Scenes.Set(volume, "cameraTarget", lookout);
                Scenes.Set(volume, "volumeExtents", new Vector3(3f, 3f, 3f));
            });
            var camera = TrackingCamera.Instance.transform;
            Run("wait 3");
            // With players on the flags at 0 and 3, the camera centres at x = 1.5 and y = 0.73,
            // 2.5 back.
            Assert.Equal(1.5f, camera.position.x, 1);
            Assert.Equal(.73f, camera.position.y, 1);
            Assert.Equal(-2.5f, camera.position.z, 1);
            // Player 2 at x = 12 moves the centre to 6, halfway from player 1 at 0, and the camera
            // backs off past z = -7.
            Run("put Player 2 12 0.73 0", "wait 3");
            Assert.Equal(6f, camera.position.x, 1);
            Assert.True(camera.position.z < -7f, "zoomed out to fit both");

            // Player 1 in the volume turns the lookout on; the frame now spans y from 0.73 to 8,
            // so its middle is 8 - 7.27 / 2 ≈ 4.37, checked to whole units.
            Run("put Player 1 -6 4 0", "wait 3");
            Assert.True(lookout.TrackingEnabled);
            Assert.Equal(8f - (8f - .73f) / 2f, camera.position.y, 0);
            // After leaving the volume, tracking stays on after 1 s and is off by 2 s.
            Run("put Player 1 0 0.73 0", "wait 1");
            Assert.True(lookout.TrackingEnabled, "turns off after its delay");
            Run("wait 1");
            Assert.False(lookout.TrackingEnabled);
        }

        [Fact]
        public void ACameraTargetsOffsetMovesItsPointOnce()
        {
            Room(1, () =>
            {
                var lookout = Scenes.Obj("CameraTarget", Scenes.Obj("Lookout").transform).AddComponent<CameraTarget>();
                lookout.transform.parent.position = new Vector3(0f, 8f, 0f);
                Scenes.Set(lookout, "Offset", new Vector3(0f, 2f, 0f));
            });
            Run("wait 3");
            // Offset 2 lifts the point to 10; after 3 s the camera sits at (0.73 + 10) / 2 ≈ 5.37,
            // so the offset has been added once, not frame after frame.
            Assert.Equal((.73f + 10f) / 2f, TrackingCamera.Instance.transform.position.y, 1); // between the player and 8 + 2
        }

        [Fact]
        public void ControllersVibrateOnJumpsOnlyForPlayersWhoKeepVibrationOn()
        {
            Room(2);
            var pads = new[] { Rewired.ReInput.AddJoystick("Pad 1"), Rewired.ReInput.AddJoystick("Pad 2") };
            // Vibration is turned off for player 2 only and takes effect through ApplySettings.
            SaveLoad.Settings_ControllerVibration_P2 = false;
            SaveLoad.ApplySettings();
            Run("wait 0.5");
            // Jump is held on both pads directly, then six single steps record each pad's highest
            // motor-0 level.
            Rewired.ReInput.SetButton(0, "Jump", true);
            Rewired.ReInput.SetButton(1, "Jump", true);
            float[] most = new float[2];
            for (int frame = 0; frame < 6; frame++)
            {
                Engine.Step();
                for (int i = 0; i < 2; i++) most[i] = Mathf.Max(most[i], pads[i].GetVibration(0));
            }
            Assert.Equal(.55f, most[0], 2); // a successful jump
            // Player 2's pad stays at 0.
            Assert.Equal(0f, most[1]);
        }

        [Fact]
        public void AKickedPlayerIsKnockedAwayFromTheKicker()
        {
            Room(2);
            Player p2 = Player.GetByIndex(2);
            p1.transform.rotation = Quaternion.identity;
            // Player 2 is put just under player 1's feet; the jump kicks player 2 down faster than
            // 9 while player 1 rises.
            Run("wait 0.5", "put Player 2 0.1 -0.1 0", "press 0 Jump", "wait 0.1");
            Assert.True(p2.rb_chest.velocity.y < -9f, "kicked down, away from the kicker's feet");
            Assert.True(p1.rb_chest.velocity.y > 6f);
        }
    }
}
