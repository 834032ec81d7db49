/// <summary>
/// Five shapes for a terrain block's top mesh: two corners, middle, single unit or none.
/// </summary>
public enum LevelBlockTerrain_TopMeshType { None, LeftCorner, Middle, RightCorner, UnitBlock }
