/*
 * Destroys its GameObject once the attached AudioSource is not playing, checked from the frame
 * after the source is fetched.
 */
using UnityEngine;

public class DestroyOnAudioSourceFinishedPlaying : MonoBehaviour {

  #region PRIVATE_VARIABLES
  AudioSource source;
  #endregion
  
  void Update () {
    if(source == null) {
      source = this.GetComponent<AudioSource>();
      return;
    }
    
    if(source.isPlaying == false) {
      Destroy(this.gameObject);
    }
  }
}
