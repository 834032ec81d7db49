using UnityEngine;

public class LightIntensityVsTime : MonoBehaviour {
  
  [SerializeField]
  AnimationCurve IntensityVsTime;
  Light light;
  float elapsed;

  // Use this for initialization
  void Start () {
    light = GetComponent<Light>();
  }
  
  // Update is called once per frame
  void Update () {
    elapsed += Time.deltaTime;
    
    if(elapsed > IntensityVsTime.Duration()) {
      elapsed = 0;
    }
    
    light.intensity = IntensityVsTime.Evaluate(elapsed);
  }
}
