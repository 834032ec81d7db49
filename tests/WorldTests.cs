/*
 * Exercises the physics and gameplay objects of the test level, reached from the menu by the
 * testLevel command. Each test finds scene objects by name, moves bodies with Put or put commands,
 * and advances time with waits or single Engine.Step calls. Many then tap Restart to check that
 * the world reset puts objects back. The objects covered are spikes, the sea mine, water, fire,
 * the reset registry, kill zones, the masher, the spring trap, spawners, the wormhole, vehicles
 * and props.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class WorldTests : GameTest
    {
        /// <summary>
        /// This is player 1 of the loaded level; Level sets it.
        /// </summary>
        Player p1;

        /// The test level as a user reaches it: the menu (its managers stay for the levels), then the dev command.
        void Level()
        {
            Player.PlayerCount = 1;
            Program.Start();
            Run("wait 4", "testLevel", "wait 1");
            Assert.Equal("TestLevel", SceneManager.GetActiveScene().name);
            p1 = Player.GetByIndex(1);
        }

        /// <summary>
        /// Find includes inactive objects and returns the first exact name match. First throws
        /// InvalidOperationException when nothing matches, so a renamed scene object fails the test
        /// here.
        /// </summary>
        static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>(true).First(c => c.name == name);

        /// <summary>
        /// Put moves the transform directly with z set to 0. For a Rigidbody it also replaces the
        /// velocity, so the default zero stops a moving body.
        /// </summary>
        void Put(Component c, float x, float y, Vector3 velocity = default)
        {
            c.transform.position = new Vector3(x, y, 0f);
            var rb = c.GetComponent<Rigidbody>();
            if (rb != null) rb.velocity = velocity;
        }

        [Fact]
        public void PlayerPutOntoSpikesDiesImpaledAndRestartBringsHimBack()
        {
            Level();
            // At (6, 0) he lands on the spikes, and a tenth of a second is enough to kill him.
            Put(p1, 6f, 0f);
            Run("wait 0.1");
            Assert.False(p1.Alive);
            Assert.Equal(DeathType.Impalement, p1.LastDeathType);
            var impaled = Scenes.Get<List<Collider>>(Find<Spikes>("Spikes"), "ImpaledColliders");
            Assert.Contains(p1.Ragdoll.GetBodyPartCollider(BodyPartType.Head), impaled); // the ragdoll's head stays on the spikes
            Run("wait 0.5", "tap 0 Restart", "wait 0.1");
            Assert.True(p1.Alive);
            Assert.Empty(Scenes.Get<List<Collider>>(Find<Spikes>("Spikes"), "ImpaledColliders"));
        }

        [Fact]
        public void SeaMineTouchedExplodesPushesBodiesAwayAndItsSpikesFlyAndKill()
        {
            Level();
            var crate = Find<Rigidbody>("Crate");
            // The crate goes left of the mine and gets one step to settle before the player's head
            // reaches the mine.
            Put(crate, 21.5f, -3.5f);
            Run("wait 0.02");
            Player.SetAllFrozen(false); // as his first input does
            Put(p1, 22.4f, -3.886f); // his head against the mine's left side
            Run("wait 0.2");
            Assert.False(Find<Rigidbody>("Head").gameObject.activeSelf);
            // The blast pushes the crate, which lies to the left, towards negative x. Each of the
            // four spikes flies out along its own up axis faster than 5.
            Assert.True(crate.velocity.x < -0.5f);
            var spikes = Enumerable.Range(0, 4).Select(i => Find<Rigidbody>("Spike_" + i)).ToArray();
            Assert.All(spikes, s => Assert.True(Vector3.Dot(s.velocity, s.transform.up) > 5f));
            Assert.False(p1.Alive);
            Assert.Equal(DeathType.Explosion, p1.LastDeathType);
            // Restart brings the Head body back and switches off the spikes that flew.
            Run("tap 0 Restart", "wait 0.1");
            Assert.True(Find<Rigidbody>("Head").gameObject.activeSelf);
            Assert.All(spikes, s => Assert.False(s.gameObject.activeSelf));
        }

        [Fact]
        public void BodyDroppedIntoWaterFloatsMakesWavesAndSplashes()
        {
            Level();
            var crate = Find<Rigidbody>("Crate");
            var water = Find<Water>("Water");
            // The crate is dropped at x 18, just above the surface, moving down at 4. Half a
            // second later it is under the water with a negative depth, wave points move faster
            // than 0.03, and a splash system has live particles.
            Put(crate, 18f, -0.2f, new Vector3(0f, -4f, 0f));
            Run("wait 0.5");
            Assert.True(Water.PointIsUnderwater(crate.position, out float depth) && depth < 0f);
            Assert.True(Water.ColliderIsInWater(crate.GetComponent<Collider>()));
            Assert.Contains(Scenes.Get<List<WaterPoint>>(water, "waterPoints"), p => Mathf.Abs(p.Velocity) > 0.03f);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), ps => ps.name.StartsWith("Particles_Splash") && ps.particleCount > 0);
            // After another second, buoyancy has it rising. The loop below steps until it stops
            // rising or leaves the water.
            Run("wait 1");
            Assert.True(crate.velocity.y > 0f);
            float deepest = crate.position.y;
            while (crate.velocity.y > 0f && Water.ColliderIsInWater(crate.GetComponent<Collider>())) Engine.Step();
            Assert.True(crate.position.y > -1.5f, "floated up from " + deepest + " to " + crate.position.y); // the surface is at -1
            Assert.False(Water.PointIsUnderwater(new Vector3(18f, 1f, 0f)));
        }

        [Fact]
        public void ABodyTakenOutOfTheWaterSidewaysIsNoLongerInIt()
        {
            Level();
            var crate = Find<Rigidbody>("Crate");
            // At (18, -3) it is counted in the water after a tenth of a second. Moving it out
            // sideways, not up through the surface, must also end that.
            Put(crate, 18f, -3f);
            Run("wait 0.1");
            Assert.True(Water.ColliderIsInWater(crate.GetComponent<Collider>()));
            Put(crate, 28f, -3f); // past the water's right side (x 26)
            Run("wait 0.1");
            Assert.False(Water.ColliderIsInWater(crate.GetComponent<Collider>()));
        }

        [Fact]
        public void LitFlammableBurnsSpreadsSmokesAndRestartPutsItOut()
        {
            Level();
            var crate = Find<Flammable>("WoodenCrate");
            var sausage = Find<Flammable>("Sausage_0");
            var platform = Find<Flammable>("BurningPlatform");
            Assert.True(platform.Ignited);
            Run("wait 1");
            // the platform's fire fills the particle cap that its volume gives, not only the default cap's 10
            Assert.Equal(platform.MaxFireParticles, platform.GetComponentsInChildren<ParticleSystem>().First(ps => ps.name.StartsWith("Particles_Fire(")).particleCount);
            Assert.False(crate.Ignited); // out of the platform's reach
            // At x 61.5 the crate lights within a second. Five more seconds spread the fire to
            // Sausage_0 and change the colour of the Mesh renderer's first material from white.
            Run("put WoodenCrate 61.5 0 0", "wait 1");
            Assert.True(crate.Ignited);
            Run("wait 5");
            Assert.True(sausage.Ignited);
            Assert.NotEqual(Color.white, Find<SkinnedMeshRenderer>("Mesh").materials[0].color);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), ps => ps.name.StartsWith("Particles_Fire_Smoke") && ps.particleCount > 0);
            // Restart puts out the fires that spread, zeroes their strength and moves the crate
            // back to x 66. The platform, lit from the start, stays lit.
            Run("tap 0 Restart");
            Assert.False(crate.Ignited);
            Assert.False(sausage.Ignited);
            Assert.Equal(0f, sausage.CurrentFireStrength);
            Assert.Equal(66f, crate.transform.position.x); // back where it was
            Assert.True(platform.Ignited);
        }

        [Fact]
        public void FireGoesOutWhenItsBodyIsShakenAndLeavesSmoke()
        {
            Level();
            var sausage = Find<Flammable>("Sausage_1");
            var body = sausage.GetComponent<Rigidbody>();
            Run("put WoodenCrate 61.5 0 0");
            while (!sausage.Ignited) Engine.Step();
            int smokeBefore = Object.FindObjectsOfType<ParticleSystem>().Count(ps => ps.name.StartsWith("Particles_Fire_Smoke"));
            // The shaking flips the body's x velocity between +3 and −3 on every step. It runs 60
            // steps, then up to 120 more until the fire goes out.
            for (int frame = 0; frame < 60; frame++)
            {
                body.velocity = new Vector3(frame % 2 == 0 ? 3f : -3f, 0f, 0f);
                Engine.Step();
            }
            Assert.True(sausage.Ignited); // a second's grace after lighting, then the shaking takes its strength
            for (int frame = 0; frame < 120 && sausage.Ignited; frame++)
            {
                body.velocity = new Vector3(frame % 2 == 0 ? 3f : -3f, 0f, 0f);
                Engine.Step();
            }
            Assert.False(sausage.Ignited);
            Assert.True(Object.FindObjectsOfType<ParticleSystem>().Count(ps => ps.name.StartsWith("Particles_Fire_Smoke")) > smokeBefore);
        }

        [Fact]
        public void WorldResetReachesSceneAndSpawnedResettablesAndDropsDestroyedOnes()
        {
            Level();
            // The reset list is a private static, reached by reflection. This is the live list, so
            // later checks see what ResetWorld changes in it.
            var list = (List<IWorldResettable>)typeof(WorldResetHandler).GetField("resettables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Contains(Find<Water>("Water"), list);
            Assert.Contains(Find<Spikes>("Spikes"), list);
            Run("wait 0.6");
            var spawned = Object.FindObjectsOfType<Carrot>().Where(c => c.name == "Carrot(Clone)").ToArray();
            Assert.True(spawned.Length >= 2);
            Assert.All(spawned, c => Assert.Contains(c, list));
            Assert.All(spawned, c => Assert.False(c.LockZPosition));
            // Destroy takes effect at the end of the frame, so one step runs first. ResetWorld
            // then drops the destroyed carrot and sets LockZPosition on the others.
            Object.Destroy(spawned[0].gameObject);
            Run("wait 0.02");
            WorldResetHandler.ResetWorld();
            Assert.DoesNotContain(list, r => r is Carrot c && c == spawned[0]);
            Assert.All(spawned.Skip(1), c => Assert.True(c.LockZPosition));
        }

        [Fact]
        public void KillZoneOutOfBoundsStalagmiteAndMasherKillOrRespond()
        {
            Level();
            // At (10, 0) he dies of falling. Later, at y -30, he dies again.
            Put(p1, 10f, 0f);
            Run("wait 0.1");
            Assert.False(p1.Alive);
            Assert.Equal(DeathType.Falling, p1.LastDeathType);
            Run("wait 3.5"); // the story manager restarts the world after a death
            Assert.True(p1.Alive);
            Put(p1, 0f, -30f);
            Run("wait 0.1");
            Assert.False(p1.Alive);

            var stalagmite = Find<Rigidbody>("Stalagmite");
            var crate = Find<Rigidbody>("Crate");
            // The crate gets x speed 1 at (34, 2) and is then stopped. Half a second later the
            // stalagmite has no parent and no constraints, and after its fall it is jointed to the
            // crate.
            Put(crate, 34f, 2f, new Vector3(1f, 0f, 0f));
            Run("wait 0.1");
            crate.velocity = Vector3.zero;
            Assert.NotNull(stalagmite.transform.parent);
            Run("wait 0.5");
            Assert.Null(stalagmite.transform.parent);
            Assert.Equal(RigidbodyConstraints.None, stalagmite.constraints);
            stalagmite.velocity = new Vector3(0f, -8f, 0f); // gravity's part: the stand-in has none
            Run("wait 0.5");
            Assert.Contains(stalagmite.GetComponents<ConfigurableJoint>(), j => j.connectedBody == crate);

            // The masher's end (held where it is: no contact solving) breaks what is in its squish bounds (y 3.75 to
            // 4.25) once its drive presses past the part's force: legs past 1500, a neck past 2500.
            var masher = Find<MasherHead>("MasherEnd");
            // These helpers read private fields by name: the masher end's compressionForce and the
            // legs' legBroken_L or legBroken_R flag.
            float Force() => Scenes.Get<float>(masher, "compressionForce");
            bool Broken(string side) => Scenes.Get<bool>(p1.legs, "legBroken_" + side);
            Run("tap 0 Restart");
            while (Force() > 0f) Engine.Step(); // the masher lifts
            Put(p1, 30f, 4.6f); // his legs in the bounds, his head above
            // Each pass checks, before its step, that fewer than 300 steps have run and the force
            // is under 1500. So the leg breaks only once the force reaches 1500.
            for (int f = 0; !Broken("L"); f++, Engine.Step()) Assert.True(f < 300 && Force() < 1500f);
            Assert.True(Force() >= 1500f && Broken("R") && p1.Alive);
            Run("tap 0 Restart");
            while (Force() > 0f) Engine.Step();
            // The same pattern with a 2500 limit ends in a broken-neck death.
            Put(p1, 30f, 3.62f); // his head in the bounds
            for (int f = 0; p1.Alive; f++, Engine.Step()) Assert.True(f < 300 && Force() < 2500f);
            Assert.True(Force() >= 2500f);
            Assert.Equal(DeathType.BrokenNeck, p1.LastDeathType);
        }

        [Fact]
        public void MasherAndBumperBarFollowTheirCurves()
        {
            Level();
            var masher = Scenes.Get<ConfigurableJoint>(Find<Masher>("Masher"), "MasherJoint");
            var bar = Find<ConfigurableJoint>("ShaftLower");
            var heights = new List<float>();
            var angles = new List<float>();
            // Forty samples 0.05 s apart cover 2 s of movement. DeltaAngle turns a 0 to 360 euler
            // angle into −180 to 180, so 315 reads as −45. The ranges ask for about ±1 in height
            // and ±45 degrees.
            for (int i = 0; i < 40; i++)
            {
                Run("wait 0.05");
                heights.Add(masher.targetPosition.y);
                angles.Add(Mathf.DeltaAngle(0f, bar.targetRotation.eulerAngles.z));
            }
            Assert.InRange(heights.Min(), -1.01f, -0.9f);
            Assert.InRange(heights.Max(), 0.9f, 1.01f);
            Assert.InRange(angles.Min(), -45.1f, -40f);
            Assert.InRange(angles.Max(), 40f, 45.1f);
            Assert.Equal(float.MaxValue, masher.yDrive.maximumForce);
        }

        [Fact]
        public void SpringTrapLaunchesBeachballBurstsAndRestartMakesItGrabbableAgain()
        {
            Level();
            var crate = Find<Rigidbody>("Crate");
            // A crate dropped onto the trap at (38, 0.9) is thrown upward faster than 50 within a
            // tenth of a second.
            Put(crate, 38f, 0.9f, new Vector3(0f, -1f, 0f));
            Run("wait 0.1");
            Assert.True(crate.velocity.y > 50f);
            var ball = Find<Beachball>("Beachball");
            Player.SetAllFrozen(false);
            // The ball bursts, so its collider turns off and it can no longer be grabbed. Restart
            // turns both back on.
            Put(p1, 46f, 0.7f); // his chest on the ball
            Run("wait 0.1");
            Assert.False(ball.GetComponent<Collider>().enabled);
            Assert.False(ball.GetComponent<PlayerGrabModifier>().CanBeGrabbed);
            Run("tap 0 Restart");
            Assert.True(ball.GetComponent<Collider>().enabled);
            Assert.True(ball.GetComponent<PlayerGrabModifier>().CanBeGrabbed);
        }

        [Fact]
        public void ACarrotLetGoIsLaunchedByTheSpringTrapInFull()
        {
            Level();
            var carrot = Find<Carrot>("Carrot");
            Player.SetAllFrozen(false);
            Put(p1, -20f, 0f);
            Put(carrot, -19.8f, 0.24f); // between his hands
            // Grab makes the carrot his grabbed body. After it is released and dropped on the
            // trap, it must still be launched faster than 50.
            Run("press 0 Grab", "wait 0.1");
            Assert.Equal(carrot.rb, p1.arms.GetGrabbedRigidbody());
            Run("release 0 Grab", "wait 0.1");
            Put(carrot, 38f, 0.9f, new Vector3(0f, -1f, 0f));
            Run("wait 0.1");
            Assert.True(carrot.rb.velocity.y > 50f, "as the crate: " + carrot.rb.velocity.y);
        }

        [Fact]
        public void SpawnersSpawnOnScheduleAndTheirTriggersRemoveWhatTheySpawned()
        {
            Level();
            // At 2.2 s there are four boulders, counting inactive ones, and exactly one is active
            // and falling faster than 4.
            Run("wait 2.2");
            var boulders = Object.FindObjectsOfType<Boulder>(true);
            Assert.Equal(4, boulders.Length);
            Assert.Single(boulders, b => b.gameObject.activeSelf && b.GetComponent<Rigidbody>().velocity.y < -4f);
            Run("wait 2");
            Assert.DoesNotContain(boulders, b => b.gameObject.activeSelf && b.transform.position.y < -5.6f);
            var seen = new HashSet<Carrot>();
            // The loop runs 300 single steps. Spawned carrots never exceed four alive, and none
            // stays below −5.6.
            for (int frame = 0; frame < 300; frame++)
            {
                Engine.Step();
                var live = Object.FindObjectsOfType<Carrot>().Where(c => c.name == "Carrot(Clone)").ToArray();
                Assert.InRange(live.Length, 0, 4);
                Assert.DoesNotContain(live, c => c.transform.position.y < -5.6f);
                seen.UnionWith(live);
            }
            Assert.True(seen.Count > 4); // the destroyer made room for more
            var clouds = Find<CloudSpawner>("CloudSpawner").transform.Cast<Transform>().Where(t => t.GetComponent<Cloud>() != null).ToArray();
            Assert.Equal(5, clouds.Length);
            Assert.All(clouds, c => Assert.InRange(c.position.x, -41f, 100f));
        }

        [Fact]
        public void WormholePullsBodiesSucksInTheCarrotAndCompletesTheLevelWhenThePlayerIsIn()
        {
            Level();
            var crate = Find<Rigidbody>("Crate");
            // At x 73 the crate is pulled left. A carrot at x 70 is sucked in and counted as
            // captured, but the level completes only once the player is put there too.
            Put(crate, 73f, 0f);
            Run("wait 0.5");
            Assert.True(crate.velocity.x < -1f);
            var carrot = Find<Carrot>("Carrot");
            Put(carrot, 70f, 0f);
            Run("wait 0.2");
            Assert.True(carrot.wormholeSuckableMesh.SuckedIntoWormhole);
            Assert.True(GameManagerStory.Instance.CarrotCaptured);
            Assert.False(GameManagerStory.Instance.LevelComplete);
            Player.SetAllFrozen(false);
            Put(p1, 70f, 0f);
            Run("wait 0.2");
            Assert.True(GameManagerStory.Instance.LevelComplete);
            Assert.Equal(1, Player.WormholeCapturedPlayerCount);
        }

        [Fact]
        public void JetskiDrivesWhileGrabbedUnderWater()
        {
            Level();
            var jetski = Find<Rigidbody>("Jetski");
            Player.SetAllFrozen(false);
            // The player and the jetski share (16, −3) under water. Without a grab the jetski does
            // not move right. After the grab it moves right faster than 3 and turns on camera
            // tracking.
            Put(p1, 16f, -3f);
            Put(jetski, 16f, -3f); // round his hands
            Run("wait 0.04");
            Assert.True(jetski.velocity.x < 0.1f);
            Run("press 0 Grab", "wait 0.3");
            Assert.Equal(jetski, p1.arms.GetGrabbedRigidbody());
            Assert.True(jetski.velocity.x > 3f);
            Assert.True(jetski.GetComponentInChildren<CameraTarget>().TrackingEnabled);
        }

        [Fact]
        public void KartWheelsMinecartPalmLeafFireworksCrowdAndSeaweedAct()
        {
            Level();
            var kart = Find<Rigidbody>("HotdogKart");
            var wheelModel = kart.GetComponentInChildren<HotdogKartWheel>().transform.Find("Model");
            // Pushing the kart right at speed 3 turns its wheel model 1 to 10 degrees about z in
            // half a second.
            kart.velocity = new Vector3(3f, 0f, 0f);
            Run("wait 0.5");
            Assert.InRange(wheelModel.localEulerAngles.z, 1f, 10f);

            var cart = Find<Rigidbody>("RailJoint");
            var railJoint = cart.GetComponent<ConfigurableJoint>();
            Run("wait 0.1");
            // The rail joint locks y with its anchor 0.6 up and keeps the anchor's x on the cart's
            // x, also after the cart moves.
            Assert.Equal(ConfigurableJointMotion.Locked, railJoint.yMotion);
            Assert.Equal(0.6f, railJoint.connectedAnchor.y, 2);
            Assert.Equal(cart.position.x, railJoint.connectedAnchor.x, 1);
            cart.velocity = new Vector3(2f, 0f, 0f);
            Run("wait 0.3");
            Assert.Equal(cart.position.x, railJoint.connectedAnchor.x, 1);
            Assert.NotEqual(0f, Find<MinecartWheel>("MinecartWheel").transform.localEulerAngles.z);

            var leaf = Find<PalmTreeLeaf>("PalmLeaf");
            var backLeaf = Find<PlayerGrabModifier>("PalmLeaf_Back"); // the tree is on the player's axis: only its leaves there can be grabbed
            Assert.False(backLeaf.CanBeGrabbed);
            // Without its joint the leaf leaves the tree and plays its sound. Restart later
            // reparents it to Trunk with a new joint.
            Object.Destroy(leaf.GetComponent<ConfigurableJoint>()); // past its break torque, as PhysX breaks a joint
            Run("wait 0.1");
            Assert.Null(leaf.transform.parent);
            Assert.True(leaf.GetComponent<AudioSource>().isPlaying);

            var fireworks = Find<Transform>("Fireworks").GetComponent<Fireworks>();
            var particles = Scenes.Get<GameObject>(fireworks, "ScoreParticles_A");
            Assert.False(particles.activeSelf);
            Player.SetAllFrozen(false);
            // Putting the player at (126, 0.5) switches on ScoreParticles_A, and Restart switches
            // it off.
            Put(p1, 126f, 0.5f);
            Run("wait 0.1");
            Assert.True(particles.activeSelf);

            Assert.Equal(6, Find<Crowd>("Crowd").transform.childCount);
            var bone = Find<Transform>("Bone_2");
            float angle = bone.localEulerAngles.z;
            Run("wait 0.3", "tap 0 Restart");
            Assert.NotEqual(angle, bone.localEulerAngles.z);
            Assert.Equal(Find<Rigidbody>("Trunk").transform, leaf.transform.parent);
            Assert.NotNull(leaf.GetComponent<ConfigurableJoint>());
            Assert.True(leaf.GetComponent<PlayerGrabModifier>().CanBeGrabbed);
            Assert.False(backLeaf.CanBeGrabbed);
            Assert.False(particles.activeSelf);
        }

        [Fact]
        public void MinecartOnASlopedRailIsHeldAlongTheSlope()
        {
            Level();
            // a rail laid 20 degrees up to the right, high above the floor, and the cart put above it
            var rail = Object.Instantiate(Find<MinecartRail>("MinecartRail"), new Vector3(110f, 20f, 0f), Quaternion.Euler(0f, 0f, 20f));
            var joint = Find<ConfigurableJoint>("RailJoint");
            Run("put Minecart 110 23.7 0", "wait 0.05");
            Assert.Equal(ConfigurableJointMotion.Locked, joint.yMotion);
            // The joint's anchor sits 0.5 along the rail's up from its origin. Its axis follows
            // the rail's right, whose y is sin 20°, about 0.342.
            Assert.Equal(0.5f, Vector3.Dot(joint.connectedAnchor - rail.transform.position, rail.transform.up), 2); // the height offset, off the rail
            Assert.Equal(rail.transform.right.y, joint.axis.y, 2);
        }

        [Fact]
        public void DirtBikeDrivesWhileGrabbedRopeSwingHangsAndScaffoldPanelsSizeThemselves()
        {
            Level();
            var bike = Find<DirtBike>("DirtBike");
            var swingArm = Find<Rigidbody>("SwingArm");
            Player.SetAllFrozen(false);
            Put(p1, 95f, 1f);
            Put(bike, 95f, 1f); // round his hands
            // Grabbing the bike turns its engine on and moves the swing arm right. Letting go
            // turns the engine off.
            Run("press 0 Grab", "wait 0.3");
            Assert.True(Scenes.Get<bool>(bike, "engineOn"));
            Assert.True(swingArm.velocity.x > 0.5f);
            Run("release 0 Grab", "wait 0.1");
            Assert.False(Scenes.Get<bool>(bike, "engineOn"));

            var rope = Find<Rope>("RopeSwing");
            var segments = rope.GetRopeSegments();
            // The pendulum hangs from the last of the five segments, more than one segment height
            // below it. The tube renderer draws the spline's points.
            Assert.Equal(5, segments.Count);
            var pendulum = Find<ConfigurableJoint>("Pendulum");
            Assert.Equal(segments.Last().GetComponent<Rigidbody>(), pendulum.connectedBody);
            Assert.True(pendulum.transform.position.y < segments.Last().transform.position.y - rope.SegmentHeight);
            Assert.Equal(6, rope.GetComponent<SplineMaker>().anchorPoints.Length); // a point a segment and the rope's end
            Assert.Equal(rope.GetComponent<SplineMaker>().points, rope.GetComponent<TubeRenderer>().points);

            // Autosizing scales panel A in x to 1 minus SidePanelsRightAngleGap and leaves panel B
            // at 1.
            ScaffoldPanel.AutosizeAllPanels();
            Assert.Equal(1f - ScaffoldPanel.SidePanelsRightAngleGap, Find<ScaffoldPanel>("ScaffoldPanel_A").transform.localScale.x, 3);
            Assert.Equal(1f, Find<ScaffoldPanel>("ScaffoldPanel_B").transform.localScale.x, 3);
        }
    }
}
