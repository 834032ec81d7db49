// The player prefabs (Resources "Prefabs/Player/Player" and "Prefabs/Player/PlayerRagdoll": the 13 body parts with
// their physics, joints and effects), the ragdoll despawn smoke, the wearable items, and the scene pieces a level puts
// around the players (spawn flags, the tracking camera, item pickups).
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterPlayerPrefabs()
        {
            // The project's collision matrix: hidden bodies (dead players, stowed ragdolls) touch nothing.
            for (int layer = 0; layer < 32; layer++) Physics.IgnoreLayerCollision(LayerHelper.HiddenLayer, layer);
            Resources.Register("Prefabs/Player/Player", Body(true));
            Resources.Register("Prefabs/Player/PlayerRagdoll", Body(false));
            Resources.Register("Prefabs/Particles/Particles_RagdollDespawn", Particles("Particles_RagdollDespawn"));
            Resources.Register("Prefabs/Items/ItemWearable_Jetpack", Jetpack());
        }

        /// The bunny: the chest is the root; head, arms and hips hang off a spine bone, the legs off the hips.
        static GameObject Body(bool player)
        {
            var root = Engine.Prefab(player ? "Player" : "PlayerRagdoll");
            var spine = Obj("Spine", root.transform);
            spine.transform.localEulerAngles = new Vector3(0f, 0f, 270f); // bone x runs down the body
            var head = Bone("Head", spine, new Vector3(-.386f, 0f, 0f));
            var mouth = Bone("Mouth", head, new Vector3(-.08f, -.1f, 0f));
            var ears = Bone("Ears", head, new Vector3(-.2f, 0f, 0f));
            var armUpperR = Bone("Arm_Upper_R", spine, new Vector3(-.1f, .1f, .12f));
            var armUpperL = Bone("Arm_Upper_L", spine, new Vector3(-.1f, .1f, -.12f));
            var armLowerR = Bone("Arm_Lower_R", armUpperR, new Vector3(0f, .15f, 0f));
            var armLowerL = Bone("Arm_Lower_L", armUpperL, new Vector3(0f, .15f, 0f));
            var hips = Bone("Hips", spine, new Vector3(.15f, 0f, 0f));
            hips.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.forward); // x up, y across, z forward
            var tail = Bone("Tail", hips, new Vector3(.05f, 0f, -.1f));
            GameObject[] thighs = new GameObject[2], shins = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                thighs[i] = Bone(i == 0 ? "Thigh_L" : "Thigh_R", hips, new Vector3(-.151f, i == 0 ? .114f : -.114f, 0f));
                thighs[i].transform.localEulerAngles = new Vector3(270f, 55f, 0f);
                shins[i] = Bone(i == 0 ? "Shin_L" : "Shin_R", thighs[i], new Vector3(-.328f, 0f, 0f));
                shins[i].transform.localEulerAngles = new Vector3(0f, 270f, 270f);
            }
            var model = Obj("Model", root.transform);
            var headband = Obj("Headband", head.transform);
            var bubbles = Obj("BubbleParticles", mouth.transform);
            var wormholeMesh = Obj("WormholeSuckableMesh", root.transform);
            var cameraTarget = Obj("CameraTarget", root.transform);

            // The parts: a rigidbody, a collider and a flammable each. Network bodies only where PlayerBody.PlayerIndex
            // numbers them (the player's chest, head and legs: ids 1-6; the ragdoll's parts but the tail: 7-18).
            var chest = Part(root, BodyPartType.Chest, Capsule(root, .15f, .45f, 1), 2f, true);
            Part(head, BodyPartType.Head, Sphere(head, .13f), .5f, true);
            Part(ears, BodyPartType.Ears, Capsule(ears, .04f, .25f, 0), .1f, !player);
            Part(armUpperR, BodyPartType.Arm_Upper_R, Capsule(armUpperR, .04f, .16f, 1), .1f, !player);
            Part(armUpperL, BodyPartType.Arm_Upper_L, Capsule(armUpperL, .04f, .16f, 1), .1f, !player);
            Part(armLowerR, BodyPartType.Arm_Lower_R, Capsule(armLowerR, .04f, .25f, 0), .1f, !player);
            Part(armLowerL, BodyPartType.Arm_Lower_L, Capsule(armLowerL, .04f, .25f, 0), .1f, !player);
            Part(hips, BodyPartType.Hips, Sphere(hips, .1f), .5f, !player);
            Part(tail, BodyPartType.Tail, Sphere(tail, .05f), .05f, false);
            foreach (var thigh in thighs) Part(thigh, thigh.name == "Thigh_L" ? BodyPartType.Thigh_L : BodyPartType.Thigh_R, Capsule(thigh, .05f, .3f, 0), .3f, true);
            foreach (var shin in shins) Part(shin, shin.name == "Shin_L" ? BodyPartType.Shin_L : BodyPartType.Shin_R, Capsule(shin, .045f, .3f, 0), .2f, true);

            // Joints: the neck and the limbs hold to the chest, the legs hinge at hips and knees.
            var neck = head.AddComponent<ConfigurableJoint>();
            neck.connectedBody = chest;
            foreach (var limb in new[] { ears, armUpperR, armUpperL, armLowerR, armLowerL, hips, tail })
                limb.AddComponent<ConfigurableJoint>().connectedBody = limb.transform.parent.GetComponentInParent<Rigidbody>();
            var hinges = new HingeJoint[4];
            for (int i = 0; i < 2; i++)
            {
                (hinges[i] = thighs[i].AddComponent<HingeJoint>()).connectedBody = hips.GetComponent<Rigidbody>();
                (hinges[2 + i] = shins[i].AddComponent<HingeJoint>()).connectedBody = thighs[i].GetComponent<Rigidbody>();
            }

            // Water: the chest (wetness), the mouth (drowning) and the shins (swimming).
            foreach (var part in new[] { root, mouth, shins[0], shins[1] }) part.AddComponent<WaterSubmersionChecker>();

            // Looks: body colour on material 2, the headband colour on material 1.
            var skin = model.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMaterials = new[] { new Material(), new Material(), new Material() };
            headband.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
            headband.AddComponent<PlayerHeadband>();
            bubbles.AddComponent<ParticleSystem>();
            var bubbleParticles = bubbles.AddComponent<BubbleParticles>();
            var suckable = Add<WormholeSuckableMesh>(wormholeMesh);
            Set(suckable, "originalRenderer", skin);
            suckable.OriginalRigidbody = chest;

            var body = player ? (PlayerBody)Add<Player>(root) : Add<PlayerRagdoll>(root);
            Link(body, "prefab_bloodParticles", Particles("Particles_Blood"));
            if (!player)
            {
                root.AddComponent<AudioSource>();
                Set(body, "SE_Collision", new AudioClip("SE_RagdollCollision", .3f));
                Set(body, "SE_SmokePoof", new AudioClip("SE_SmokePoof", .8f));
                Set(body, "CollisionSpeedVsVolume", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(15f, 1f)));
                Set(body, "Despawn_ScaleVsTime", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(.4f, 0f)));
                return root;
            }

            var p = (Player)body;
            foreach (string voice in new[] { "V_JumpFail", "V_JumpSuccess", "V_Impact", "V_ScreamShort", "V_ScreamLong", "V_ImpaleNonLethal", "V_ImpaleLethal" })
                Set(p, voice, Enumerable.Range(1, 3).Select(i => new AudioClip(voice + "_" + i, voice.Contains("Scream") ? 1.5f : .5f)).ToList());
            Set(p, "SE_Collision", new AudioClip("SE_Collision", .3f));
            Set(p, "SE_BoneBreak_Neck", new AudioClip("SE_BoneBreak_Neck", .4f));
            Set(p, "CollisionSpeedVsVolume", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(15f, 1f)));
            Set(p, "DrowningEnabled", true);
            Set(p, "BurningToDeathEnabled", true);
            Set(p, "mouthBubbleParticles", bubbleParticles);

            var arms = root.AddComponent<PlayerArms>();
            Set(arms, "GrabStaminaPoints_Vs_ParticleEmissionRate", new AnimationCurve(new Keyframe(0f, 30f), new Keyframe(1000f, 0f)));
            var legs = Add<PlayerLegs>(root);
            string[] hingeFields = { "thigh_L", "thigh_R", "shin_L", "shin_R" };
            for (int i = 0; i < 4; i++) Set(legs, hingeFields[i], hinges[i]);
            foreach (string clip in new[] { "SE_JumpSuccess", "SE_JumpFail", "SE_LegBreak" }) Set(legs, clip, new AudioClip(clip, .3f));
            root.AddComponent<PlayerInputHandler>();
            root.AddComponent<PlayerReplayRecorder>(); // editor-only: it removes itself elsewhere
            head.AddComponent<PlayerHead>();
            var playerEars = Add<PlayerEars>(root); // the ears swing back with the body's spin
            Set(playerEars, "CenterRigidBody", chest);
            Set(playerEars, "Ears", ears.transform);
            Set(playerEars, "AngVelVsEarAngle", new AnimationCurve(new Keyframe(-20f, -60f), new Keyframe(20f, 60f)));
            Set(Add<CameraTarget>(cameraTarget), "TrackedRigidbody", chest);
            return root;
        }

        static GameObject Bone(string name, GameObject parent, Vector3 localPosition)
        {
            var go = Obj(name, parent.transform);
            go.transform.localPosition = localPosition;
            return go;
        }

        static Collider Capsule(GameObject go, float radius, float height, int direction)
        {
            var c = go.AddComponent<CapsuleCollider>();
            c.radius = radius;
            c.height = height;
            c.direction = direction;
            return c;
        }

        static Collider Sphere(GameObject go, float radius)
        {
            var c = go.AddComponent<SphereCollider>();
            c.radius = radius;
            return c;
        }

        // The shape comes first: a Flammable requires a collider.
        static Rigidbody Part(GameObject go, BodyPartType type, Collider shape, float mass, bool networked)
        {
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = mass;
            go.AddComponent<BodyPart>().PartType = type;
            if (networked) go.AddComponent<NetworkRigidbody>().AutoAssignId = false; // ids come from the player index
            go.AddComponent<Flammable>();
            return rb;
        }

        /// Adds a component without the blank bodies, colliders, joints and renderers the inspector defaults would hang
        /// under it for its unassigned fields (the prefab's own parts are linked instead).
        static T Add<T>(GameObject go) where T : Component
        {
            var before = go.transform.Cast<Transform>().ToList();
            var c = go.AddComponent<T>();
            for (System.Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) is Component k && (k is Rigidbody || k is Collider || k is Joint || k is Renderer || k is Transform) && k.transform.parent == go.transform && !before.Contains(k.transform))
                    {
                        f.SetValue(c, null);
                        Object.DestroyImmediate(k.gameObject, true);
                    }
            return c;
        }

        /// Sets a GameObject or component field to a prefab or scene object, dropping the blank child the inspector
        /// defaults made for it.
        static void Link(Component owner, string field, object value)
        {
            var blank = Get<object>(owner, field) switch { GameObject g => g, Component c => c.gameObject, _ => null };
            if (blank != null && blank.transform.parent == owner.transform && blank.name == field)
                Object.DestroyImmediate(blank, true);
            Set(owner, field, value);
        }

        static GameObject Particles(string name)
        {
            var go = Engine.Prefab(name);
            go.AddComponent<ParticleSystem>();
            return go;
        }

        // ---- items ----

        public static GameObject Jetpack()
        {
            var go = Engine.Prefab("ItemWearable_Jetpack");
            go.AddComponent<AudioSource>().clip = new AudioClip("SE_JetpackLoop", 1f);
            var jetpack = go.AddComponent<ItemWearableJetpack>();
            jetpack.WearingBodyPart = BodyPartType.Chest;
            jetpack.OffsetPosition = new Vector3(-.2f, 0f, 0f); // on the back
            var exhaust = Get<GameObject>(jetpack, "ExhaustPoint");
            exhaust.transform.localPosition = new Vector3(0f, -.15f, 0f);
            exhaust.transform.localEulerAngles = new Vector3(90f, 0f, 0f); // blows down the back
            Set(jetpack, "DistanceToExhaust_Vs_BlowBackForce", new AnimationCurve(new Keyframe(0f, 20f), new Keyframe(2f, 0f)));
            Set(jetpack, "Despawn_TimeVsScale", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(.5f, 0f)));
            Link(jetpack, "Prefab_DespawnParticles", Particles("Particles_JetpackDespawn"));
            Set(jetpack, "SE_Despawn", new AudioClip("SE_JetpackDespawn", .5f));
            return go;
        }

        public static GameObject MagnetGloves()
        {
            var go = Engine.Prefab("ItemWearable_MagnetGloves");
            go.AddComponent<AudioSource>();
            var gloves = go.AddComponent<ItemWearableMagnetGloves>();
            gloves.WearingBodyPart = BodyPartType.Chest;
            gloves.OffsetPosition = new Vector3(-.25f, 0f, 0f); // at the hands
            foreach (string side in new[] { "R", "L" })
            {
                // Each beam leaves its glove along the forearm, away from the elbow.
                var beam = Get<MeshRenderer>(gloves, "MagnetBeam_" + side);
                beam.transform.SetParent(Get<GameObject>(gloves, "MagnetGlove_" + side).transform, false);
                beam.transform.localRotation = Quaternion.LookRotation(Vector3.left);
                beam.sharedMaterials = new[] { new Material() };
            }
            Set(gloves, "DistanceVsPullForce", new AnimationCurve(new Keyframe(0f, 40f), new Keyframe(20f, 5f)));
            Set(gloves, "SE_BeamHitDistanceVsPitch", new AnimationCurve(new Keyframe(0f, 1.5f), new Keyframe(20f, .8f)));
            Set(gloves, "SE_MagnetBeam", new AudioClip("SE_MagnetBeam", 1f));
            return go;
        }

        public static GameObject Carrot()
        {
            var go = Engine.Prefab("ItemConsumable_Carrot");
            go.AddComponent<ItemConsumableCarrot>();
            return go;
        }

        /// A floating pickup that gives a copy of the item prefab to the player who touches it.
        public static ItemPickupTrigger Pickup(GameObject itemPrefab, Vector3 position)
        {
            var go = Obj("ItemPickup_" + itemPrefab.name.Split('_').Last());
            go.transform.position = position;
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.GetComponent<SphereCollider>().radius = .3f;
            var pickup = go.AddComponent<ItemPickupTrigger>();
            Set(pickup, "Prefab_Item", itemPrefab.GetComponent<Item>());
            Set(pickup, "OnPickup_ModelScaleVsTime", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(.3f, 0f)));
            Set(pickup, "SE_Pickup", new AudioClip("SE_Pickup", .5f));
            Link(pickup, "Prefab_PickupParticles", Particles("Particles_Pickup"));
            return pickup;
        }

        /// The test level's player corner: a floor under the spawn flags, a box at the first player's hand, and to the left
        /// the jetpack and magnet gloves pickups with an iron block.
        static void BuildPlayerCorner()
        {
            At(Obj("SpawnFloor"), -3f, -.5f).AddComponent<BoxCollider>().size = new Vector3(14f, 1f, 4f);
            Solid(At(Obj("Box"), .22f, 1.02f), Vector3.one * .3f);
            Pickup(Jetpack(), new Vector3(-4f, .73f, 0f));
            Pickup(MagnetGloves(), new Vector3(-8f, .73f, 0f));
            Solid(At(Obj("Iron"), -8f, 5f), Vector3.one * 3f).gameObject.AddComponent<Magnetic>();
        }

        // ---- level pieces around the players ----

        /// A spawn flag with the trigger volume that tells whether a body stands on it.
        public static PlayerSpawnFlag SpawnFlag(Vector3 position)
        {
            var go = Obj("PlayerSpawnFlag");
            go.transform.position = position;
            var check = Obj("SpawnBlockCheck", go.transform);
            check.transform.localPosition = new Vector3(0f, 1f, 0f);
            var box = check.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(.6f, 1.4f, .6f);
            check.AddComponent<CollisionChecker>();
            return go.AddComponent<PlayerSpawnFlag>();
        }

        /// The game camera that frames the camera targets.
        public static TrackingCamera GameCamera()
        {
            var go = Obj("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 1f, -5f);
            go.AddComponent<Camera>();
            var camera = go.AddComponent<TrackingCamera>();
            Set(camera, "FastestTargetSpeedVsSmoothDampTime", new AnimationCurve(new Keyframe(0f, .3f), new Keyframe(20f, .1f)));
            go.AddComponent<ScreenshotCamera>();
            return camera;
        }
    }
}
