// Stand-in for Debug Drawing Extension (DebugExtension gizmo helpers): draws nothing.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugCapsule(Vector3 start, Vector3 end, float radius)
    {
    }

    public static void DrawLocalCube(Transform transform, Vector3 size, Color color, Vector3 center = default)
    {
    }
}
