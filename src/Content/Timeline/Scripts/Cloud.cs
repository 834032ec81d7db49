using UnityEngine;

public class Cloud : MonoBehaviour
{
  [SerializeField]
  private AnimationCurve ScaleXVsTime;
  private float duration;
  private float elapsed;
  private Vector3 initialScale;

  // Start is called before the first frame update
  void Start()
  {
    initialScale = transform.localScale;
    duration = ScaleXVsTime.Duration();
  }

  // Update is called once per frame
  void Update()
  {
    elapsed += Time.deltaTime;
    if (elapsed >= duration)
    {
      elapsed = 0;
    }
    transform.localScale = new Vector3(initialScale.x * ScaleXVsTime.Evaluate(elapsed), initialScale.y, initialScale.z);
  }
}
