using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class EditorTests : GameTest
    {
        /// The level editor scene, reached from the menu (whose managers the players need).
        void Editor(int players = 1)
        {
            // PlayerCount is set before the menu starts. The menu is run for its managers, then
            // the scene is swapped and given half a second to load.
            Player.PlayerCount = players;
            Program.Start();
            Run("wait 5");
            SceneManager.LoadScene("LevelEditor");
            Run("wait 0.5");
        }

        /// <summary>
        /// Moves the mouse to grid cell (x, y), then left-clicks to place the selected block there.
        /// </summary>
        void Place(int x, int y) => Run("mouse " + x + " " + y, "key Mouse0");

        /// What `show` says a block holds (faces with their turn, top mesh, corner mesh).
        static string Holds(string block) => Program.Show(block).Split('\n').ElementAtOrDefault(1);

        /// <summary>
        /// Each face is listed with its euler turn. The unturned face carries no suffix.
        /// </summary>
        const string Front = "BlockFace(Clone)", Left = "BlockFace(Clone) (0.00, 90.00, 0.00)", Right = "BlockFace(Clone) (0.00, 270.00, 0.00)",
            Above = "BlockFace(Clone) (90.00, 0.00, 0.00)", Below = "BlockFace(Clone) (270.00, 0.00, 0.00)";

        static string Of(params string[] children) => "  holds: " + string.Join(", ", children);

        [Fact]
        public void BlocksShowFacesAndTopMeshesByTheirNeighboursAndFollowRotateDeleteAndMove()
        {
            Editor();
            Place(-1, 0);
            Place(0, 0);
            Place(1, 0);
            Place(0, 1);
            // Row ends show their outer side and a top mesh for their end. The middle has no Above
            // because 0 1 covers it, and the block on top has no Below.
            Assert.Equal(Of(Front, Left, Below, Above, "TopMeshLeft(Clone)"), Holds("Terrain -1 0"));
            Assert.Equal(Of(Front, Below), Holds("Terrain 0 0"));
            Assert.Equal(Of(Front, Right, Below, Above, "TopMeshRight(Clone)"), Holds("Terrain 1 0"));
            Assert.Equal(Of(Front, Left, Right, Above, "TopMeshUnitBlock(Clone)"), Holds("Terrain 0 1"));

            // A corner beside the row turns its open corner up and away; R cycles it clockwise.
            Run("click Button_TerrainCorner");
            Place(2, 0);
            Assert.Equal(Of("CornerRightUp(Clone)"), Holds("TerrainCorner 2 0"));
            Run("key R");
            Assert.Equal(Of("CornerRightDown(Clone)", "TopMeshRight(Clone)"), Holds("TerrainCorner 2 0"));
            Run("mouse 2 0", "key Mouse1"); // the corner took no face away, so its delete gives none back
            // The string splits into two parts only when Right appears exactly once.
            Assert.Equal(2, Holds("Terrain 1 0").Split(Right).Length); // one right face
            Run("click Button_Spikes");
            Place(5, 3);
            Run("key R");
            // R turns spikes by 90 degrees about z.
            Assert.Equal(new Vector3(0f, 0f, 90f), GameObject.Find("Spikes 5 3").transform.eulerAngles);

            // Deleting the block above the middle shows its top face again; moving the left block away its left face.
            Run("mouse 0 1", "key Mouse1");
            Assert.Null(GameObject.Find("Terrain 0 1"));
            Assert.Equal(Of(Front, Below, Above, "TopMeshMiddle(Clone)"), Holds("Terrain 0 0"));
            // A middle-button drag moves the block from -1 0 to -3 0.
            Run("mouse -1 0", "key Mouse2 down", "mouse -3 0", "key Mouse2 up");
            Assert.Null(GameObject.Find("Terrain -1 0"));
            Assert.Equal(Of(Front, Left, Right, Below, Above, "TopMeshUnitBlock(Clone)"), Holds("Terrain -3 0"));
            // The left face given back to 0 0 comes last, after the ones it kept, because children
            // are listed in the order they were added.
            Assert.Equal(Of(Front, Below, Above, Left, "TopMeshLeft(Clone)"), Holds("Terrain 0 0"));
        }

        [Fact]
        public void TabPlaysTheLevelWithPlayersAtTheFlagsAndTReturnsToEditing()
        {
            Editor(2);
            Run("click Button_KillZone");
            Place(0, -3);
            var killZone = GameObject.Find("KillZone 0 -3").GetComponent<MeshRenderer>();
            var text = GameObject.Find("InstructionsText").GetComponent<UnityEngine.UI.Text>();
            Run("key Tab");
            Assert.StartsWith("T - Return to level editor", text.text);
            Assert.False(killZone.enabled);
            foreach (PlayerSpawnFlag flag in Object.FindObjectsOfType<PlayerSpawnFlag>())
                Assert.Equal(flag.transform.position.x, Player.GetByIndex(flag.PlayerIndex).transform.position.x, 3);
            Run("put Player 1 6 6 0", "key R"); // R respawns the players at their flags
            Assert.Equal(PlayerSpawnFlag.GetSpawnFlagByPlayerIndex(1).transform.position.x, Player.GetByIndex(1).transform.position.x, 3);
            Run("key T");
            Assert.StartsWith("Tab - Test level", text.text);
            Assert.True(killZone.enabled);
            Assert.False(Object.FindObjectOfType<LevelEditorUI>().ToolboxIsOpen); // T in play mode only returns
            Run("key Y");
            Assert.Empty(Player.AllPlayers);
        }

        [Fact]
        public void GeneratorBuildsFiftyPlatformsOneAfterAnother()
        {
            Program.Start();
            SceneManager.LoadScene("LevelGenerator");
            Run("wait 0.1");
            var panels = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Platform_MidPanel(Clone)").ToList();
            // Each panel must start at least a unit past the previous one's right edge. For
            // example, a panel at x 10 with width 3 puts the next at 14 or beyond. The loop relies
            // on FindObjectsOfType giving the panels in creation order.
            Assert.Equal(50, panels.Count);
            foreach (Transform p in panels)
            {
                Assert.InRange(p.localScale.x, 1f, 8f);
                Assert.InRange(p.localScale.y, 1f, 20f);
            }
            for (int i = 1; i < panels.Count; i++)
                Assert.True(panels[i].position.x >= panels[i - 1].position.x + panels[i - 1].localScale.x + 1f);
        }
    }
}
