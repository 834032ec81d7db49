/*
 * Destroys its GameObject after DestroyAfterSeconds of frame time have built up while Activated is
 * true. Clearing Activated pauses the count.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {

  public float DestroyAfterSeconds = 1;
  public bool Activated;
  float elapsed = 0;
	
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	  if(Activated) {
      elapsed += Time.deltaTime;
      if(elapsed >= DestroyAfterSeconds) {
        Destroy(this.gameObject);
      }
    }
	}
}
