/*
 * Only serializes a tile mesh and a regenerate toggle, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SplineTiledMesh : MonoBehaviour {

    [Header("Mesh generation")] 
    [SerializeField] Mesh meshTile;

    [Header("Manual regeneration")]
    [SerializeField] bool regenerateNow = false;
}
