/*
 * Builds the visible geometry of a terrain block from instances of one face prefab plus a top-edge
 * mesh chosen from its terrain neighbours. OnPlaced drives the work: it shows this block's faces
 * on open sides, hides the matching faces of terrain neighbours, and then calls
 * UpdateTopMesh(true). UpdateTopMesh reads the eight surrounding cells through GetAdjacentBlock,
 * refreshes those neighbours once, and picks this block's top mesh. Every spawned face and top
 * mesh is parented to this block's transform, so it moves with the block.
 */
using UnityEngine;

///
/// Any block which is terrain.
///
public class LevelBlockTerrain : LevelBlock
{
    /// <summary>
    /// Assigned in the inspector. The single face prefab serves all six sides by rotation, and each
    /// top-mesh prefab matches one LevelBlockTerrain_TopMeshType other than None.
    /// </summary>
    [Header("Prefabs")] [SerializeField] private GameObject Prefab_BlockFace;
    [SerializeField] private GameObject Prefab_TopMeshMiddle;
    [SerializeField] private GameObject Prefab_TopMeshLeft;
    [SerializeField] private GameObject Prefab_TopMeshRight;
    [SerializeField] private GameObject Prefab_TopMeshUnitBlock;

    /// <summary>
    /// The face instance for each side, kept so that SetFace(side, false) can find and destroy it.
    /// A side whose face was never created stays null.
    /// </summary>
    private GameObject FaceFront;
    private GameObject FaceBack;
    private GameObject FaceLeft;
    private GameObject FaceRight;
    private GameObject FaceTop;
    private GameObject FaceBottom;

    /// <summary>
    /// The current top-edge mesh instance, replaced on each SetTopMesh call. It is protected, so
    /// derived types can reach it.
    /// </summary>
    protected GameObject TopMesh;

    /// <summary>
    /// Awake runs before any Start in the scene, so BlockType is already Terrain before other
    /// objects' Start methods run.
    /// </summary>
    private void Awake()
    {
        BlockType = LevelBlockType.Terrain;
    }

