using UnityEngine;


public class KingOfTheHillZone : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }

    private void OnTriggerStay(Collider other) {
        Player player = other.GetComponent<Player>();

        if(player != null) {
            GameManagerKingOfTheHill.Instance.SetPlayerInZone(player.PlayerIndex, true);
        }
    }
}
