// Named after the open corner; in clockwise order, as LevelBlockTerrainCorner.OnRotated steps +1 for clockwise.
public enum CornerDirection { LeftUp, RightUp, RightDown, LeftDown }
