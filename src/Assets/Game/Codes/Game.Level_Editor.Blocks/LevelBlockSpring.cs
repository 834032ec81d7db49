/*
 * A spring block that tags itself as Spring on Start and outlines a cyan unit cube as its editor
 * gizmo.
 */
using UnityEngine;

public class LevelBlockSpring : LevelBlock
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(transform.position, Vector3.one);
    }

    private void Start()
    {
        BlockType = LevelBlockType.Spring;
    }

    private void Update()
    {
    }
    
    public override void OnRotated()
    {
        // Each rotation adds a quarter turn about local Z, so four rotations return it to its
        // start.
        transform.localEulerAngles += new Vector3(0, 0, 90);
    }
}