    /// Shortcut for creating a face.
    private GameObject CreateFace(LevelBlock_SideType faceSide)
    {
        // Each side spawns the same prefab at the block's centre, parented to the block, and
        // differs only in rotation. Back is 180 degrees about Y, Left is 90 and Right 270 about Y,
        // and Above is 90 and Below 270 about X. Diagonal sides such as UpperLeft match no branch
        // and return null.
        if (faceSide == LevelBlock_SideType.Front)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(0, 0, 0), transform);
        }
        
        if (faceSide == LevelBlock_SideType.Back)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(0, 180, 0), transform);
        }
        
        if (faceSide == LevelBlock_SideType.Left)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(0, 90, 0), transform);
        }
        
        if (faceSide == LevelBlock_SideType.Right)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(0, 270, 0), transform);
        }

        if (faceSide == LevelBlock_SideType.Above)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(90, 0, 0), transform);
        }
        
        if (faceSide == LevelBlock_SideType.Below)
        {
            return Instantiate(Prefab_BlockFace, transform.position, Quaternion.Euler(270, 0, 0), transform);
        }

        return null;
    }

    ///
    /// Shows or hides a face in a certain side of this block.
    ///
    /// For example, it the "side" passed is `Front`, it means that the block's front face will be either shown or hidden;
    /// 
    public virtual void SetFace(LevelBlock_SideType side, bool faceIsShown)
    {
        // Showing a side instantiates a face and stores it in that side's field. Diagonal sides
        // match no branch, so nothing is created for them.
        if (faceIsShown == true)
        {
            if (side == LevelBlock_SideType.Front)
            {
                FaceFront = CreateFace(LevelBlock_SideType.Front);
            }
            else if (side == LevelBlock_SideType.Back)
            {
                FaceBack = CreateFace(LevelBlock_SideType.Back);
            }
            else if (side == LevelBlock_SideType.Left)
            {
                FaceLeft = CreateFace(LevelBlock_SideType.Left);
            }
            else if (side == LevelBlock_SideType.Right)
            {
                FaceRight = CreateFace(LevelBlock_SideType.Right);
            }
            else if (side == LevelBlock_SideType.Above)
            {
                FaceTop = CreateFace(LevelBlock_SideType.Above);
            }
            else if (side == LevelBlock_SideType.Below)
            {
                FaceBottom = CreateFace(LevelBlock_SideType.Below);
            }
        }
        else
        {
            // Hiding destroys the stored face only when one exists, so hiding a side that was
            // never shown does nothing. Unity performs the destroy at the end of the frame.
            if (side == LevelBlock_SideType.Front)
            {
                if (FaceFront != null) Destroy(FaceFront.gameObject);
            }
            else if (side == LevelBlock_SideType.Back)
            {
                if (FaceBack != null) Destroy(FaceBack.gameObject);
            }
            else if (side == LevelBlock_SideType.Left)
            {
                if (FaceLeft != null) Destroy(FaceLeft.gameObject);
            }
            else if (side == LevelBlock_SideType.Right)
            {
                if (FaceRight != null) Destroy(FaceRight.gameObject);
            }
            else if (side == LevelBlock_SideType.Above)
            {
                if (FaceTop != null) Destroy(FaceTop.gameObject);
            }
            else if (side == LevelBlock_SideType.Below)
            {
                if (FaceBottom != null) Destroy(FaceBottom.gameObject);
            }
        }
    }

    protected void SetTopMesh(LevelBlockTerrain_TopMeshType topMeshType)
    {
        // The previous top mesh is removed first, so each call spawns at most one new instance.
        // None spawns nothing and only leaves the removal.
        if (TopMesh != null)
        {
            Destroy(TopMesh.gameObject);
        }

        // The matching prefab is instanced at the block's position with no rotation and parented
        // to the block.
        if (topMeshType == LevelBlockTerrain_TopMeshType.LeftCorner)
        {
            TopMesh = Instantiate(Prefab_TopMeshLeft, transform.position, Quaternion.identity, transform);
        }

        if (topMeshType == LevelBlockTerrain_TopMeshType.Middle)
        {
            TopMesh = Instantiate(Prefab_TopMeshMiddle, transform.position, Quaternion.identity, transform);
        }

        if (topMeshType == LevelBlockTerrain_TopMeshType.RightCorner)
        {
            TopMesh = Instantiate(Prefab_TopMeshRight, transform.position, Quaternion.identity, transform);
        }

        if (topMeshType == LevelBlockTerrain_TopMeshType.UnitBlock)
        {
            TopMesh = Instantiate(Prefab_TopMeshUnitBlock, transform.position, Quaternion.identity, transform);
        }

        if (topMeshType == LevelBlockTerrain_TopMeshType.None)
        {
            if (TopMesh != null)
            {
                Destroy(TopMesh.gameObject);
            }
        }
    }

    /// <summary>
    /// Chooses this block's top mesh from the terrain blocks in the eight surrounding cells. When
    /// updateAdjacentTopMeshes is true, it first re-runs the choice on each terrain neighbour with
    /// false. The update therefore spreads one ring outward and recurses no further.
    /// </summary>
    public virtual void UpdateTopMesh(bool updateAdjacentTopMeshes)
    {
        // The as-cast turns an empty cell or any non-terrain block, such as a kill zone, spikes or
        // spring, into null, so those cells count as open here.
        LevelBlockTerrain aboveBlock = GetAdjacentBlock(LevelBlock_SideType.Above) as LevelBlockTerrain;
        LevelBlockTerrain belowBlock = GetAdjacentBlock(LevelBlock_SideType.Below) as LevelBlockTerrain;
        LevelBlockTerrain leftBlock = GetAdjacentBlock(LevelBlock_SideType.Left) as LevelBlockTerrain;
        LevelBlockTerrain rightBlock = GetAdjacentBlock(LevelBlock_SideType.Right) as LevelBlockTerrain;
        LevelBlockTerrain upperLeftBlock = GetAdjacentBlock(LevelBlock_SideType.UpperLeft) as LevelBlockTerrain;
        LevelBlockTerrain upperRightBlock = GetAdjacentBlock(LevelBlock_SideType.UpperRight) as LevelBlockTerrain;
        LevelBlockTerrain lowerLeftBlock = GetAdjacentBlock(LevelBlock_SideType.LowerLeft) as LevelBlockTerrain;
        LevelBlockTerrain lowerRightBlock = GetAdjacentBlock(LevelBlock_SideType.LowerRight) as LevelBlockTerrain;

        // Neighbours are refreshed before this block's own choice and before the early return
        // below, so they still update when this block ends up with no top mesh.
        if (updateAdjacentTopMeshes == true)
        {
            if (aboveBlock != null)
            {
                aboveBlock.UpdateTopMesh(false);
            }

            if (belowBlock != null)
            {
                belowBlock.UpdateTopMesh(false);
            }

            if (leftBlock != null)
            {
                leftBlock.UpdateTopMesh(false);
            }

            if (rightBlock != null)
            {
                rightBlock.UpdateTopMesh(false);
            }

            if (upperLeftBlock != null)
            {
                upperLeftBlock.UpdateTopMesh(false);
            }

            if (upperRightBlock != null)
            {
                upperRightBlock.UpdateTopMesh(false);
            }

            if (lowerLeftBlock != null)
            {
                lowerLeftBlock.UpdateTopMesh(false);
            }

            if (lowerRightBlock != null)
            {
                lowerRightBlock.UpdateTopMesh(false);
            }
        }

        // NOTE: A lot of conditionals are bad, fragile and cause headaches in the future 
        // NOTE: But hey, so far it works, so I'll leave it "as is" lol

        if (aboveBlock != null)
        {
            // A terrain block directly above covers this block's top edge, so the mesh is removed
            // and the method returns. The one exception is a corner above whose direction is
            // LeftDown or RightDown. In that case keepGoing turns false and the choice continues
            // as if the cell above were open.
            bool keepGoing = true;

            if (aboveBlock is LevelBlockTerrainCorner)
            {
                CornerDirection aboveBlockDir = (aboveBlock as LevelBlockTerrainCorner).GetCornerDirection();
                if (aboveBlockDir == CornerDirection.LeftDown || aboveBlockDir == CornerDirection.RightDown)
                {
                    keepGoing = false;
                }
            }

            if (keepGoing == true)
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.None);
                return;
            }
        }

        // A left neighbour that is a corner facing RightUp is set to null and treated as empty.
        // The right, upper-left and upper-right checks below do the same for LeftUp, RightDown and
        // LeftDown corners.
        if (leftBlock != null)
        {
            if (leftBlock is LevelBlockTerrainCorner)
            {
                CornerDirection leftBlockDir = (leftBlock as LevelBlockTerrainCorner).GetCornerDirection();
                if (leftBlockDir == CornerDirection.RightUp)
                {
                    leftBlock = null;
                }
            }

        }

        if (rightBlock != null)
        {
            if (rightBlock is LevelBlockTerrainCorner)
            {
                CornerDirection rightBlockDir = (rightBlock as LevelBlockTerrainCorner).GetCornerDirection();
                if (rightBlockDir == CornerDirection.LeftUp)
                {
                    rightBlock = null;
                }
            }
        }

        if (upperLeftBlock != null)
        {
            if (upperLeftBlock is LevelBlockTerrainCorner)
            {
                CornerDirection upperLeftBlockDir =
                    (upperLeftBlock as LevelBlockTerrainCorner).GetCornerDirection();
                if (upperLeftBlockDir == CornerDirection.RightDown)
                {
                    upperLeftBlock = null;
                }
            }
        }

        if (upperRightBlock != null)
        {
            if (upperRightBlock is LevelBlockTerrainCorner)
            {
                CornerDirection upperRightBlockDir =
                    (upperRightBlock as LevelBlockTerrainCorner).GetCornerDirection();
                if (upperRightBlockDir == CornerDirection.LeftDown)
                {
                    upperRightBlock = null;
                }
            }
        }

        // Terrain at both upper diagonals makes this block Middle whatever its side neighbours
        // are, and all the side rules below are skipped.
        if (upperLeftBlock != null && upperRightBlock != null)
        {
            SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
        }
        else
        {
            // Otherwise the side neighbours set a first choice. No neighbour gives UnitBlock, left
            // only gives RightCorner, right only gives LeftCorner, and both give Middle.
            if (leftBlock == null && rightBlock == null)
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.UnitBlock);
            }
            else if (leftBlock != null && rightBlock == null)
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
            }
            else if (leftBlock == null && rightBlock != null)
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
            }
            else if (leftBlock != null && rightBlock != null)
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
            }

            // These two checks can override the first choice when one side is fully open but the
            // other side has a block beside it or diagonally above it. Example: with only an
            // upper-left terrain block, the first choice is UnitBlock. This check then finds no
            // upper-right or right block while upperLeft is set, and replaces it with RightCorner.
            // At most one of the two checks can fire, because each needs empty the very cells the
            // other needs filled.
            if (upperRightBlock == null && rightBlock == null)
            {
                if (leftBlock != null || upperLeftBlock != null)
                {
                    SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
                }
            }

            // This mirrors the check above for an open left side. For example, a lone upper-right
            // block turns UnitBlock into LeftCorner.
            if (upperLeftBlock == null && leftBlock == null)
            {
                if (rightBlock != null || upperRightBlock != null)
                {
                    SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
                }
            }
        }
    }

    /// <summary>
    /// Connects a newly placed block to its surroundings. The front face is always shown. On each
    /// of the four straight sides, a terrain neighbour has its facing side hidden and this block
    /// adds no face there, while an open side gets a face.
    /// </summary>
    public override void OnPlaced()
    {
        // The lookups compare Coordinate, so Coordinate must already hold this block's cell before
        // OnPlaced runs. Otherwise the wrong cells are matched.
        LevelBlockTerrain aboveBlock = GetAdjacentBlock(LevelBlock_SideType.Above) as LevelBlockTerrain;
        LevelBlockTerrain belowBlock = GetAdjacentBlock(LevelBlock_SideType.Below) as LevelBlockTerrain;
        LevelBlockTerrain leftBlock = GetAdjacentBlock(LevelBlock_SideType.Left) as LevelBlockTerrain;
        LevelBlockTerrain rightBlock = GetAdjacentBlock(LevelBlock_SideType.Right) as LevelBlockTerrain;

        LevelBlockTerrain backLowerLeftBlock = GetAdjacentBlock(LevelBlock_SideType.LowerLeft) as LevelBlockTerrain;
        LevelBlockTerrain backLowerRightBlock = GetAdjacentBlock(LevelBlock_SideType.LowerRight) as LevelBlockTerrain;

        SetFace(LevelBlock_SideType.Front, true);

        // Example: placing a block just right of an existing one hides that block's Right face and
        // skips this block's Left face, so no faces are left between the two blocks.
        if (leftBlock != null)
        {
            leftBlock.SetFace(LevelBlock_SideType.Right, false);
        }
        else
        {
            SetFace(LevelBlock_SideType.Left, true);
        }

        if (rightBlock != null)
        {
            rightBlock.SetFace(LevelBlock_SideType.Left, false);
        }
        else
        {
            SetFace(LevelBlock_SideType.Right, true);
        }

        if (belowBlock != null)
        {
            belowBlock.SetFace(LevelBlock_SideType.Above, false);
        }
        else
        {
            SetFace(LevelBlock_SideType.Below, true);
        }

        if (aboveBlock != null)
        {
            aboveBlock.SetFace(LevelBlock_SideType.Below, false);
        }
        else
        {
            SetFace(LevelBlock_SideType.Above, true);
        }

        // This runs after the faces are settled and spreads one ring, so the new block and every
        // surrounding terrain block pick their top meshes again.
        UpdateTopMesh(true);
    }
}
