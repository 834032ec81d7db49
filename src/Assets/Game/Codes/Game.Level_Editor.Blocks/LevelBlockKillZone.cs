/*
 * A block that hides its mesh while a level runs, shows it again when the level stops, and kills
 * any player entering its trigger with a falling death.
 */
using UnityEngine;

public class LevelBlockKillZone : LevelBlock
{
    private void Start()
    {
        BlockType = LevelBlockType.KillZone;
    }

    private void Update()
    {
    }

    public override void OnLevelStart()
    {
        GetComponent<MeshRenderer>().enabled = false;
    }

    public override void OnLevelStop()
    {
        GetComponent<MeshRenderer>().enabled = true;
    }

    void OnTriggerEnter(Collider col)
    {
        // Colliders without a Player component are ignored.
        if (col.GetComponent<Player>() != null)
        {
            col.GetComponent<Player>().Kill(DeathType.Falling);
        }
    }
}
