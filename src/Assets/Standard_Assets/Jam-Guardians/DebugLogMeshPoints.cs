/*
 * Logs each vertex of the attached MeshFilter's shared mesh once each time the logNow toggle is
 * switched on, in edit mode as well. Vertices are given in world space, or in relativeTo's local
 * space when it is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DebugLogMeshPoints : MonoBehaviour {

  [SerializeField]
  bool logNow;
  [Header("Optional parameters")]
  [SerializeField]
  Transform relativeTo;
  
	// Update is called once per frame
	void Update () {
    
    if(logNow) {
      // Get Mesh
      logNow = false;
      Mesh mesh = this.GetComponent<MeshFilter>().sharedMesh;
      
      // Log Mesh
      string log = "---Debug Log Mesh Points---\n";
      
      for(int vI = 0; vI < mesh.vertexCount; vI++) {
        Vector3 point = transform.TransformPoint(mesh.vertices[vI]);
        
        if(relativeTo != null) {
          point = relativeTo.InverseTransformPoint(point);
        }
        
        log +=  "\n   " +  vI + ": " + point.x + ", " + point.y + ", " + point.z;
      }

      log += "\n---------------";
      
      Debug.Log(log);
    }
    
	}
  
}
