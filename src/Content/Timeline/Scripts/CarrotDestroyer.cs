using UnityEngine;

public class CarrotDestroyer : MonoBehaviour
{
  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  private void OnTriggerEnter(Collider col)
  {
    if (col.GetComponent<Carrot>() != null)
    {
      Destroy(col.gameObject);
    }
  }
}
