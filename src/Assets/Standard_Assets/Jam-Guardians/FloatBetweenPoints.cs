/*
 * Bobs the object vertically by sampling HeightVsTime at elapsed/Duration and adding the result to
 * the Y it had at Start. The cycle loops every Duration seconds.
 */
using UnityEngine;

public class FloatBetweenPoints : MonoBehaviour {
  
  [SerializeField]
  AnimationCurve HeightVsTime;
  [SerializeField]
  float Duration;
  
  float elapsed = 0;
  float startHeight;

  void Start () {
    startHeight = transform.position.y;
	}
	
	// Update is called once per frame
	void Update () {
    elapsed += Time.deltaTime;

    if(elapsed >= Duration)
      elapsed = 0;
    
    transform.position = new Vector3(transform.position.x, startHeight + HeightVsTime.Evaluate(elapsed / Duration), transform.position.z);
	}
}
