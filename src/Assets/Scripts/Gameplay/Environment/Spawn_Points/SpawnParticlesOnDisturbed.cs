/*
 * Emits pooled particle systems where something is disturbed or kicked, aiming the burst either
 * along a given direction or along that direction reflected off the surface. Awake reuses the
 * prefab's pool or creates one, and each Disturb call places the next system from it. The last
 * spawn's point and directions are kept so OnDrawGizmos can draw them.
 */
using UnityEngine;

public class SpawnParticlesOnDisturbed : MonoBehaviour, IPlayerKickable {

    [Header("Particles")]
    [SerializeField] GameObject Prefab_Particles;
    ParticleSystemPool pool;
    const int poolSize = 100;

    // Debug

    Vector3 lastSpawnPoint;
    Vector3 lastSpawnDir;
    Vector3 lastSurfaceNormal;
    Vector3 lastParticlesForwardDir;

    void OnDrawGizmos() {

        Vector3 start = lastSpawnPoint;
        Vector3 end = start + lastSpawnDir * .15f;
        Vector3 end2 = start + lastSurfaceNormal * .05f;

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(start, .01f);
        Gizmos.DrawSphere(end, .015f);
        Gizmos.DrawLine(start, end);

        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(end2, .01f);
        Gizmos.DrawLine(start, end2);

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(start, .01f);
        Gizmos.DrawLine(start, start + lastParticlesForwardDir * 1f);
    }

    void Awake() {

        // An existing pool for this prefab is reused, so several spawners share one set of
        // systems; a pool of poolSize is requested only when the lookup returns null.
        pool = ParticleSystemPool.GetPoolOfType(Prefab_Particles);
        if (pool == null) {

            pool = ParticleSystemPool.GetPool(Prefab_Particles, poolSize);
        }
    }

    public void Disturb(Vector3 point, Vector3 disturbDirection, Vector3 surfaceNormal) {

         ParticleSystem ps = pool.GetNextAvailable();
        // No particles are spawned when the pool hands back nothing.
        if (ps == null) return;

        ps.transform.position = point;
        // Reflect mirrors the incoming direction about the normal: direction (1,-1,0) on normal
        // (0,1,0) gives (1,1,0), so particles spray away from the surface.
        ps.transform.forward = Vector3.Reflect(disturbDirection, surfaceNormal);

        lastSpawnPoint = point;
        lastSpawnDir = disturbDirection;
        lastSurfaceNormal = surfaceNormal;
        lastParticlesForwardDir = ps.transform.forward;
    }

    public void Disturb(Vector3 point, Vector3 spawnDirection) {

         ParticleSystem ps = pool.GetNextAvailable();
        if (ps == null) return;

        ps.transform.position = point;
        ps.transform.forward = spawnDirection;

        lastSpawnPoint = point;
        lastSpawnDir = spawnDirection;
        lastSurfaceNormal = Vector3.zero;
        lastParticlesForwardDir = ps.transform.forward;
    }

    void IPlayerKickable.OnKicked(Player kicker, Vector3 point, Vector3 direction, Vector3 normal) {
    
        Disturb(point, direction, normal);
    }
}
