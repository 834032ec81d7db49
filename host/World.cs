// The level world's test scene "TestLevel": one of each hazard, launcher, water, fire, wormhole, vehicle and rig (only
// the objects and references the scripts read, as their prefabs held them), the prefabs these spawn, and the SeaMine's
// "Detonate" animation events. Reached with the dev command `testLevel`.
using System.Collections.Generic;
using System.Linq;
using MEC;
using SickDev.CommandSystem;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The Command attribute makes this a dev-console command. A script line "testLevel"
        /// reaches it through the default case of Program.Execute, which hands unknown commands to
        /// DevConsole.
        /// </summary>
        [Command("testLevel")]
        static void LoadTestLevel()
        {
            // Only loads when a UIManager exists; without one it logs and goes no further. With
            // one, the UIManager fades out to TestLevel, starting the transition at once.
            if (UIManager.Instance == null) Debug.Log("testLevel: from the menu (its managers stay for the levels)");
            else UIManager.Instance.FadeOutToScene("TestLevel", playTransitionImmediately: true);
        }

        /// <summary>
        /// These are made in RegisterWorldPrefabs and read by BuildTestLevel and BuildWater. They
        /// stay null until RegisterWorldPrefabs has run.
        /// </summary>
        static GameObject boulderPrefab, carrotPrefab, cloudPrefab, splashPrefab;

        static partial void RegisterWorldPrefabs()
        {
            // Fire and smoke are registered under Resources paths. The splash emitter is only kept
            // in splashPrefab, for BuildWater. Sizes and lifetimes are 0.6 and 1 s, 0.5 and 2 s,
            // and 0.2 and 0.5 s.
            Resources.Register("Prefabs/Particles/Particles_Fire", Emitter("Particles_Fire", 0.6f, 1f));
            Resources.Register("Prefabs/Particles/Particles_Fire_Smoke", Emitter("Particles_Fire_Smoke", 0.5f, 2f));
            splashPrefab = Emitter("Particles_Splash", 0.2f, 0.5f);
            boulderPrefab = Engine.Prefab("Boulder");
            // A sphere of size 1 gets a collider radius of 0.5.
            Solid(boulderPrefab, new Vector3(1f, 1f, 1f), sphere: true);
            boulderPrefab.AddComponent<Boulder>();
            carrotPrefab = CarrotProp(Engine.Prefab("Carrot"));
            cloudPrefab = Engine.Prefab("Cloud");
            // The cloud's x scale goes from 1 to 1.2 at 1 s and back to 1 at 2 s.
            Set(cloudPrefab.AddComponent<Cloud>(), "ScaleXVsTime", Curve(0f, 1f, 1f, 1.2f, 2f, 1f));
            // Removing the handler before adding it leaves a single subscription even when this
            // runs more than once, so one Detonate state starts one coroutine, not several.
            Animator.StatePlayed -= OnStatePlayed;
            Animator.StatePlayed += OnStatePlayed;
        }

        static partial void BuildTestLevel()
        {
            // A story level registers the full ghost prefab. Here a bare one is registered only
            // when Load finds none, so a ghost already registered stays.
            if (Resources.Load("Prefabs/Level/TimeAttackGhost") == null)
                Resources.Register("Prefabs/Level/TimeAttackGhost", Engine.Prefab("TimeAttackGhost"));
            // The two spawn flags are at x 0 and 2.
            SpawnFlag(new Vector3(0f, 0f, 0f));
            SpawnFlag(new Vector3(2f, 0f, 0f));
            GameCamera();
            BuildPlayerCorner();
            Obj("GameManager").AddComponent<GameManagerStory>();

            // Killing hazards
            var spikes = At(Obj("Spikes"), 6f, 0f);
            spikes.AddComponent<BoxCollider>().isTrigger = true;
            spikes.AddComponent<MeshCollider>();
            spikes.AddComponent<AudioSource>();
            spikes.AddComponent<Spikes>();
            var killZone = At(Obj("KillZone"), 10f, 0f);
            killZone.AddComponent<BoxCollider>().isTrigger = true;
            killZone.AddComponent<MeshRenderer>();
            killZone.AddComponent<LevelBlockKillZone>();
            // A 200 by 1 by 10 trigger 30 units below the origin, with OutOfBoundsTrigger.
            var outOfBounds = At(Obj("OutOfBounds"), 0f, -30f);
            outOfBounds.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 10f);
            outOfBounds.GetComponent<BoxCollider>().isTrigger = true;
            outOfBounds.AddComponent<OutOfBoundsTrigger>();
            BuildWater(At(Obj("Water"), 14f, -6f), 12f, 5f);
            // A 1-unit box with a Rigidbody; ResettableTransform goes on the crate's object.
            Solid(At(Obj("Crate"), 18f, 3f), Vector3.one).gameObject.AddComponent<ResettableTransform>();
            BuildSeaMine(At(Obj("SeaMine"), 23f, -5f));
            BuildMasher(At(Obj("Masher"), 30f, 4f));
            BuildStalagmite(At(Obj("StalagmiteBase"), 34f, 6f));

            // Launchers and movers
            var spring = At(Obj("SpringTrap"), 38f, 0f);
            // The spring is turned -90 degrees about x. Its platform height rises to 0.5 at 0.2 s
            // and drops back to 0 at 2 s.
            spring.transform.eulerAngles = new Vector3(-90f, 0f, 0f);
            spring.AddComponent<BoxCollider>();
            spring.AddComponent<AudioSource>();
            Set(spring.AddComponent<SpringTrap>(), "PlatformHeightVsTime", Curve(0f, 0f, 0.2f, 0.5f, 2f, 0f));
            BuildBumperBar(At(Obj("BumperBar"), 42f, 0f));
            var ball = Solid(At(Obj("Beachball"), 46f, 0f), Vector3.one, sphere: true).gameObject;
            ball.AddComponent<MeshRenderer>();
            ball.AddComponent<PlayerGrabModifier>();
            ball.AddComponent<Beachball>();
            // Boulders get an initial force of (0, -5, 0). The deactivator trigger sits 10 units
            // below the spawner, at (50, -5).
            var boulders = At(Obj("BoulderSpawner"), 50f, 5f).AddComponent<BoulderSpawner>();
            Set(boulders, "prefabSpawnedBoulder", boulderPrefab);
            Set(boulders, "InitialForce", new Vector3(0f, -5f, 0f));
            var deactivator = At(Obj("BoulderDeactivator"), 50f, -5f);
            deactivator.AddComponent<BoxCollider>().isTrigger = true;
            deactivator.AddComponent<BoulderDeactivator>();
            // The carrot spawner at (54, 5) has a scalar initial force of -5 and a rotation
            // swinging -20, 20, -20 over 2 s. Its destroyer is a 10-wide trigger 10 units below.
            var carrots = At(Obj("CarrotSpawner"), 54f, 5f).AddComponent<CarrotSpawner>();
            Set(carrots, "CarrotPrefab", carrotPrefab);
            Set(carrots, "InitialForce", -5f);
            Set(carrots, "TimeVsRot", Curve(0f, -20f, 1f, 20f, 2f, -20f));
            var destroyer = At(Obj("CarrotDestroyer"), 54f, -5f);
            destroyer.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 1f);
            destroyer.GetComponent<BoxCollider>().isTrigger = true;
            destroyer.AddComponent<CarrotDestroyer>();
            // The cloud bounds are children of the spawner, but At sets world positions, so they
            // sit at x -40 and 100 at height 30 wherever the spawner is. Each bound is 1 by 10 by
            // 10.
            var clouds = At(Obj("CloudSpawner"), 0f, 30f).AddComponent<CloudSpawner>();
            var start = At(Obj("StartBounds", clouds.transform), -40f, 30f).AddComponent<BoxCollider>();
            var end = At(Obj("EndBounds", clouds.transform), 100f, 30f).AddComponent<BoxCollider>();
            start.size = end.size = new Vector3(1f, 10f, 10f);
            Set(clouds, "StartBounds", start);
            Set(clouds, "EndBounds", end);
            Set(clouds, "CloudPrefabs", new List<GameObject> { cloudPrefab });
            Set(clouds, "MaxClouds", 5);
            // CloudMoveSpeed is a field set directly; the others go through Set. MaxClouds is 5,
            // and every cloud comes from the one cloud prefab.
            clouds.CloudMoveSpeed = 20f;

            // Fire: a burning platform lights what is put beside it (the crate, out of its reach at first), the crate the hotdog.
            var platform = At(Obj("BurningPlatform"), 60f, 0f);
            // The platform has a 2 by 0.5 by 1 box, and its Flammable is set to ignite on awake.
            // BurningPlatform is added after Fuel, so the Flammable and FireLog are already on the
            // object.
            platform.AddComponent<BoxCollider>().size = new Vector3(2f, 0.5f, 1f);
            Fuel(platform).IgnitedOnAwake = true;
            platform.AddComponent<BurningPlatform>();
            var crate = At(Obj("WoodenCrate"), 66f, 0f);
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<ResettableTransform>();
            Fuel(crate);
            // The layout along x is platform at 60, sausages at 62.5 and 63.5, hotdog at 63 and
            // crate at 66, so the sausages are nearer the fire than the crate.
            var hotdog = At(Obj("HotdogSausage"), 63f, 0f);
            // The hotdog's skinned mesh child gets a single plain material.
            At(Obj("Mesh", hotdog.transform), 63f, 0f).AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material() };
            for (int i = 0; i < 2; i++)
                Fuel(Solid(At(Obj("Sausage_" + i, hotdog.transform), 62.5f + i, 0f), Vector3.one, kinematic: true).gameObject);
            Set(hotdog.AddComponent<HotdogSausage>(), "BurnColor", Color.black);

            // A wormhole at x 70 and a loose carrot prop at 74.
            BuildWormhole(At(Obj("Wormhole"), 70f, 0f));
            CarrotProp(At(Obj("Carrot"), 74f, 0f));

            // Vehicles and rigs
            BuildJetski(At(Obj("Jetski"), 16f, -2f));
            // The floor is 40 wide and 1 high, centred at (110, -0.5). It spans x 90 to 130 with
            // its top at y 0, under the kart at 100 and the minecart at 110.
            var floor = At(Obj("Floor"), 110f, -0.5f).AddComponent<BoxCollider>();
            floor.size = new Vector3(40f, 1f, 1f);
            BuildHotdogKart(At(Obj("HotdogKart"), 100f, 0.5f));
            BuildMinecart(At(Obj("MinecartRail"), 110f, 0.1f), At(Obj("Minecart"), 110f, 0.6f));
            BuildPalmTree(At(Obj("PalmTree"), 120f, 0f));
            var fireworks = At(Obj("Fireworks"), 126f, 0.5f);
            fireworks.AddComponent<BoxCollider>().isTrigger = true;
            fireworks.AddComponent<Fireworks>();
            // Three bones at y -6, -5 and -4. The offset and amplitude arrays give one value per
            // bone in that order, so amplitudes rise 5, 10, 15 from bottom to top within a 2 s
            // sway period.
            var seaweed = At(Obj("Seaweed"), 20f, -6f).AddComponent<Seaweed>();
            Set(seaweed, "Bones", Enumerable.Range(0, 3).Select(i => At(Obj("Bone_" + i, seaweed.transform), 20f, -6f + i).transform).ToArray());
            Set(seaweed, "SwayPeriod", 2f);
            Set(seaweed, "BonesSwayPeriodOffset", new[] { 0f, 0.5f, 1f });
            Set(seaweed, "BonesSwayAmplitude", new[] { 5f, 10f, 15f });
            BuildDirtBike(At(Obj("DirtBike"), 95f, 1f));
            BuildRopeSwing(At(Obj("RopeSwing"), 136f, 6f));
            // Two thin 1 by 0.1 by 1 panels a unit apart, the second turned 90 degrees about y.
            var panelA = At(Obj("ScaffoldPanel_A"), 140f, 0f);
            var panelB = At(Obj("ScaffoldPanel_B"), 141f, 0f);
            panelB.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            foreach (var panel in new[] { panelA, panelB })
            {
                panel.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
                panel.AddComponent<MeshRenderer>();
                panel.AddComponent<ScaffoldPanel>();
            }
            // CrowdSingle is a prefab with a renderer. The crowd gets it, a size of 6 and three
            // colours.
            var single = Engine.Prefab("CrowdSingle");
            single.AddComponent<MeshRenderer>();
            var crowd = At(Obj("Crowd"), 130f, 0f).AddComponent<Crowd>();
            Set(crowd, "Prefab_CrowdSingle", single);
            Set(crowd, "CrowdSize", 6);
            crowd.CrowdColors = new[] { Color.red, Color.green, Color.blue };
            // Get reads the Crowd's CrowdMaterial field as it stands once the component is added,
            // and the CrowdManager gets that same reference.
            Set(crowd.gameObject.AddComponent<CrowdManager>(), "CrowdMaterial", Get<Material>(crowd, "CrowdMaterial"));
        }

        // ---- parts ----

        static GameObject At(GameObject go, float x, float y)
        {
            // Sets the world position at z 0, leaves rotation untouched, and returns the same
            // object so calls can nest as At(Obj(...), x, y).
            go.transform.position = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>
        /// A sphere collider takes only size.x, as a diameter: Vector3.one gives radius 0.5. A box
        /// takes the full size. The Rigidbody is returned so callers can set constraints or reach
        /// the object.
        /// </summary>
        static Rigidbody Solid(GameObject go, Vector3 size, bool sphere = false, bool kinematic = false)
        {
            if (sphere) go.AddComponent<SphereCollider>().radius = size.x / 2f;
            else go.AddComponent<BoxCollider>().size = size;
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = kinematic;
            return rb;
        }

        /// A Flammable as placed in a scene: no particle mesh override (the fire takes its collider's shape).
        static Flammable Fuel(GameObject go)
        {
            // OverridePSMesh is set to null explicitly. FireLog reads the Flammable through
            // GetComponent every frame, so the Flammable is added first.
            var flammable = go.AddComponent<Flammable>();
            Set(flammable, "OverridePSMesh", null);
            go.AddComponent<FireLog>();
            return flammable;
        }

        /// A curve through (time, value) pairs.
        static AnimationCurve Curve(params float[] tv) =>
            new AnimationCurve(Enumerable.Range(0, tv.Length / 2).Select(i => new Keyframe(tv[2 * i], tv[2 * i + 1])).ToArray());

        static GameObject Emitter(string name, float size, float lifetime)
        {
            var go = Engine.Prefab(name);
            // All three emitters start at zero speed; only size and lifetime differ.
            var main = go.AddComponent<ParticleSystem>().main;
            main.startSize = size;
            main.startLifetime = lifetime;
            main.startSpeed = 0f;
            return go;
        }

        static GameObject CarrotProp(GameObject go)
        {
            // The carrot's body comes first because Suckable reads the Rigidbody with
            // GetComponent, and the MeshRenderer must exist before it is passed in.
            Solid(go, new Vector3(0.3f, 1f, 0.3f));
            go.AddComponent<MeshRenderer>();
            go.AddComponent<PlayerGrabModifier>();
            go.AddComponent<SpringTrapForceModifier>();
            go.AddComponent<WaterBuoyancyModifier>();
            Suckable(go, go.GetComponent<MeshRenderer>());
            go.AddComponent<Carrot>();
            return go;
        }

        static WormholeSuckableMesh Suckable(GameObject go, Renderer renderer)
        {
            // The renderer's object gets a MeshFilter with an empty mesh. The WormholeSuckableMesh
            // goes on a new child and points back to the original renderer and to go's Rigidbody,
            // which is null when go has none.
            renderer.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var suckable = Obj("WormholeSuckableMesh", go.transform).AddComponent<WormholeSuckableMesh>();
            Set(suckable, "originalRenderer", renderer);
            suckable.OriginalRigidbody = go.GetComponent<Rigidbody>();
            return suckable;
        }

        /// The Water's mesh as its editor OnValidate saved it: a fill quad strip and two waterline strips.
        static void BuildWater(GameObject go, float width, float height)
        {
            // Four columns per unit plus one closing column. Width 12 gives ceil(48) + 1 = 49,
            // with x stepping 0.25 from 0 to 12.
            int xVerts = (int)Mathf.Ceil(width * 4f) + 1;
            var builder = new WaterMesh();
            // Four rows of xVerts vertices each, 196 for width 12. The rows are the bottom and top
            // edges at z -0.495, the top edge again, and a row at the top at z 0.5. Each UV is the
            // column index and the row's y.
            foreach (var (y, z) in new[] { (0f, -0.495f), (height, -0.495f), (height, -0.495f), (height, 0.5f) })
                for (int x = 0; x < xVerts; x++)
                    builder.AddVertex(new Vector3(width * x / (xVerts - 1), y, z), new Vector2(x, y));
            builder.GenerateTriangles(xVerts - 1, 1, xVerts);
            var mesh = new Mesh();
            // The mesh is passed by ref, so the filter gets whatever mesh Build leaves in the
            // variable.
            builder.Build(ref mesh);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            // Three box colliders, the first one a trigger; their sizes are left at default here.
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<BoxCollider>();
            go.AddComponent<BoxCollider>();
            var water = go.AddComponent<Water>();
            // Impact speeds from 0 to 10 map to 0 to 40 particles, max speed 0 to 5, max size 0.1
            // to 0.4 and volume 0 to 1. Pitch stays at 1.
            Set(water, "width", width);
            Set(water, "height", height);
            Set(water, "prefab_ps_splash", splashPrefab);
            Set(water, "ImpactSpeedVsParticleEmissionCount", Curve(0f, 0f, 10f, 40f));
            Set(water, "ImpactSpeedVsParticleEmissionSpeedMax", Curve(0f, 0f, 10f, 5f));
            Set(water, "ImpactSpeedVsParticleEmissionSizeMax", Curve(0f, 0.1f, 10f, 0.4f));
            Set(water, "ImpactSpeedVsVolume", Curve(0f, 0f, 10f, 1f));
            Set(water, "ImpactSpeedVsPitch", Curve(0f, 1f, 10f, 1f));
        }

        /// A sea mine moored on its chain: the head (held by the chain, so kinematic here), spikes and fracture cells
        /// that show on detonation.
        static void BuildSeaMine(GameObject go)
        {
            // With the mine at (23, -5), the chain link sits 0.5 above it and the head 1.5 above
            // it, jointed to the chain.
            var chain = Solid(At(Obj("ChainLink", go.transform), 23f, -4.5f), new Vector3(0.2f, 1f, 0.2f), kinematic: true);
            var head = Solid(At(Obj("Head", go.transform), 23f, -3.5f), Vector3.one, sphere: true, kinematic: true);
            head.gameObject.AddComponent<ConfigurableJoint>().connectedBody = chain;
            head.gameObject.AddComponent<WaterSubmersionChecker>();
            head.gameObject.AddComponent<CollisionEventRedirector>();
            // Four spikes turned 0, 90, 180 and 270 degrees about z, each placed 0.45 along its
            // own up from the head. The rotation is set first because transform.up depends on it.
            // Spike 0 lands at (23, -3.05) and spike 1 at (22.55, -3.5). All start inactive.
            var spikes = Enumerable.Range(0, 4).Select(i =>
            {
                var spike = Solid(Obj("Spike_" + i, go.transform), new Vector3(0.1f, 0.4f, 0.1f));
                spike.transform.eulerAngles = new Vector3(0f, 0f, 90f * i);
                spike.transform.position = head.position + spike.transform.up * 0.45f;
                spike.gameObject.AddComponent<SeaMineSpike>();
                Obj("BubblesTrail", spike.transform).AddComponent<ParticleSystem>();
                spike.gameObject.SetActive(false);
                return spike;
            }).ToArray();
            // Two 0.5-wide cells at x 22.75 and 23.25 together cover the head's 1-unit width.
            var cells = Enumerable.Range(0, 2).Select(i =>
            {
                var cell = Solid(At(Obj("FractureCell_" + i, go.transform), 22.75f + 0.5f * i, -3.5f), new Vector3(0.5f, 1f, 1f));
                cell.gameObject.SetActive(false);
                return cell;
            }).ToArray();
            // The Animator lets OnStatePlayed reach the mine through the animator's object.
            go.AddComponent<Animator>();
            var mine = go.AddComponent<SeaMine>();
            Set(mine, "seaMineHead", head);
            Set(mine, "chainLinks", new[] { chain });
            Set(mine, "seaMineSpikes", spikes);
            Set(mine, "fractureCells", cells);
            // Vibration strength falls from 1 at distance 0 to 0 at 4, the same distance as the
            // explosion radius.
            Set(mine, "explosionForce", 30f);
            Set(mine, "explosionRadius", 4f);
            Set(mine, "maxForcePerRBMass", 5f);
            Set(mine, "controllerVibrationDuration", 0.5f);
            Set(mine, "playerDistanceVsControllerVibrationStrength", Curve(0f, 1f, 4f, 0f));
        }

        /// The "Detonate" clip's animation events, in their order on the clip.
        static void OnStatePlayed(Animator animator, string state)
        {
            // The coroutine starts only for an animator whose object has a SeaMine, and only in
            // the Detonate state. CancelWith ties the coroutine to the mine's object.
            var mine = animator.GetComponent<SeaMine>();
            if (mine != null && state == "Detonate")
                Timing.RunCoroutine(Detonate(mine, animator).CancelWith(mine.gameObject));
        }

        static IEnumerator<float> Detonate(SeaMine mine, Animator animator)
        {
            // Waits one frame, then continues only if the animator is still in Detonate and the
            // head is still active. A state left, or a head switched off, during that frame ends
            // the coroutine with no explosion.
            yield return Timing.WaitForOneFrame;
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Detonate") || !Get<Rigidbody>(mine, "seaMineHead").gameObject.activeSelf) yield break;
            mine.ApplyExplosionForce();
            mine.ActivateExplosionPhysicsModel();
            mine.EjectSpikes();
        }

        static void BuildMasher(GameObject go)
        {
            // The masher end is a 1 by 0.3 by 1 body at (30, 3), one unit under the masher at (30,
            // 4). It carries the joint, the head and a spike trigger child.
            var end = Solid(At(Obj("MasherEnd", go.transform), 30f, 3f), new Vector3(1f, 0.3f, 1f));
            var joint = end.gameObject.AddComponent<ConfigurableJoint>();
            var head = end.gameObject.AddComponent<MasherHead>();
            Set(head, "squishBoundsSize", new Vector3(1f, 0.5f, 1f));
            Set(head, "neckBreakCompressionForce", 2500f); // the drive presses up to 5000 (its spring times the half length)
            Set(head, "legBreakCompressionForce", 1500f);
            var spikes = Obj("Spikes", end.transform);
            spikes.AddComponent<BoxCollider>().isTrigger = true;
            spikes.AddComponent<Spikes>();
            var masher = go.AddComponent<Masher>();
            Set(masher, "MasherEnd", end.gameObject);
            Set(masher, "MasherJoint", joint);
            // Normalized length goes from 0 to 1 at 0.5 s and back to 0 at 2 s; the launch sound
            // starts at 0.1 s.
            Set(masher, "NormalizedLengthVsTime", Curve(0f, 0f, 0.5f, 1f, 2f, 0f));
            Set(masher, "masherLaunchSoundStartTime", 0.1f);
            Set(masher, "masherAudioSource", go.AddComponent<AudioSource>());
        }

        static void BuildStalagmite(GameObject stalagmiteBase)
        {
            // The stalagmite is a child at the base's own position (34, 6), with every motion
            // frozen.
            var go = At(Obj("Stalagmite", stalagmiteBase.transform), 34f, 6f);
            Solid(go, new Vector3(0.5f, 2f, 0.5f)).constraints = RigidbodyConstraints.FreezeAll;
            go.AddComponent<AudioSource>();
            var impaler = go.AddComponent<Impaler>();
            // The box is 2 tall, so its bottom is 1 below the centre; the tip at -1.05 sits 0.05
            // past it and raycasts 0.3 downward. The prefall tilt goes 0, then 5 at 0.25 s, then 0
            // at 0.5 s.
            Set(impaler, "tipLocalPosition", new Vector3(0f, -1.05f, 0f));
            Set(impaler, "tipLocalDir", Vector3.down);
            Set(impaler, "tipRaycastLength", 0.3f);
            Set(go.AddComponent<Stalagmite>(), "PrefallTimeVsZRot", Curve(0f, 0f, 0.25f, 5f, 0.5f, 0f));
        }

        static void BuildBumperBar(GameObject go)
        {
            // Only the lower shaft gets a body and joint; the upper shaft is a plain child. The
            // angle swings from -45 to 45 and back over 2 s while the extension goes 0 to 1 and
            // back, neither of them free.
            var upper = Obj("ShaftUpper", go.transform);
            var lower = Obj("ShaftLower", go.transform);
            Solid(lower, new Vector3(0.5f, 2f, 0.5f));
            lower.AddComponent<ConfigurableJoint>();
            var bar = go.AddComponent<BumperBar>();
            Set(bar, "ShaftUpper", upper);
            Set(bar, "ShaftLower", lower);
            Set(bar, "TargetAngleVsTime", Curve(0f, -45f, 1f, 45f, 2f, -45f));
            Set(bar, "ExtensionVsTime", Curve(0f, 0f, 1f, 1f, 2f, 0f));
            Set(bar, "Freespinning", false);
            Set(bar, "FreeExtending", false);
        }

        /// A box mesh of the given size (for MeshColliders, whose bounds come from their mesh).
        static Mesh BoxMesh(Vector3 size)
        {
            // Corner i takes x from bit 0, y from bit 1 and z from bit 2, each ±0.5 before
            // scaling. i = 5 (binary 101) gives (0.5, -0.5, 0.5) times size. The mesh has vertices
            // only, which is enough for RecalculateBounds.
            var mesh = new Mesh { vertices = Enumerable.Range(0, 8).Select(i => Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f))).ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }

        static void BuildJetski(GameObject go)
        {
            // A 1.6 by 0.6 by 1 body. JetForceTransform is read from the Jetski right after it is
            // added, so that field must already be filled.
            Solid(go, new Vector3(1.6f, 0.6f, 1f));
            go.AddComponent<AudioSource>();
            go.AddComponent<WaterSubmersionChecker>();
            var jetski = go.AddComponent<Jetski>();
            Get<Transform>(jetski, "JetForceTransform").localEulerAngles = new Vector3(0f, 90f, 0f); // jets push along +x
            Set(jetski, "CamTarget", Obj("CameraTarget", go.transform).AddComponent<CameraTarget>());
            // Engine pitch goes from 0.8 at speed 0 to 1.5 at speed 10.
            Set(jetski, "Speed_Vs_Pitch_On", Curve(0f, 0.8f, 10f, 1.5f));
        }

        static void BuildHotdogKart(GameObject go)
        {
            // Wheels at x 99.3 and 100.7, height 0.25, each with a half-unit box mesh collider
            // whose bottom reaches y 0, the floor's top.
            Solid(go, new Vector3(2f, 0.5f, 1f));
            go.AddComponent<HotdogKart>();
            foreach (float x in new[] { -0.7f, 0.7f })
            {
                var wheel = At(Obj("Wheel", go.transform), 100f + x, 0.25f);
                wheel.AddComponent<MeshCollider>().sharedMesh = BoxMesh(new Vector3(0.5f, 0.5f, 0.5f));
                Obj("Model", wheel.transform).AddComponent<MeshRenderer>();
                wheel.AddComponent<HotdogKartWheel>();
            }
        }

        static void BuildMinecart(GameObject rail, GameObject cart)
        {
            // The spline runs between nodes at x -10 and 10, the same 20 units as the rail's box
            // mesh collider.
            var spline = rail.AddComponent<SplineMesh.Spline>();
            spline.AddNode(new SplineMesh.SplineNode(new Vector3(-10f, 0f, 0f), new Vector3(-5f, 0f, 0f)));
            spline.AddNode(new SplineMesh.SplineNode(new Vector3(10f, 0f, 0f), new Vector3(15f, 0f, 0f)));
            rail.AddComponent<MeshCollider>().sharedMesh = BoxMesh(new Vector3(20f, 0.2f, 1f));
            rail.AddComponent<MinecartRail>();
            // The wheels sit at x -0.4 and 0.4 from the cart's 110, each a 0.2-radius sphere.
            // wheels[0] and wheels[1] become wheel_L and wheel_R.
            var wheels = new[] { -0.4f, 0.4f }.Select(x =>
            {
                var wheel = At(Obj("MinecartWheel", cart.transform), 110f + x, 0.3f);
                wheel.AddComponent<SphereCollider>().radius = 0.2f;
                return wheel.AddComponent<MinecartWheel>();
            }).ToArray();
            // The rail joint child carries the cart's 1 by 0.5 by 1 body and joint; the cart
            // object itself gets no body here.
            var railJoint = Obj("RailJoint", cart.transform);
            Solid(railJoint, new Vector3(1f, 0.5f, 1f));
            railJoint.AddComponent<ConfigurableJoint>();
            var joint = railJoint.AddComponent<MinecartRailJoint>();
            Set(joint, "heightOffset", 0.5f);
            Set(joint, "railCheckDistanceMax", 2f);
            Set(joint, "railCheckAngleRange", 30f);
            Set(joint, "wheel_L", wheels[0]);
            Set(joint, "wheel_R", wheels[1]);
            Set(joint, "wheelAngSpeedFactor", 100f);
        }

        static void BuildDirtBike(GameObject go)
        {
            Solid(go, new Vector3(1f, 0.8f, 1f));
            // Seat and tank are bare colliders at x 94.8 and 95.3, each 0.4 by 0.2 by 0.5.
            var seat = At(Obj("Seat", go.transform), 94.8f, 1.5f).AddComponent<BoxCollider>();
            var tank = At(Obj("Tank", go.transform), 95.3f, 1.5f).AddComponent<BoxCollider>();
            seat.size = tank.size = new Vector3(0.4f, 0.2f, 0.5f);
            var swingArm = Solid(At(Obj("SwingArm", go.transform), 94.6f, 0.9f), new Vector3(0.1f, 0.1f, 0.1f));
            // Wheels are spheres of size 0.8 (radius 0.4) at x 96 and 94, height 0.45. The rear
            // one can be grabbed and its DirtBikeRearWheel Radius is 0.5. The bike is given the
            // rear wheel's component, not its body.
            var front = Solid(At(Obj("WheelFront", go.transform), 96f, 0.45f), new Vector3(0.8f, 0.8f, 0.8f), sphere: true);
            var rear = Solid(At(Obj("WheelRear", go.transform), 94f, 0.45f), new Vector3(0.8f, 0.8f, 0.8f), sphere: true);
            rear.gameObject.AddComponent<PlayerGrabModifier>().CanBeGrabbed = true;
            rear.gameObject.AddComponent<DirtBikeRearWheel>().Radius = 0.5f;
            Obj("CameraTarget", go.transform).AddComponent<CameraTarget>();
            var bike = go.AddComponent<DirtBike>();
            Set(bike, "seatCollider", seat);
            Set(bike, "tankCollider", tank);
            Set(bike, "swingArm", swingArm);
            Set(bike, "wheelFront", front);
            Set(bike, "wheelRear", rear.GetComponent<DirtBikeRearWheel>());
        }

        /// A rope of segments (made by the rope's own regenerate tool, as the editor saved them) with a swing below.
        static void BuildRopeSwing(GameObject go)
        {
            // The rope's root is a kinematic body. Mass per length goes from 0.2 down to 0.1 and
            // the max bend angle stays at 30. RegenerateRope is called once both curves are set.
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshFilter>();
            go.AddComponent<TubeRenderer>();
            go.AddComponent<SplineMaker>();
            var rope = go.AddComponent<Rope>();
            rope.LengthVsMass = Curve(0f, 0.2f, 1f, 0.1f);
            rope.LengthVsMaxBendAngle = Curve(0f, 30f, 1f, 30f);
            rope.RegenerateRope();
            // The pendulum is a 1 by 0.2 by 0.5 body with a joint, placed with an offset of 0.1.
            var pendulum = Obj("Pendulum", go.transform);
            Solid(pendulum, new Vector3(1f, 0.2f, 0.5f));
            pendulum.AddComponent<ConfigurableJoint>();
            var swing = go.AddComponent<RopeSwing>();
            Set(swing, "RopeSwingPendulum", pendulum);
            Set(swing, "PendulumOffset", 0.1f);
        }

        static void BuildPalmTree(GameObject go)
        {
            // The kinematic trunk is 0.4 by 4 by 0.4, centred at (120, 2). It spans y 0 to 4, so
            // the leaves at y 4 sit at its top.
            var trunk = Solid(At(Obj("Trunk", go.transform), 120f, 2f), new Vector3(0.4f, 4f, 0.4f), kinematic: true);
            // a leaf on the player's axis and one behind it
            foreach (var (name, position, onAxis) in new[] { ("PalmLeaf", new Vector3(121f, 4f, 0f), true), ("PalmLeaf_Back", new Vector3(119f, 4f, 0.5f), false) })
            {
                var leaf = Obj(name, trunk.transform);
                leaf.transform.position = position;
                Solid(leaf, new Vector3(2f, 0.2f, 0.5f));
                leaf.AddComponent<ConfigurableJoint>().connectedBody = trunk;
                leaf.AddComponent<NetworkRigidbody>();
                leaf.AddComponent<AudioSource>().clip = new AudioClip("SE_LeafBreak", 1f);
                leaf.AddComponent<RestPoseRecorder>();
                leaf.AddComponent<PlayerGrabModifier>();
                leaf.AddComponent<PalmTreeLeaf>().LeafIsInPlayerAxis = onAxis;
            }
            Set(go.AddComponent<PalmTree>(), "TrunkRigidbodies", new[] { trunk });
        }

        static void BuildWormhole(GameObject go)
        {
            // The model sits under Rotation, which sits under Scale. The wormhole's
            // rotationTransform and ScaleTransform fields point to these two levels. The particle
            // killer is a second trigger sphere, on a child.
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<AudioSource>();
            var scale = Obj("Scale", go.transform);
            var rotation = Obj("Rotation", scale.transform);
            var model = Obj("Model", rotation.transform).AddComponent<MeshRenderer>();
            Obj("SquashAndStretch", go.transform).AddComponent<Deform.SquashAndStretchDeformer>();
            var killer = Obj("ParticleKiller", go.transform).AddComponent<SphereCollider>();
            killer.isTrigger = true;
            var target = Obj("CameraTarget", go.transform).AddComponent<CameraTarget>();
            var wormhole = go.AddComponent<Wormhole>();
            Set(wormhole, "model", model);
            Set(wormhole, "rotationTransform", rotation.transform);
            Set(wormhole, "ScaleTransform", scale.transform);
            Set(wormhole, "particleKiller", killer);
            Set(wormhole, "cameraTarget", target);
            // Attraction falls from 10 at distance 0 to 0 at 5. Opening and suck-in go from 0 to 1
            // over 1 s; closing goes from 1 to 0.
            Set(wormhole, "attractorForceVsDistance", Curve(0f, 10f, 5f, 0f));
            Set(wormhole, "OpenAnim_Scale", Curve(0f, 0f, 1f, 1f));
            Set(wormhole, "suckInDepthAnim", Curve(0f, 0f, 1f, 1f));
            Set(wormhole, "ScaleCloseAnim_TimeVsScale", Curve(0f, 1f, 1f, 0f));
            // All four raycast rates are 10 per second.
            foreach (string f in new[] { "raycastsPerSecond_Idle", "raycastsPerSecond_SuckIn", "raycastsPerSecond_Closing", "raycastsPerSecond_Opening" })
                Set(wormhole, f, 10f);
        }
    }

    /// The renderer's part for the test level's fires (flames and their going out are what a player sees): a log line.
    class FireLog : MonoBehaviour
    {
        /// <summary>
        /// Starts false, so an object that is already burning logs "on fire" on its first Update.
        /// </summary>
        bool burning;

        void Update()
        {
            // Logs only when the state changes, as "<name>: on fire" or "<name>: fire out". It
            // needs a Flammable on the same object, which Fuel adds before it.
            bool now = GetComponent<Flammable>().Ignited;
            if (now != burning) Debug.Log(name + (now ? ": on fire" : ": fire out"));
            burning = now;
        }
    }
}
