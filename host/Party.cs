// The party scenes "Deathmatch_N", "Basketball_N" and "CarrotGrab_N" (the game manager, spawn flags, camera and each
// mode's pieces), the party prefabs, and the elements of the party menu and the party HUDs that WireUI does not make
// (arrays, labels, the images and texts that the screens read from their panels).
using System.Collections.Generic;
using System.Linq;
using SBM.UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// These prefabs are filled by RegisterPartyPrefabs and read by BuildPartyLevel, so
        /// registration must run before any party level is built. Otherwise Deathmatch fails at
        /// partyCarrotPickup.GetComponent, and the carrot spawner gets a null prefab.
        /// </summary>
        static GameObject partyCarrot, partyCarrotPickup, partyJetpackPickup;

        static partial void RegisterPartyPrefabs()
        {
            partyCarrot = PartyCarrot(Engine.Prefab("Carrot"));
            var egg = PartyCarrot(Engine.Prefab("EasterEgg")); // an egg is grabbed and counted in a basket as a carrot
            // The EasterEgg component is given three blank materials to choose among.
            Set(egg.AddComponent<EasterEgg>(), "easterEggMaterials", new[] { new Material(), new Material(), new Material() });
            Resources.Register("Prefabs/Level/EasterEgg", egg);
            // Carrot() makes "ItemConsumable_Carrot". PartyPickup keeps the part after the last
            // underscore, so the result is named "ItemPickup_Carrot".
            partyCarrotPickup = PartyPickup(Carrot());
            // The jetpack is only found if RegisterPlayerPrefabs has already registered it at this
            // path. When the lookup comes back null, Deathmatch spawns carrots alone.
            var jetpack = Resources.Load<GameObject>("Prefabs/Items/ItemWearable_Jetpack");
            partyJetpackPickup = jetpack != null ? PartyPickup(jetpack) : null;
        }

        /// <summary>
        /// Every mode gets the same floor, kill zone, four flags, tracking camera and manager
        /// object. Then "Deathmatch" and "Basketball" each return from their own branch, and any
        /// other mode string builds Carrot Grab.
        /// </summary>
        static partial void BuildPartyLevel(string mode, int level)
        {
            var ground = Obj("Ground");
            ground.transform.position = new Vector3(0f, -.5f, 0f);
            // The ground is centred half a unit down, so its top sits at y = 0 and it spans x from
            // -12 to 12.
            ground.AddComponent<BoxCollider>().size = new Vector3(24f, 1f, 4f);
            var killZone = Obj("KillZone"); // out of bounds: a body put here dies (a player) or despawns (the ball)
            // The kill zone is a 2×2×2 trigger ten units below the floor.
            killZone.transform.position = new Vector3(0f, -10f, 0f);
            var killBox = killZone.AddComponent<BoxCollider>();
            killBox.isTrigger = true;
            killBox.size = new Vector3(2f, 2f, 2f);
            killZone.AddComponent<OutOfBoundsTrigger>();
            // With i = 0..3 the flags stand at x = -4.5, -1.5, 1.5 and 4.5 on the floor, named
            // PlayerSpawnFlag_1 to _4.
            for (int i = 0; i < 4; i++)
                SpawnFlag(new Vector3(-4.5f + 3f * i, 0f, 0f)).name = "PlayerSpawnFlag_" + (i + 1);
            GameCamera();
            var manager = Obj("GameManager");

            if (mode == "Deathmatch")
            {
                var game = manager.AddComponent<GameManagerDeathmatch>();
                Set(game, "itemSpawnRate", DeathmatchItemSpawnRate.Normal);
                // The carrot pickup always goes in with priority 3. The jetpack is added with
                // priority 1 only when its prefab was found.
                var items = new List<ItemSpawnData> { new ItemSpawnData { Prefab = partyCarrotPickup.GetComponent<ItemPickupTrigger>(), SpawnPriority = 3 } };
                if (partyJetpackPickup != null)
                    items.Add(new ItemSpawnData { Prefab = partyJetpackPickup.GetComponent<ItemPickupTrigger>(), SpawnPriority = 1 });
                Set(game, "ItemsSpawnData", items);
                for (int i = 0; i < 3; i++)
                {
                    var point = Obj("ItemSpawnPoint_" + (i + 1));
                    // The three points alternate in height: (-3, 2.5), (0, 3.5) and (3, 2.5),
                    // because i % 2 lifts the middle one.
                    point.transform.position = new Vector3(-3f + 3f * i, 2.5f + (i % 2), 0f);
                    point.AddComponent<ItemSpawnPoint>();
                }
                // Returning here keeps Deathmatch free of goal lights, hoops and baskets.
                return;
            }

            // Basketball and Carrot Grab: a goal on each side with lights that take the colour of the side's team.
            foreach (string side in new[] { "L", "R" })
            {
                var light = Obj("GoalLight_" + side);
                // Lights, hoops and baskets all use x = -7 for the left side and x = 7 for the
                // right, so each side's pieces line up.
                light.transform.position = new Vector3(side == "L" ? -7f : 7f, 4.5f, 0f);
                light.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
                light.AddComponent<Light>();
                light.AddComponent<ApplyColorToMaterial>();
            }
            if (mode == "Basketball")
            {
                manager.AddComponent<GameManagerBasketball>();
                var ball = Obj("Basketball");
                ball.transform.position = new Vector3(0f, 3f, 0f);
                // The ball's sphere collider has a 0.3 radius.
                ball.AddComponent<SphereCollider>().radius = .3f;
                ball.AddComponent<Rigidbody>();
                ball.AddComponent<AudioSource>();
                ball.AddComponent<PlayerGrabModifier>();
                ball.AddComponent<AddForceOnKicked>().Force = 5f;
                ball.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                ball.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
                var basketball = ball.AddComponent<Basketball>();
                // On respawn the ball scales from 0 up to 1 over half a second. On despawn it
                // shrinks from 1 to 0 over 0.3 seconds.
                Set(basketball, "RespawnTimeVsScale", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.5f, 1f)));
                Set(basketball, "DespawnTimeVsScale", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(.3f, 0f)));
                // This makes three bounce clips, SE_BallBounce_1 to _3, each 0.3 seconds long.
                Set(basketball, "SoundEffects", Enumerable.Range(1, 3).Select(i => new AudioClip("SE_BallBounce_" + i, .3f)).ToList());
                // Bounce volume rises linearly from 0 at speed 0 to full at speed 10.
                Set(basketball, "CollisionSpeedVsVolume", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(10f, 1f)));
                foreach (string side in new[] { "L", "R" })
                {
                    var hoop = Obj("Hoop_" + side);
                    hoop.transform.position = new Vector3(side == "L" ? -7f : 7f, 3f, 0f);
                    hoop.AddComponent<AudioSource>();
                    var basketballHoop = hoop.AddComponent<BasketballHoop>();
                    Set(basketballHoop, "SE_ScoreBuzzer", new AudioClip("SE_ScoreBuzzer", 1.5f));
                    foreach (string particles in new[] { "ScoreParticles_A", "ScoreParticles_B" })
                        Get<GameObject>(basketballHoop, particles).SetActive(false); // shown by a score
                }
                return;
            }

            // Carrot Grab is reached by any mode string other than the two handled above.
            var carrotGrab = manager.AddComponent<GameManagerCarrotGrab>();
            foreach (string side in new[] { "L", "R" })
            {
                var basket = Obj("Basket_" + side);
                basket.transform.position = new Vector3(side == "L" ? -7f : 7f, 0f, 0f);
                var counter = basket.AddComponent<CarrotGrabBasket>();
                // Each basket counts within a 2×2×2 extent, offset one unit above its base at y =
                // 0.
                Set(counter, "volumeExtents", new Vector3(2f, 2f, 2f));
                Set(counter, "volumeOffset", new Vector3(0f, 1f, 0f));
                // Setting fields Basket_L and Basket_R hands each side's counter to the manager.
                Set(carrotGrab, "Basket_" + side, counter);
            }
            for (int i = 0; i < 4; i++)
                At(PartyCarrot(Obj("Carrot_" + (i + 1))), -3f + 2f * i, 2.5f).AddComponent<ResettableTransform>();
            var spawner = Obj("CarrotSpawner");
            spawner.transform.position = new Vector3(0f, 5f, 0f);
            var carrotSpawner = spawner.AddComponent<CarrotSpawner>();
            // The spawner drops copies of the registered party carrot, so RegisterPartyPrefabs
            // must have run.
            Set(carrotSpawner, "CarrotPrefab", partyCarrot);
            // The spawner's rotation swings from -30 at time 0 to 30 at 2 and back to -30 at 4.
            Set(carrotSpawner, "TimeVsRot", new AnimationCurve(new Keyframe(0f, -30f), new Keyframe(2f, 30f), new Keyframe(4f, -30f)));
        }

        /// A carrot: a light grabbable body that baskets count, locked to the play plane.
        static GameObject PartyCarrot(GameObject go)
        {
            var body = go.AddComponent<Rigidbody>();
            var collider = go.AddComponent<CapsuleCollider>();
            // The capsule is 0.4 tall with a 0.08 radius, a small, light shape.
            collider.radius = .08f;
            collider.height = .4f;
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material() };
            go.AddComponent<PlayerGrabModifier>().CanBeGrabbed = true;
            go.AddComponent<SpringTrapForceModifier>();
            go.AddComponent<WaterBuoyancyModifier>();
            // Add removes the blank bodies and renderers that WormholeSuckableMesh's defaults
            // would create. Its renderer and body are then pointed at the carrot's own.
            var suckable = Add<WormholeSuckableMesh>(Obj("WormholeSuckableMesh", go.transform));
            Set(suckable, "originalRenderer", renderer);
            suckable.OriginalRigidbody = body;
            go.AddComponent<Carrot>().LockZPosition = true;
            return go;
        }

        /// A pickup prefab that Deathmatch places at a free ItemSpawnPoint; touching it gives a copy of the item.
        static GameObject PartyPickup(GameObject itemPrefab)
        {
            // The name keeps the item name's last underscore part, so "ItemWearable_Jetpack" gives
            // "ItemPickup_Jetpack".
            var go = Engine.Prefab("ItemPickup_" + itemPrefab.name.Split('_').Last());
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = .3f;
            var pickup = go.AddComponent<ItemPickupTrigger>();
            // The item prefab must carry an Item component, or the pickup gets null.
            Set(pickup, "Prefab_Item", itemPrefab.GetComponent<Item>());
            // On pickup, the model shrinks from full size to nothing in 0.3 seconds.
            Set(pickup, "OnPickup_ModelScaleVsTime", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(.3f, 0f)));
            Set(pickup, "SE_Pickup", new AudioClip("SE_Pickup", .5f));
            // Link drops the blank particles child before pointing the field at the shared
            // particle prefab.
            Link(pickup, "Prefab_PickupParticles", Particles("Particles_Pickup"));
            return go;
        }

        // ---- the party menu screen and the party HUDs (in the Menu's UIManager) ----

        /// Gives the party screens what their scene held beyond WireUI's elements: the buttons on their panels with
        /// labels, the team faces, the level buttons and pictures, the HUD panels' images, texts and icon arrays.
        public static void WirePartyScreens(GameObject ui)
        {
            // Passing true also finds screens that are inactive, since menu screens start hidden.
            var party = ui.GetComponentInChildren<UIScreenPartyMode>(true);
            PartyBars(Get<UIBars>(party, "UI_Bars"));
            PartyPanel(party, "Panel_PlayerCount", ("Button_2Players", "2 Players"), ("Button_3Players", "3 Players"), ("Button_4Players", "4 Players"));
            PartyPanel(party, "Panel_GameMode", ("Button_Deathmatch", "Deathmatch"), ("Button_Basketball", "Basketball"), ("Button_CarrotGrab", "Carrot Grab"));
            // The team labels, and the faces below, are placed under the team select panel's own
            // transform.
            var teams = Get<UIRectLerper>(party, "Panel_TeamSelect").transform;
            PartyText("Label_Red", teams, "Red team").rectTransform.anchoredPosition = new Vector2(-60f, 60f);
            PartyText("Label_Blue", teams, "Blue team").rectTransform.anchoredPosition = new Vector2(60f, 60f);
            Set(party, "Images_TeamSelectFaceImage", Enumerable.Range(1, 4).Select(i =>
            {
                var face = PartyUI("Face_P" + i, teams).AddComponent<Image>();
                // The four faces form a column at x = -60, at y = -40, -80, -120 and -160.
                face.rectTransform.anchoredPosition = new Vector2(-60f, -40f * i);
                PartyText("Label", face.transform, "P" + i);
                return face;
            }).ToArray());
            var levels = Get<UIRectLerper>(party, "Panel_LevelSelect").transform;
            var buttons = Enumerable.Range(1, 5).Select(i => PartyButton("Button_Level" + i, levels, "Level " + i)).ToArray();
            // The loop links each pair of neighbours both ways, so Level1.Button_Right is Level2
            // and Level2.Button_Left is Level1, up to Level5.
            for (int i = 1; i < 5; i++)
            {
                buttons[i - 1].Button_Right = buttons[i];
                buttons[i].Button_Left = buttons[i - 1];
            }
            Set(party, "Buttons_LevelSelect", buttons);
            // Each level button gets its own picture child. The array order therefore matches
            // Buttons_LevelSelect.
            Set(party, "Images_LevelSelect", buttons.Select(b => PartyUI("Picture", b.transform).AddComponent<RawImage>()).ToArray());
            foreach (string mode in new[] { "Deathmatch", "Basketball", "CarrotGrab" })
                Set(party, "Sprites_LevelSelect_" + mode, Enumerable.Range(1, 5).Select(i => new Texture2D(1, 1) { name = mode + "_" + i }).ToArray());

            // The three HUDs share the bars, countdown, pause and round-over wiring. Deathmatch
            // then takes the lives branch, and the team modes take the score panels.
            foreach (UIScreenGameMode hud in new UIScreenGameMode[] { ui.GetComponentInChildren<UIScreenDeathmatch>(true),
                ui.GetComponentInChildren<UIScreenBasketball>(true), ui.GetComponentInChildren<UIScreenCarrotGrab>(true) })
            {
                PartyBars(Get<UIBars>(hud, "UI_Bars"));
                var countdown = Get<UICountdown>(hud, "UI_Countdown");
                countdown.gameObject.AddComponent<Text>();
                // The countdown grows to full size in 0.2 s, holds until 3 s, then shrinks away by
                // 3.5 s.
                Set(countdown, "CountdownScaleVsTime", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.2f, 1f), new Keyframe(3f, 1f), new Keyframe(3.5f, 0f)));
                PartyPanel(hud, "Panel_Pause", ("Button_Pause_Resume", "Resume"), ("Button_Pause_Menu", "Menu"));
                var roundOver = PartyPanel(hud, "Panel_RoundOver", ("Button_RoundOver_Restart", "Restart"), ("Button_RoundOver_Menu", "Menu"));
                // The winner text is moved under the round-over panel, so it appears and hides
                // with it.
                Get<Text>(hud, "Text_Winner").transform.SetParent(roundOver, false);
                if (hud is UIScreenDeathmatch)
                {
                    // Four lives panels, one per player, each get a Text_Lives child. The texts
                    // array follows the same order.
                    var lives = Enumerable.Range(1, 4).Select(i => PartyUI("Lives_P" + i, hud.transform).AddComponent<UIRectLerper>()).ToArray();
                    Set(hud, "PlayerLiveImages", lives);
                    Set(hud, "Texts_PlayerLives", lives.Select(l => PartyText("Text_Lives", l.transform, "")).ToArray());
                    // Continuing skips the team score panels, which Deathmatch does not have.
                    continue;
                }
                foreach (string side in new[] { "Left", "Right" })
                {
                    var panel = Get<UIRectLerper>(hud, "Panel_TeamScore_" + side).transform;
                    Get<Image>(hud, "Image_TeamColor_" + side).transform.SetParent(panel, false);
                    Get<Text>(hud, "Text_TeamScore_" + side).transform.SetParent(panel, false);
                    // Each side gets three player icons under its score panel.
                    Set(hud, "Image_TeamPlayerIcons_" + side, Enumerable.Range(1, 3).Select(i => PartyUI("Icon_" + i, panel).AddComponent<RawImage>()).ToArray());
                }
                if (hud is UIScreenCarrotGrab)
                    Get<UIRectLerper>(hud, "text_RoundTime_RectLerper").gameObject.AddComponent<Text>();
            }
        }

        static GameObject PartyUI(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the new child's local layout rather than its world position.
            go.transform.SetParent(parent, false);
            return go;
        }

        static Text PartyText(string name, Transform parent, string text)
        {
            var label = PartyUI(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        static UIButton PartyButton(string name, Transform parent, string label)
        {
            var go = PartyUI(name, parent);
            go.AddComponent<Image>();
            // The label is a child "Text", so the button's image stays on the button object
            // itself.
            PartyText("Text", go.transform, label);
            return go.AddComponent<UIButton>();
        }

        /// Puts a screen's buttons onto their panel, with an image for the panel and a label each, linked in order
        /// (down or right goes to the next).
        static Transform PartyPanel(UIScreen screen, string panel, params (string field, string label)[] buttons)
        {
            var lerper = Get<UIRectLerper>(screen, panel);
            // The Image is only added when missing, so a panel never gets two.
            if (lerper.GetComponent<Image>() == null) lerper.gameObject.AddComponent<Image>();
            UIButton previous = null;
            foreach (var (field, label) in buttons)
            {
                var button = Get<UIButton>(screen, field);
                button.transform.SetParent(lerper.transform, false);
                // A button's existing Text is reused when it has one. Otherwise a "Text" child is
                // made for the label.
                if (button.Text != null) button.Text.text = label;
                else PartyText("Text", button.transform, label);
                // Up and Left point back to the previous button, and Down and Right are cleared
                // until the next button fills them. For A, B, C this gives A→B→C going down, C→B→A
                // going up, and nothing past either end.
                button.Button_Up = button.Button_Left = previous;
                button.Button_Down = button.Button_Right = null;
                if (previous != null) previous.Button_Down = previous.Button_Right = button;
                previous = button;
            }
            return lerper.transform;
        }

        /// The bars' images fade their colour through a UIColorLerper each.
        static void PartyBars(UIBars bars)
        {
            foreach (string bar in new[] { "UIBar_Top", "UIBar_Bottom" })
            {
                var image = Get<RawImage>(bars, bar);
                // The check keeps one UIColorLerper per bar image, even if a bar already had one.
                if (image.GetComponent<UIColorLerper>() == null) image.gameObject.AddComponent<UIColorLerper>();
            }
        }
    }
}
