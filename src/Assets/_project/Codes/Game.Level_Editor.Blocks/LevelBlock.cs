using System.Collections.Generic;
using UnityEngine;
using System.Linq;

///
/// A level block, in its most general form.
///
/// The building block of levels, from which all other blocks are derived from.
///
public class LevelBlock : MonoBehaviour
{
    [Header("Level Block")]
    
    
    /// When placed in a level, a block has a fixed position.
    public Vector3 Coordinate;

    /// When set true, the block pushes block under cursor whenever active.
    public bool AutoFeedsToCursor;

    /// The type of this block :D
    [HideInInspector] public LevelBlockType BlockType;

    ///
    /// Called when the level starts.
    ///
    /// By default, it does nothing :/
    /// 
    public virtual void OnLevelStart()
    {
    }

    ///
    /// Called when the level stops.
    /// 
    /// By default, it does nothing :/
    /// 
    public virtual void OnLevelStop()
    {
    }

    ///
    /// Called when this block is destroyed.
    /// 
    /// By default, it does nothing :/
    ///
    public virtual void OnDestroyed()
    {
    }

    ///
    /// Called when this block is placed in a level.
    ///
    /// By default, it does nothing :/
    ///
    public virtual void OnPlaced()
    {
    }

    ///
    /// Called when this block is rotated.
    ///
    /// By default, it does nothing :/
    ///
    public virtual void OnRotated()
    {
    }

    ///
    /// Gets the block at the given side.
    ///
    /// For example, if `LevelBlock_SideType.Above` is passed, it will try to find the block placed above this one.
    /// 
    public LevelBlock GetAdjacentBlock(LevelBlock_SideType blockAtSide)
    {
        // Scans every active LevelBlock in the scene on each call, so cost grows with block count.
        List<LevelBlock> blocks = FindObjectsOfType<LevelBlock>().ToList();

        if (blockAtSide == LevelBlock_SideType.Left)
        {
            // Neighbours match on exact x and y only. z is ignored, and fractional coordinates
            // never match. If several blocks qualify, the first found wins; if none do, the result
            // is null.
            return blocks.Where(b => b.Coordinate.x == Coordinate.x - 1 && b.Coordinate.y == Coordinate.y)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.Right)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x + 1 && b.Coordinate.y == Coordinate.y)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.Above)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x && b.Coordinate.y == Coordinate.y + 1)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.Below)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x && b.Coordinate.y == Coordinate.y - 1)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.UpperLeft)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x - 1 && b.Coordinate.y == Coordinate.y + 1)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.UpperRight)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x + 1 && b.Coordinate.y == Coordinate.y + 1)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.LowerLeft)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x - 1 && b.Coordinate.y == Coordinate.y - 1)
                .FirstOrDefault();
        }

        if (blockAtSide == LevelBlock_SideType.LowerRight)
        {
            return blocks.Where(b => b.Coordinate.x == Coordinate.x + 1 && b.Coordinate.y == Coordinate.y - 1)
                .FirstOrDefault();
        }

        // Reached only for a side value outside the eight handled cases.
        return null;
    }

    /// Returns all adjacent blocks.
    public List<LevelBlock> GetAdjacentBlocks()
    {
        List<LevelBlock> blocks = new List<LevelBlock>();

        // Each pass calls GetAdjacentBlock, which rescans the scene, so this makes one full scan
        // per side.
        for (int i = 0; i < System.Enum.GetNames(typeof(LevelBlock_SideType)).Count(); i++)
        {
            // The cast assumes side values run from 0 to count-1 without gaps. For example, eight
            // sides query values 0 through 7.
            LevelBlock tempBlock = GetAdjacentBlock((LevelBlock_SideType) i);

            // Missing neighbours are skipped, so the list can be shorter than the number of sides,
            // or empty.
            if (tempBlock != null)
            {
                blocks.Add(tempBlock);
            }
        }

        return blocks;
    }
}
