// Contiguous from 0: LevelBlock.GetAdjacentBlocks loops over it as an int.
public enum LevelBlock_SideType
{
    Left, Right, Above, Below, UpperLeft, UpperRight, LowerLeft, LowerRight, Front, Back
}
