using UnityEngine;

public class SignpostMessage : MonoBehaviour {

    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }

    void OnTriggerStay(Collider other) {
        
        if (other.GetComponent<Player>() != null) {

        }
    }

    void OnTriggerExit(Collider other) {

        if (other.GetComponent<Player>() != null) {

        }
    }
}
