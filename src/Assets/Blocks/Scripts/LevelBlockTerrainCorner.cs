/*
 * Gives a terrain block a corner shape in one of the CornerDirection values and picks which top
 * mesh it shows from the terrain blocks around it. OnPlaced infers the direction from which of the
 * four orthogonal cells are occupied, and OnRotated steps it through the enum. Both set the shape
 * through SetDirection, which swaps the child mesh, and then call UpdateTopMesh(true).
 * UpdateTopMesh reads the eight neighbours, refreshes them without recursing, then sets this
 * block's own top mesh; only the LeftDown and RightDown shapes get a top mesh other than None.
 * Neighbouring corners read the direction field directly while they choose their own top mesh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class LevelBlockTerrainCorner : LevelBlockTerrain
{
    [Header("Terrain Corner")]
    [SerializeField] CornerDirection direction;
    [SerializeField] bool rotateCW = true; // Direction in which OnRotated cycles the corner

    // Assign the prefab corresponding to the name
    [SerializeField] GameObject Prefab_CornerLeftUp;
    [SerializeField] GameObject Prefab_CornerLeftDown;
    [SerializeField] GameObject Prefab_CornerRightUp;
    [SerializeField] GameObject Prefab_CornerRightDown;

    // Actual mesh
    private GameObject currentMesh;

    private void Awake()
    {
        // LevelEditor uses this tag to re-create a moved block from its BlockPrefabs array, so it
        // must match this block's index in that array.
        BlockType = LevelBlockType.TerrainCorner;
    }

    #region Helper Functions
    public CornerDirection GetCornerDirection()
    {
        return direction;
    }

    public void SetDirection(CornerDirection newDir)
    {
        // The currentMesh check means the first call always instantiates a mesh, even when the
        // serialized direction already matches; any later call with the same direction does
        // nothing.
        if (newDir == direction && currentMesh != null) return;
        direction = newDir;
        // A value outside the four handled names changes the stored direction but leaves the old
        // mesh in place.
        if (direction == CornerDirection.LeftDown)
            SetMesh(Prefab_CornerLeftDown);
        else if (direction == CornerDirection.LeftUp)
            SetMesh(Prefab_CornerLeftUp);
        else if (direction == CornerDirection.RightDown)
            SetMesh(Prefab_CornerRightDown);
        else if (direction == CornerDirection.RightUp)
            SetMesh(Prefab_CornerRightUp);
    }

    private void SetMesh(GameObject meshPrefab)
    {
        // Unity's Destroy takes effect at the end of the frame, so the old and new meshes coexist
        // briefly; the new one is spawned at the block's Coordinate with no rotation, as a child
        // of this block.
        Destroy(currentMesh);
        currentMesh = Instantiate(meshPrefab, Coordinate, Quaternion.identity, this.transform);
    }
    #endregion


    /// <summary>
    /// Left empty, so corners never show or hide side faces; LevelEditor.DeleteBlock also skips
    /// corners when it restores faces.
    /// </summary>
    public override void SetFace(LevelBlock_SideType side, bool faceIsShown)
    {
    }

    public override void UpdateTopMesh(bool updateAdjacentTopMeshes)
    {
        // Casting with as makes non-terrain neighbours count as empty cells, the same as missing
        // ones, in every check below.
        LevelBlockTerrain blockAbove = GetAdjacentBlock(LevelBlock_SideType.Above) as LevelBlockTerrain;
        LevelBlockTerrain blockBelow = GetAdjacentBlock(LevelBlock_SideType.Below) as LevelBlockTerrain;
        LevelBlockTerrain blockLeft = GetAdjacentBlock(LevelBlock_SideType.Left) as LevelBlockTerrain;
        LevelBlockTerrain blockRight = GetAdjacentBlock(LevelBlock_SideType.Right) as LevelBlockTerrain;

        LevelBlockTerrain blockUpperLeft = GetAdjacentBlock(LevelBlock_SideType.UpperLeft) as LevelBlockTerrain;
        LevelBlockTerrain blockUpperRight = GetAdjacentBlock(LevelBlock_SideType.UpperRight) as LevelBlockTerrain;
        LevelBlockTerrain blockLowerLeft = GetAdjacentBlock(LevelBlock_SideType.LowerLeft) as LevelBlockTerrain;
        LevelBlockTerrain blockLowerRight = GetAdjacentBlock(LevelBlock_SideType.LowerRight) as LevelBlockTerrain;

        // Update nearby blocks (direct adjacent and diagonal)
        if (updateAdjacentTopMeshes)
        {
            // Neighbours are refreshed with false, so the update spreads only one ring outward and
            // does not recurse back into this block.
            if (blockAbove != null) blockAbove.UpdateTopMesh(false);
            if (blockBelow != null) blockBelow.UpdateTopMesh(false);
            if (blockLeft != null) blockLeft.UpdateTopMesh(false);
            if (blockRight != null) blockRight.UpdateTopMesh(false);
            if (blockUpperLeft != null) blockUpperLeft.UpdateTopMesh(false);
            if (blockUpperRight != null) blockUpperRight.UpdateTopMesh(false);
            if (blockLowerLeft != null) blockLowerLeft.UpdateTopMesh(false);
            if (blockLowerRight != null) blockLowerRight.UpdateTopMesh(false);
        }
        
        // Update own
        if (blockAbove == null)
        {
            // Only the downward-facing shapes can get a top mesh here; LeftUp and RightUp fall
            // through to None below.
            if (direction == CornerDirection.LeftDown || direction == CornerDirection.RightDown)
            {
                // With terrain on both upper diagonals the top is covered on both sides, so the
                // middle strip is used and the diagonal scan is skipped.
                if (blockUpperLeft != null && blockUpperRight !=null)
                {
                    SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
                    return;
                }
                else
                {
                    // This first pass picks the mesh from the direct side neighbours; the diagonal
                    // scan after it may overwrite that choice.
                    if (blockLeft == null && blockRight == null)
                    {
                        SetTopMesh(LevelBlockTerrain_TopMeshType.UnitBlock);
                    }
                    else if (blockLeft != null && blockRight == null)
                    {
                        SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
                    }
                    else if (blockLeft == null && blockRight != null)
                    {
                        SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
                    }
                    else if (blockLeft != null && blockRight != null)
                    {
                        //if edge open, create edge
                        if(blockLeft is LevelBlockTerrainCorner && !(blockRight is LevelBlockTerrainCorner))
                        {
                            // An upward-facing corner on the left leaves that side of the top
                            // open, so a left end cap is drawn instead of a continuous strip.
                            CornerDirection blockLeftDir = (blockLeft as LevelBlockTerrainCorner).direction;
                            if (blockLeftDir == CornerDirection.LeftUp || blockLeftDir == CornerDirection.RightUp)
                                SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
                            else
                                SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
                        }
                        else if (!(blockLeft is LevelBlockTerrainCorner) && blockRight is LevelBlockTerrainCorner)
                        {
                            // Mirror of the left case: an upward-facing corner on the right gets a
                            // right end cap.
                            CornerDirection blockRightDir = (blockRight as LevelBlockTerrainCorner).direction;
                            if (blockRightDir == CornerDirection.LeftUp || blockRightDir == CornerDirection.RightUp)
                                SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
                            else
                                SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
                        }
                        else
                            SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
                    }

                    // Diagonal scan
                    if (blockUpperRight == null && blockRight == null)
                    {
                        // Example: left and right empty but upper-left filled first gives
                        // UnitBlock, then this check sees upper-right and right empty with
                        // upper-left present and replaces it with RightCorner.
                        if (blockLeft != null || blockUpperLeft != null)
                        {
                            SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
                            return;
                        }
                    }
                    // Mirror of the check above for an open left side; it is reached only when the
                    // right-side check did not return.
                    if (blockUpperLeft == null && blockLeft == null)
                    {
                        if ((blockRight != null || blockUpperRight != null))
                        {
                            SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
                            return;
                        }
                    }
                }
            }
            else
            {
                // An upward-facing corner with nothing above shows no top mesh.
                SetTopMesh(LevelBlockTerrain_TopMeshType.None);
                return;
            }
        }
        else
        {
            // With a block above, a top mesh is shown only when that block is itself a LeftDown or
            // RightDown corner; any other block above hides the top.
            if (direction == CornerDirection.LeftDown || direction == CornerDirection.RightDown)
            {    
                if(blockAbove is LevelBlockTerrainCorner)
                {
                    CornerDirection upperBlockDir = (blockAbove as LevelBlockTerrainCorner).direction;
                    if (upperBlockDir == CornerDirection.LeftDown || upperBlockDir == CornerDirection.RightDown)
                    {
                        // Here the upper diagonals alone decide the ends: upper-left only gives
                        // RightCorner, upper-right only gives LeftCorner, and anything else gives
                        // Middle.
                        if (blockUpperLeft != null && blockUpperRight == null)
                            SetTopMesh(LevelBlockTerrain_TopMeshType.RightCorner);
                        else if (blockUpperLeft == null && blockUpperRight != null)
                            SetTopMesh(LevelBlockTerrain_TopMeshType.LeftCorner);
                        else
                            SetTopMesh(LevelBlockTerrain_TopMeshType.Middle);
                        return;
                    }
                    else
                    {
                        SetTopMesh(LevelBlockTerrain_TopMeshType.None);
                        return;
                    }
                }
                else
                {
                    SetTopMesh(LevelBlockTerrain_TopMeshType.None);
                    return;
                }
            }
            else
            {
                SetTopMesh(LevelBlockTerrain_TopMeshType.None);
                return;
            }
        }        
    }

    /// <summary>
    /// Cycles the rotation.
    /// </summary>
    public override void OnRotated()
    {
        // This relies on CornerDirection values running from 0 to n-1 without gaps, because the
        // wrap bounds come from the count of names. Example with four names: stepping clockwise
        // from 3 gives 4, which wraps to 0; stepping counter-clockwise from 0 gives -1, which
        // wraps to 3.
        int newDirection = (int)direction + (rotateCW ? 1 : -1);
        if (newDirection >= Enum.GetNames(typeof(CornerDirection)).Count())
            newDirection = 0;
        else if(newDirection < 0)
            newDirection = Enum.GetNames(typeof(CornerDirection)).Count() - 1;

        // UpdateTopMesh(true) follows because the new shape affects both this block's top and the
        // neighbours that read its direction.
        SetDirection((CornerDirection)newDirection);
        UpdateTopMesh(true);
    }

    /// <summary>
    /// Automatically determines the direction of the corner based on placability.
    /// </summary>
    public override void OnPlaced()
    {
        // These are plain LevelBlock lookups, so any block type counts as occupied here, unlike in
        // UpdateTopMesh.
        LevelBlock blockLeft = GetAdjacentBlock(LevelBlock_SideType.Left);
        LevelBlock blockRight = GetAdjacentBlock(LevelBlock_SideType.Right);
        LevelBlock blockAbove = GetAdjacentBlock(LevelBlock_SideType.Above);
        LevelBlock blockBelow = GetAdjacentBlock(LevelBlock_SideType.Below);

        // Example: blocks to the left and below, with right and above empty, give RightUp.
        if(blockLeft != null && blockBelow != null && blockRight == null && blockAbove == null)
            SetDirection(CornerDirection.RightUp);
        else if(blockLeft == null && blockBelow != null && blockRight != null && blockAbove == null)
            SetDirection(CornerDirection.LeftUp);
        else if (blockLeft == null && blockBelow != null && blockRight != null && blockAbove != null)
            SetDirection(CornerDirection.LeftDown);
        else
        {
            bool assignedDirection = false;
            if(blockLeft != null)
            {
                // RightDown is chosen only here: left and above occupied, right empty, and below
                // either empty or another corner.
                if (blockBelow == null || blockBelow is LevelBlockTerrainCorner)
                {
                    if (blockRight == null && blockAbove != null)
                    {
                        SetDirection(CornerDirection.RightDown);
                        assignedDirection = true;
                    }
                }                    
            }
            if(!assignedDirection)
            {
                // Remaining one- and two-neighbour layouts, each checked with all four sides
                // fixed.
                if (blockLeft == null && blockBelow == null && blockRight != null && blockAbove != null)
                {
                    SetDirection(CornerDirection.LeftDown);
                    assignedDirection = true;
                }
                else if (blockLeft != null && blockBelow == null && blockRight == null && blockAbove == null)
                {
                    SetDirection(CornerDirection.RightUp);
                    assignedDirection = true;
                }
                else if (blockLeft == null && blockBelow == null && blockRight != null && blockAbove == null)
                {
                    SetDirection(CornerDirection.LeftUp);
                    assignedDirection = true;
                }
                else if (blockLeft == null && blockBelow == null && blockRight == null && blockAbove != null)
                {
                    SetDirection(CornerDirection.LeftDown);
                    assignedDirection = true;
                }
                else
                {
                    // Any layout not matched above, including a block with no neighbours at all,
                    // defaults to LeftUp.
                    SetDirection(CornerDirection.LeftUp);
                    assignedDirection = true;
                }
            }
        }

        // Runs after every branch, so this block's top and its neighbours' tops agree with the new
        // direction.
        UpdateTopMesh(true);
    }
}
