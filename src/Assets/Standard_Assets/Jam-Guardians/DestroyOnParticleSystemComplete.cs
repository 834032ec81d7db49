/*
 * Destroys its GameObject on the first frame that the ParticleSystem fetched in Awake reports no
 * live particles.
 */
using UnityEngine;

public class DestroyOnParticleSystemComplete : MonoBehaviour {
  
  #region PRIVATE_VARIABLES
  private ParticleSystem ps;
  #endregion
  
  void Awake() {
    ps = GetComponent<ParticleSystem>();
  }
	
	// Update is called once per frame
	void Update () {
    if(ps.IsAlive() == false) {
      Destroy(this.gameObject);
    }
	}
}
