/*
 * In the editor while not playing, pins local position, rotation and scale to the values captured
 * when the component was last enabled, undoing edits to them. In play mode it does nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FreezeLocalTransform : MonoBehaviour {
  
  Vector3 startingLocalPosition;
  Vector3 startingLocalEulerAngles;
  Vector3 startinglocalScale;
  
  void OnEnable() {
    startingLocalPosition = transform.localPosition;
    startingLocalEulerAngles = transform.localEulerAngles;
    startinglocalScale = transform.localScale;
  }
  // Update is called once per frame
	void Update () {
	  if(Application.isEditor && !Application.isPlaying) {
      transform.localPosition = startingLocalPosition;
      transform.localEulerAngles = startingLocalEulerAngles;
      transform.localScale = startinglocalScale;
    }
	}
}
