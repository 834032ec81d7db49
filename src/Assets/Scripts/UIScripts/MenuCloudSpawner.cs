/*
 * Fills the area around this object with MaxClouds copies of Prefab_Cloud, parented to it, each
 * given a random position, a uniform scale and an OrbitAroundObject that circles this GameObject.
 * Start builds the set once, and ticking RespawnNow in the Inspector rebuilds it on the next
 * Update. SpawnedClouds holds every cloud made, so a rebuild can destroy the old set before making
 * new ones.
 */
using System.Collections.Generic;

using UnityEngine;

public class MenuCloudSpawner : MonoBehaviour
{
    [SerializeField] private int MaxClouds = 50;
    [SerializeField] private float MoveSpeedMin = 5.0f;
    [SerializeField] private float MoveSpeedMax = 5.0f;
    [SerializeField] private float CloudScaleMin = 1.0f;
    [SerializeField] private float CloudScaleMax = 5.0f;
    [SerializeField] private float CloudDistanceMin = 40.0f;
    [SerializeField] private float CloudDistanceMax = 100.0f;
    [SerializeField] private float CloudHeightMin = -50.0f;
    [SerializeField] private float CloudHeightMax = 50.0f;
    [SerializeField] private GameObject Prefab_Cloud;

    [Header("Debug")]
    [SerializeField] private bool RespawnNow;

    List<GameObject> SpawnedClouds = new List<GameObject>();

    private void Start()
    {
        RespawnClouds();
    }

    private void Update()
    {
        if( RespawnNow )
        {
            // Cleared first so each tick of the box triggers exactly one rebuild.
            RespawnNow = false;
            RespawnClouds();
        }
    }

    private void RespawnClouds()
    {
        // Clean up existing clouds.
        foreach( var cloud in SpawnedClouds )
        {
            Destroy( cloud );
        }
        SpawnedClouds.Clear();

        for( int i = 0; i < MaxClouds; ++i )
        {
            GameObject cloud = Instantiate(Prefab_Cloud, transform);
            // Picks a sign with about even odds, so with the defaults X lands in -100..-40 or
            // 40..100 and is never within 40 of zero; the position is set in world space, not
            // relative to the parent.
            float sign0 = ( Random.Range( 0.0f, 2.0f ) > 1.0f ) ? -1.0f : 1.0f;
            float sign1 = ( Random.Range( 0.0f, 2.0f ) > 1.0f ) ? -1.0f : 1.0f;
            cloud.transform.position = new Vector3( sign0 * Random.Range( CloudDistanceMin, CloudDistanceMax ),
                                                       Random.Range( CloudHeightMin, CloudHeightMax ),
                                                    sign1 * Random.Range( CloudDistanceMin, CloudDistanceMax ) );
            // Vector4.one converts to a Vector3 of ones here, so every axis gets the same random
            // factor.
            cloud.transform.localScale = Vector4.one * Random.Range(CloudScaleMin, CloudScaleMax);

            OrbitAroundObject cloudOrbitScript = cloud.AddComponent<OrbitAroundObject>();
            cloudOrbitScript.RotateAround = this.gameObject;
            cloudOrbitScript.UseUnscaledDeltaTime = true;
            // Integer overload of Random.Range, so the angle is a whole number from 0 to 359.
            cloudOrbitScript.Angle = Random.Range( 0, 360 );
            cloudOrbitScript.OrbitSpeed = Random.Range( MoveSpeedMin, MoveSpeedMax );

            SpawnedClouds.Add( cloud );
        }
    }
}
