/// <summary>
/// Five block kinds, from Terrain (0) to Spring (4).
/// </summary>
public enum LevelBlockType { Terrain, TerrainCorner, KillZone, Spikes, Spring }
