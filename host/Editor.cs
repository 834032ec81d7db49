// The level editor's scenes. "LevelEditor": a plain GameManager (it brings the players), two spawn flags, a camera
// over the grid (the keypad moves it), the LevelEditorUI with its toolbox buttons, and the LevelEditor with the five
// block prefabs (blank faces, top meshes and corners). "LevelGenerator": a camera and the LevelGenerator with its blank
// parts.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void BuildLevelEditor()
        {
            Obj("GameManager").AddComponent<GameManager>();
            SpawnFlag(new Vector3(-2f, 4f, 0f));
            SpawnFlag(new Vector3(2f, 4f, 0f));
            FixedCamera(new Vector3(0f, 2f, -20f));

            var ui = Obj("LevelEditorUI").AddComponent<LevelEditorUI>();
            var toolbox = Get<RectTransform>(ui, "ToolboxPanel");
            toolbox.sizeDelta = new Vector2(300f, 1080f);
            var buttons = Get<GameObject>(ui, "ToolboxButtonsPanel").transform;
            buttons.SetParent(toolbox, false);
            foreach (LevelBlockType type in Enum.GetValues(typeof(LevelBlockType)))
            {
                var go = new GameObject("Button_" + type, typeof(RectTransform));
                go.transform.SetParent(buttons, false);
                var tool = go.AddComponent<LevelEditorToolboxButton>();
                tool.BlockType = type;
                go.AddComponent<Button>().onClick.AddListener(tool.OnClick);
                Label(go.transform, "Text", type.ToString());
            }

            var terrain = Block<LevelBlockTerrain>("Terrain", "Prefab_BlockFace", "Prefab_TopMeshMiddle", "Prefab_TopMeshLeft", "Prefab_TopMeshRight", "Prefab_TopMeshUnitBlock");
            var corner = Block<LevelBlockTerrainCorner>("TerrainCorner", "Prefab_BlockFace", "Prefab_TopMeshMiddle", "Prefab_TopMeshLeft", "Prefab_TopMeshRight", "Prefab_TopMeshUnitBlock",
                "Prefab_CornerLeftUp", "Prefab_CornerLeftDown", "Prefab_CornerRightUp", "Prefab_CornerRightDown");
            var killZone = Engine.Prefab("KillZone");
            killZone.AddComponent<MeshRenderer>();
            killZone.AddComponent<BoxCollider>().isTrigger = true;
            var editor = Obj("LevelEditor").AddComponent<LevelEditor>();
            Set(editor, "UI", ui);
            Set(editor, "BlockPrefabs", new LevelBlock[] { terrain, corner, killZone.AddComponent<LevelBlockKillZone>(), Block<LevelBlockSpikes>("Spikes"), Block<LevelBlockSpring>("Spring") });
        }

        static partial void BuildLevelGenerator()
        {
            FixedCamera(new Vector3(0f, 0f, -20f));
            var generator = Obj("LevelGenerator").AddComponent<LevelGenerator>();
            foreach (string part in new[] { "Platform_MidPanel", "Platform_MidPanel_Right", "Platform_MidPanel_Left", "Platform_MidPanel_Top", "Platform_MidPanel_Bottom", "EdgeDetail_Left", "EdgeDetail_Mid", "EdgeDetail_Right" })
                Link(generator, part, Engine.Prefab(part));
        }

        /// A solid block prefab whose prefab fields hold blank prefabs named after them (without "Prefab_").
        static T Block<T>(string name, params string[] prefabFields) where T : LevelBlock
        {
            var go = Engine.Prefab(name);
            go.AddComponent<BoxCollider>();
            var block = go.AddComponent<T>();
            foreach (string field in prefabFields)
                Link(block, field, Engine.Prefab(field.Replace("Prefab_", "")));
            return block;
        }

        static void FixedCamera(Vector3 position)
        {
            var go = Obj("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = position;
            go.AddComponent<Camera>();
            go.AddComponent<ManualCameraControl>(); // the keypad moves it
        }
    }
}
