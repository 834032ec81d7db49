/*
 * Simulates a 2D strip of water: a row of spring-driven surface points moves each physics step,
 * and their heights are copied into the mesh's upper vertex rows. Rigidbodies in a trigger box get
 * buoyancy, drag and lift forces worked out from the part of their outline below the surface.
 * OnValidate builds the mesh in the editor and Awake reads it back, so the vertex layout and the
 * surface point count must match. FixedUpdate runs in this order: height animation, random waves,
 * waves from moving bodies, spring step, collider resize, buoyancy, mesh upload, then a snapshot
 * of the submersed set. A static registry lets other code ask whether a collider or point is
 * underwater.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

public class Water : MonoBehaviour, IWorldResettable {
    /// <summary>
    /// World-space x bounds of the water; the mesh and surface points start at the transform's x
    /// and extend width units to the right.
    /// </summary>
    private float leftEdgeX => transform.position.x;
    private float rightEdgeX => transform.position.x + width;

    /// <summary>
    /// Registry filled in Awake and emptied in OnDestroy; the static queries below search every
    /// Water in it.
    /// </summary>
    public static int CountInScene => WatersInScene.Count;
    private static readonly List<Water> WatersInScene = new List<Water>();


    [Header("Water Dimensions")]
    [SerializeField] private float height;
    [SerializeField] private float width;
    /// <summary>
    /// Rest height captured in Awake so a world reset can undo height animation.
    /// </summary>
    private float defaultHeight;
    
    [Header("Surface Waves")]
    [SerializeField] private float timeBetweenRandomWaves = 0.1f;
    /// <summary>
    /// Accumulates fixed time; each time it passes timeBetweenRandomWaves, one random wave is
    /// injected and the interval is subtracted, so leftover time carries over.
    /// </summary>
    private float randomSplashTimer;
    [SerializeField] private float maxVelocity = 0.03f;
    [SerializeField] private float minVelocity = -0.03f;
    /// <summary>
    /// Fraction of a random wave's velocity also given to the two adjacent surface points.
    /// </summary>
    [SerializeField] private float neighbourVertVelocityScale = 0.5f;
    
    [Header("Splash Sound")]
    [SerializeField] private AudioClip SE_SplashImpact;
    [SerializeField] private AnimationCurve ImpactSpeedVsVolume;
    [SerializeField] private AnimationCurve ImpactSpeedVsPitch;
    /// <summary>
    /// A splash sound plays only if its vertical speed reaches this value and at least
    /// MinTimeBetweenSplashImpactSounds has passed since the last one.
    /// </summary>
    [SerializeField] private float MinVerticalSpeedForSplashImpactSound = 3f;
    [SerializeField] private float MinTimeBetweenSplashImpactSounds = 0.3f;
    /// <summary>
    /// Advanced in Update with frame time and zeroed whenever a splash sound plays.
    /// </summary>
    private float elapsed_SplashSound;
    
    [Header("Splash Particles")]
    [SerializeField] private GameObject prefab_ps_splash;
    [SerializeField] private AnimationCurve ImpactSpeedVsParticleEmissionCount;
    [SerializeField] private AnimationCurve ImpactSpeedVsParticleEmissionSpeedMin;
    [SerializeField] private AnimationCurve ImpactSpeedVsParticleEmissionSpeedMax;
    [SerializeField] private AnimationCurve ImpactSpeedVsParticleEmissionSizeMin;
    [SerializeField] private AnimationCurve ImpactSpeedVsParticleEmissionSizeMax;
    [SerializeField] private float SplashParticlesVerticalOffset = -0.2f;

    [Header("Water Height Change")]
    [SerializeField] private bool AnimateWaterHeight;
    /// <summary>
    /// Sampled at the looped elapsed time to set height each fixed step when AnimateWaterHeight is
    /// on.
    /// </summary>
    [SerializeField] private AnimationCurve WaterHeightVsTime;
    private float waterHeightAnimElapsed;
    private Transform waterHeightTransform;
    
    
    [Header("Runtime")]
    [SerializeField] private List<WaterPoint> waterPoints;
    /// <summary>
    /// Reusable result buffer for the overlap-sphere queries, sized to the column count in Awake.
    /// </summary>
    [SerializeField] private Collider[] overlapSphereColliders;
    /// <summary>
    /// Non-trigger, non-mesh colliders with a rigidbody that are currently inside the trigger box;
    /// buoyancy is only computed for these.
    /// </summary>
    [SerializeField] private List<Collider> collidersInsideTrigger;
    /// <summary>
    /// Colliders whose bottom is below the local surface; the previous step's copy lets an exit
    /// from the water be detected as a splash.
    /// </summary>
    [SerializeField] private List<Collider> submersedColliders;
    private List<Collider> submersedColliders_prev;
    
    [Header("Debug")]
    [SerializeField] private bool showPolygons = false;
    [SerializeField] private bool showBuoyantForceDir = false;
    [SerializeField] private bool showVelocityDir = false;
    [SerializeField] private bool showLiftDir = false;
    [SerializeField] private bool showDragDir = false;
    [SerializeField] private bool showPolyEdgeNormals = false;

    private MeshFilter mf;
    private Mesh waterMesh;
    /// <summary>
    /// CPU copies of the mesh data; UpdateWaterPoints edits the vertex list and FixedUpdate uploads
    /// both lists each step.
    /// </summary>
    private List<Vector3> waterMeshVertices;
    private List<Vector2> waterMeshUVs;

    private BoxCollider sideCollider_front;
    private BoxCollider sideCollider_rear;
    /// <summary>
    /// Found among the object's BoxColliders by UpdateColliders: the first one flagged as trigger,
    /// and the first two of the rest as front and rear side walls.
    /// </summary>
    private BoxCollider triggerCollider;

    /// <summary>
    /// Draws each surface point's overlap radius and short red markers above both edges of the
    /// water.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.blue;
        for ( var i = 0; i < waterPoints.Count; i++ )
            Gizmos.DrawWireSphere(waterPoints[i].Position, overlapSphereRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector3(leftEdgeX, transform.position.y + height + 0.5f, -0.5f), new Vector3(leftEdgeX, transform.position.y + height + 0.5f, 0.5f));
        Gizmos.DrawLine(new Vector3(rightEdgeX, transform.position.y + height + 0.5f, -0.5f), new Vector3(rightEdgeX, transform.position.y + height + 0.5f, 0.5f));
    }

    /// <summary>
    /// Rebuilds the mesh in the editor outside play mode. It makes four rows of xVerts vertices:
    /// fill bottom, fill top, and two waterline rows at surface height, one near the front face and
    /// one at z 0.5. The fill uses submesh 0 and the waterline strip uses submesh 1.
    /// </summary>
    private void OnValidate() {
        if ( !Application.isEditor || Application.isPlaying )
            return;

        var meshRenderer = GetComponent<MeshRenderer>();
        var mf = GetComponent<MeshFilter>();
        var builder = new WaterMesh();

        // Makes sure a second material slot exists for the waterline submesh, copying the first
        // material into both slots.
        if ( meshRenderer.sharedMaterials.Length < 2 )
            meshRenderer.sharedMaterials = new[] { meshRenderer.sharedMaterial, meshRenderer.sharedMaterial };

        var texSize = Vector2.one;
        var texSize2 = Vector2.one;
        
        if ( meshRenderer.sharedMaterial == null )
            return;
        
        // Texture size in world units at 100 pixels per unit, e.g. a 256x128 texture gives
        // 2.56x1.28; without a texture a 512-unit tile is used.
        if ( meshRenderer.sharedMaterial.mainTexture != null ) {
            texSize.x = meshRenderer.sharedMaterial.mainTexture.width / pixelsPerUnit;
            texSize.y = meshRenderer.sharedMaterial.mainTexture.height / pixelsPerUnit;
        }
        else {
            texSize.x = 512;
            texSize.y = 512;
        }
        
        // Columns are at most a quarter unit wide: width 2.3 gives ceil(9.2) = 10 segments, 11
        // vertices per row, 0.23 apart.
        var xSegments = (int) Mathf.Ceil(width * segmentsPerUnit);
        var xVerts = xSegments + 1;
        var zVerts = ySegments + 1;
        var xIncrement = width / xSegments;
        
        for ( var z = 0; z < zVerts; z++ ) {
            for ( var x = 0; x < xVerts; x++ ) {
                Vector3 pos;
                Vector2 uv;
                
                // Row 0 lies at local y 0 and row 1 at the surface; the last column is placed
                // exactly at width so rounding cannot shorten the mesh.
                if ( z == 0 )
                {
                    pos = new Vector3(x<xVerts-1?x*xIncrement:width, 0, -0.495f);
                    // U follows world x, so waters placed side by side tile the texture without a
                    // seam. V ends at 1 on the surface and runs height/texSize.y lower at the
                    // bottom, which keeps the texture anchored to the surface.
                    uv = new Vector2((pos.x + transform.position.x) / texSize.x,1f - height / texSize.y);
                }
                else {
                    pos = new Vector3( x < xVerts - 1 ? x * xIncrement : width, height, -0.495f );
                    uv = new Vector2((pos.x + transform.position.x) / texSize.x,1);
                }

                builder.AddVertex(pos, uv);
            }
        }
        
        // Triangulates the first two rows as a single strip of xSegments quads.
        builder.GenerateTriangles(xSegments, 1, xVerts);
        var fillTriangleList = builder.GetCurrentTriangleList(0);

        var waterLineMaterial = meshRenderer.sharedMaterials[1];
        if ( waterLineMaterial != null && waterLineMaterial.mainTexture != null ) {
            texSize2.x = waterLineMaterial.mainTexture.width / pixelsPerUnit;
            texSize2.y = waterLineMaterial.mainTexture.height / pixelsPerUnit;
        }
        else {
            texSize2.x = 512;
            texSize2.y = 512;
        }
        
        // Waterline front row at surface height; its V spans 1/texSize2.y below the top of the
        // texture.
        for ( var x = 0; x < xVerts; x++ ) {
            var pos = new Vector3(x<xVerts-1?x*xIncrement:width, height, -0.495f );
            var uv = new Vector2((pos.x + transform.position.x) / texSize2.x, 1f - 1f / texSize2.y);
            builder.AddVertex(pos, uv);
        }
        
        // Waterline back row at z 0.5, so the strip forms a flat top surface from front to back.
        for ( var x = 0; x < xVerts; x++ ) {
            var pos = new Vector3(x<xVerts-1?x*xIncrement:width, height, 0.5f );
            var uv = new Vector2((pos.x + transform.position.x) / texSize2.x, 1f);
            builder.AddVertex(pos, uv);
        }
        
        builder.GenerateTriangles(xSegments, 1, xVerts, false);
        var lineTriangleList = builder.GetCurrentTriangleList(fillTriangleList.Length);
        
        // The instance ID is part of the name, so each water builds and assigns its own mesh.
        waterMesh = new Mesh { name = gameObject.name + gameObject.GetInstanceID() + "-Mesh"};
        mf.sharedMesh = waterMesh;
        builder.Build(ref waterMesh);
        waterMesh.subMeshCount = 2;
        waterMesh.SetTriangles( fillTriangleList, 0 );
        waterMesh.SetTriangles( lineTriangleList, 1 );

        UpdateColliders();
    }

    /// <summary>
    /// Sets up runtime state from the mesh OnValidate built. The point count computed here has to
    /// equal that mesh's xVerts, so width must not change after the mesh was built.
    /// </summary>
    private void Awake() {
        WatersInScene.AddDistinct(this);
        
        var xSegments = (int) Mathf.Ceil( width * segmentsPerUnit );
        var xIncrement = width / xSegments;
        var xVerts = xSegments + 1;

        waterPoints = new List<WaterPoint>();
        collidersInsideTrigger = new List<Collider>();
        submersedColliders = new List<Collider>();
        submersedColliders_prev = new List<Collider>();
        // At most one hit per column is kept per overlap query.
        overlapSphereColliders = new Collider[xVerts];

        mf = GetComponent<MeshFilter>();
        waterMesh = GetComponent<MeshFilter>().sharedMesh;
        // Copies the built vertices and UVs so they can be edited in place and uploaded again each
        // step.
        waterMeshVertices = waterMesh.vertices.ToList();
        waterMeshUVs = waterMesh.uv.ToList();

        defaultHeight = height;

        // Surface points start flat at the rest height in world space, one per mesh column.
        for ( var x = 0; x < xVerts; x++ ) {
            var position = new Vector3( transform.position.x + x * xIncrement, transform.position.y + height, transform.position.z );
            waterPoints.Add( new WaterPoint { Position = position } );
        }

        UpdateColliders();
        
        // Shared pool of 250 splash particle systems that GenerateSplash draws from.
        ps_pool_splash = ParticleSystemPool.GetPool( prefab_ps_splash, splashParticlesPoolSize );

        if ( AnimateWaterHeight ) {
            waterHeightTransform = new GameObject().transform;
            waterHeightTransform.name = "WaterHeightTransform";
            waterHeightTransform.parent = transform;
            waterHeightTransform.position = Vector3.zero;
        }
    }

    private void OnDestroy() {
        WatersInScene.Remove( this );
    }

    /// <summary>
    /// The splash-sound cooldown uses frame time, while the rest of the simulation runs in
    /// FixedUpdate.
    /// </summary>
    private void Update() {
        elapsed_SplashSound += Time.deltaTime;
    }

    private void FixedUpdate() {
        // The animated height loops: once elapsed time reaches the curve's Duration(), that
        // duration is subtracted.
        if ( AnimateWaterHeight ) {
            waterHeightAnimElapsed += Time.fixedDeltaTime;
            if ( waterHeightAnimElapsed >= WaterHeightVsTime.Duration() )
                waterHeightAnimElapsed -= WaterHeightVsTime.Duration();
            height = WaterHeightVsTime.Evaluate( waterHeightAnimElapsed );
        }
        
        randomSplashTimer += Time.fixedDeltaTime;
        if ( randomSplashTimer >= timeBetweenRandomWaves ) {
            randomSplashTimer -= timeBetweenRandomWaves;
            RandomWave();
        }
        
        // Drops destroyed colliders first, because the loops below read their bounds and
        // rigidbodies.
        collidersInsideTrigger.RemoveAll( delegate( Collider f ) { return f == null; } );
        submersedColliders.RemoveAll( delegate( Collider f ) { return f == null; } );
        foreach ( var col in collidersInsideTrigger )
            GenerateColliderMovementWaves( col );

        // The springs step before UpdateColliders so the trigger box follows the current height,
        // and buoyancy then reads the updated point heights.
        UpdateWaterPoints();
        UpdateColliders();

        for ( var i = 0; i < collidersInsideTrigger.Count; i++ )
            UpdateBuoyancy( collidersInsideTrigger[i] );

        // Uploads the vertices edited in UpdateWaterPoints; normals and bounds are recalculated
        // because the surface rows moved.
        waterMesh.SetVertices( waterMeshVertices );
        waterMesh.SetUVs(0, waterMeshUVs);
        waterMesh.RecalculateNormals();
        waterMesh.RecalculateBounds();

        // Snapshot used in the next step's UpdateBuoyancy to detect a collider that has just left
        // the water.
        submersedColliders_prev.Clear();
        submersedColliders_prev.AddRange( submersedColliders );
    }

    /// <summary>
    /// Only solid, non-mesh colliders that have a rigidbody and no WaterIgnoreBuoyancy component
    /// are tracked.
    /// </summary>
    private void OnTriggerEnter( Collider other ) {
        if ( other is MeshCollider )
            return;
        if ( other.isTrigger )
            return;
        if ( other.attachedRigidbody == null )
            return;
        if ( other.GetComponent<WaterIgnoreBuoyancy>() != null )
            return;
        collidersInsideTrigger.AddDistinct( other );
    }

    /// <summary>
    /// Leaving the trigger removes the collider from both lists, so no exit splash comes from
    /// UpdateBuoyancy in this case.
    /// </summary>
    private void OnTriggerExit( Collider other ) {
        collidersInsideTrigger.Remove( other );
        submersedColliders.Remove( other );
    }

    /// <summary>
    /// Returns the water to its starting state: clears tracked colliders, restores the rest height,
    /// flattens and stops every surface point and resets both timers.
    /// </summary>
    void IWorldResettable.OnWorldReset() {
        collidersInsideTrigger.Clear();
        submersedColliders.Clear();
        submersedColliders_prev.Clear();
        // Disabled here and turned back on by the UpdateColliders call in the next FixedUpdate.
        triggerCollider.enabled = false;
        height = defaultHeight;
        
        for ( var i = 0; i < waterPoints.Count; i++ ) {
            waterPoints[i].Position = new Vector3(waterPoints[i].Position.x,transform.position.y + defaultHeight,transform.position.z);
            waterPoints[i].Velocity = 0;
            waterPoints[i].LeftDelta = 0;
            waterPoints[i].RightDelta = 0;
        }
        
        // Flattens the fill top row (indices Count to 2·Count−1) back to the rest height.
        for ( var i = 0; i < waterPoints.Count; i++ )
            waterMeshVertices[i + waterPoints.Count] = new Vector3(waterMeshVertices[i + waterPoints.Count].x, height, waterMeshVertices[i + waterPoints.Count].z);
        
        randomSplashTimer = 0;
        waterHeightAnimElapsed = 0;
    }

    /// <summary>
    /// Starts a pooled particle burst and may play a sound; the particle count, speeds and sizes
    /// come from curves keyed on impact speed. A count of zero or less, or an empty pool, skips the
    /// splash entirely, sound included.
    /// </summary>
    private void GenerateSplash( Vector3 splashPoint, Vector3 splashVelocity ) {
        var speed = splashVelocity.magnitude;
        var count = (int) ImpactSpeedVsParticleEmissionCount.Evaluate( speed );
        if ( count <= 0 )
            return;
        
        var ps = ps_pool_splash.GetNextAvailable();
        if ( ps == null )
            return;

        ps.transform.position = splashPoint + Vector3.up * SplashParticlesVerticalOffset;
        ps.transform.rotation = Quaternion.identity;
        // The spray follows the impact direction with its vertical part made positive, so a body
        // falling in still throws particles upward.
        var d = splashVelocity.normalized;
        d.y = Mathf.Abs( d.y );
        ps.transform.forward = d;
        var emissionMod = ps.emission;
        // Burst 0 is replaced with a single burst of count particles at time zero.
        emissionMod.SetBurst( 0, new ParticleSystem.Burst( 0.0f, count ) );
        emissionMod.enabled = true ;
        var mainMod = ps.main;
        mainMod.startSpeed = new ParticleSystem.MinMaxCurve( ImpactSpeedVsParticleEmissionSpeedMin.Evaluate( speed ), ImpactSpeedVsParticleEmissionSpeedMax.Evaluate( speed ) );
        mainMod.startSize = new ParticleSystem.MinMaxCurve( ImpactSpeedVsParticleEmissionSizeMin.Evaluate( speed ), ImpactSpeedVsParticleEmissionSizeMax.Evaluate( speed ) );
        ps.gameObject.SetActive( true );
        
        // Needs both the cooldown since the last sound and enough vertical speed; playing resets
        // the cooldown.
        if ( elapsed_SplashSound > MinTimeBetweenSplashImpactSounds && Mathf.Abs( splashVelocity.y ) >= MinVerticalSpeedForSplashImpactSound ) {
            elapsed_SplashSound = 0f;
            AudioManager.Instance.PlayClipAtPosition( SE_SplashImpact, splashPoint, ImpactSpeedVsVolume.Evaluate( speed ), ImpactSpeedVsPitch.Evaluate( speed ), true );
        }
    }

    /// <summary>
    /// Adds a random velocity to one random surface point and scaled copies to its neighbours, e.g.
    /// 0.02 gives 0.01 to each neighbour at the default scale of 0.5.
    /// </summary>
    private void RandomWave() {
        var randomWaterPoint = Random.Range( 0, waterPoints.Count );
        var randomVelocity = Random.Range( minVelocity, maxVelocity );
        waterPoints[randomWaterPoint].Velocity += randomVelocity;
        if ( randomWaterPoint > 0 )
            waterPoints[randomWaterPoint - 1].Velocity += randomVelocity * neighbourVertVelocityScale;
        if ( randomWaterPoint < waterPoints.Count - 1 )
            waterPoints[randomWaterPoint + 1].Velocity += randomVelocity * neighbourVertVelocityScale;
    }

    /// <summary>
    /// Advances the surface in three passes: a damped spring step per point, a spread pass that
    /// pushes neighbours toward each other's heights, then clamping. The resulting heights are
    /// finally copied into the mesh.
    /// </summary>
    private void UpdateWaterPoints() {
        for ( var i = 0; i < waterPoints.Count; i++ ) {
            var point = waterPoints[i];
            var heightOffset = point.Position.y - height - transform.position.y;
            var springForce = -springConstant * heightOffset - point.Velocity * damping;
            point.Velocity += springForce;
            point.Position += new Vector3(0, point.Velocity, 0);
        }

        // Every point's new height is already fixed before this pass, so the order of neighbour
        // updates does not matter; for example, a point 0.2 above its left neighbour adds 0.1·0.2
        // = 0.02 to that neighbour's velocity.
        for ( var i = 0; i < waterPoints.Count; i++ ) {
            if ( i > 0 ) {
                var heightA = waterPoints[i].Position.y;
                var heightB = waterPoints[i - 1].Position.y;
                waterPoints[i].LeftDelta = spread * ( heightA - heightB );
                waterPoints[i - 1].Velocity += waterPoints[i].LeftDelta * waveSpeed;
            }

            if ( i < waterPoints.Count - 1 ) {
                var heightA = waterPoints[i].Position.y;
                var heightB = waterPoints[i + 1].Position.y;
                waterPoints[i].RightDelta = spread * ( heightA - heightB );
                waterPoints[i + 1].Velocity += waterPoints[i].RightDelta * waveSpeed;
            }
        }

        // No point may drop below the water's base, the transform's y.
        for ( var i = 0; i < waterPoints.Count; i++ ) 
            waterPoints[i].Position.y = Mathf.Clamp( waterPoints[i].Position.y, transform.position.y,float.MaxValue );

        // The edge points are also limited to 0.5 above the rest surface.
        var leftMostWaterPoint = waterPoints[0];
        var rightMostWaterPoint = waterPoints[waterPoints.Count - 1];
        leftMostWaterPoint.Position.y = Mathf.Clamp(leftMostWaterPoint.Position.y,transform.position.y,transform.position.y + height + maxEdgeWaveHeight);
        rightMostWaterPoint.Position.y = Mathf.Clamp(rightMostWaterPoint.Position.y,transform.position.y,transform.position.y + height + maxEdgeWaveHeight);

        // Column i's height is written to the fill top row and both waterline rows, at offsets
        // Count, 2·Count and 3·Count; InverseTransformPoint converts it to the mesh's local y.
        for ( var i = 0; i < waterPoints.Count; i++ ) {
            var height = transform.InverseTransformPoint( waterPoints[i].Position ).y;
            var index = waterPoints.Count + i;
            var v = waterMeshVertices[index];
            v.y = height;
            waterMeshVertices[index] = v;
            index += waterPoints.Count;
            v = waterMeshVertices[index];
            v.y = height;
            waterMeshVertices[index] = v;
            index += waterPoints.Count;
            v = waterMeshVertices[index];
            v.y = height;
            waterMeshVertices[index] = v;
        }
    }

    /// <summary>
    /// Makes bodies falling into the water push down the surface points beneath their horizontal
    /// span. Each point from the left index up to, but not including, the right index runs a small
    /// sphere query, and any hit can set the point's velocity.
    /// </summary>
    private void GenerateColliderMovementWaves( Collider col ) {
        var colBoundsMinX = Mathf.Clamp( col.bounds.min.x, leftEdgeX, rightEdgeX );
        var colBoundsMaxX = Mathf.Clamp( col.bounds.max.x, leftEdgeX, rightEdgeX );
        
        var leftIndex = GetClosestWaterPointIndex(colBoundsMinX);
        var rightIndex = GetClosestWaterPointIndex(colBoundsMaxX);
        
        // Flush the previous frame's array values.
        for ( var i = 0; i < overlapSphereColliders.Length; i++ )
            overlapSphereColliders[i] = null;

        // Hits come from the default layer mask with triggers ignored, so they need not be col
        // itself.
        for ( var i = leftIndex; i < rightIndex; i++ ) {
            var hits = Physics.OverlapSphereNonAlloc( waterPoints[i].Position, overlapSphereRadius, overlapSphereColliders, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore );
            for ( var j = 0; j < hits; j++ ) {
                var otherCol = overlapSphereColliders[j];
                if ( otherCol.attachedRigidbody == null )
                    continue;
                // Only bodies whose centre is above the point count, so a point is never pushed by
                // something beneath it.
                if ( otherCol.bounds.center.y < waterPoints[i].Position.y )
                    continue;

                var bounds = otherCol.bounds.size;
                // modifiedY is how far the point sits above the hit body's bottom; for bodies
                // taller than 1 unit, points more than 1 unit up inside them are skipped, e.g. a
                // 4-unit-tall body with its centre 0.5 above the point gives 1.5 and is skipped.
                var modifiedY = bounds.y / 2 - Mathf.Abs( waterPoints[i].Position.y - otherCol.bounds.center.y );
                if ( modifiedY > ( 1 > bounds.y ? bounds.y : 1 ) )
                    continue;
                
                var velocity = otherCol.attachedRigidbody.velocity;
                // Only downward speeds faster than 1 count, and they replace the point's velocity
                // rather than adding to it: a fall at −8 sets it to −0.1.
                if ( velocity.y < -1f )
                    waterPoints[i].Velocity = velocity.y * collisionVelocityFactor;
            }
        }
    }

    /// <summary>
    /// Resizes the trigger box and side walls to the current height and mesh. The first call needs
    /// a trigger BoxCollider and at least two other BoxColliders on this object; LINQ's First
    /// throws if there is no trigger.
    /// </summary>
    private void UpdateColliders() {
        if ( mf == null ) mf = GetComponent<MeshFilter>();

        if ( triggerCollider == null || sideCollider_front == null || sideCollider_rear == null ) {
            var boxColliders = GetComponents<BoxCollider>().ToList();
            triggerCollider = boxColliders.First( c => c.isTrigger );
            boxColliders.Remove( triggerCollider );
            sideCollider_front = boxColliders[0];
            sideCollider_rear = boxColliders[1];
        }

        triggerCollider.enabled = true;
        triggerCollider.isTrigger = true;
        // The trigger spans from the base to 1 unit above the surface, e.g. height 3 gives size y
        // 4 with centre y 2.
        triggerCollider.size = new Vector3( width, height + triggerHeightOffset, mf.sharedMesh.bounds.size.z );
        triggerCollider.center = new Vector3( width / 2, height / 2 + ( triggerHeightOffset / 2 ), 0 );

        var bounds = mf.sharedMesh.bounds;
        var sideColliderSize = new Vector3( bounds.size.x, bounds.size.y, sideColliderThickness );
        // The side walls are placed symmetrically in front of and behind the mesh bounds along z.
        var zOffset = new Vector3( 0, 0, bounds.size.z / 2 + spread - 0.01f );

        sideCollider_front.size = sideColliderSize;
        sideCollider_front.center = bounds.center + zOffset;
        sideCollider_rear.center = bounds.center - zOffset;
        sideCollider_rear.size = sideColliderSize;
    }

    /// <summary>
    /// Runs once per fixed step for each tracked collider: it checks submersion against the nearest
    /// surface point, applies forces to the submerged part and decides whether a splash is due.
    /// Kinematic bodies are ignored.
    /// </summary>
    private void UpdateBuoyancy(Collider col) {
        if ( col.attachedRigidbody == null || col.attachedRigidbody.isKinematic )
            return;
        
        var closestWaterPoint = waterPoints[GetClosestWaterPointIndex(col.bounds.center.x)];
        // A collider counts as in the water once the bottom of its bounds is below the surface
        // point nearest its centre.
        var colliderIntersectsWater = col.bounds.min.y < closestWaterPoint.Position.y;
        var generateSplashAtEntryPoint = false;
        
        if ( colliderIntersectsWater ) {
            if (!submersedColliders.Contains(col)) {
                submersedColliders.Add(col);
                generateSplashAtEntryPoint = true;
            }
            
            // Water plane points from left to right
            var p1 = new Vector2( leftEdgeX, closestWaterPoint.Position.y );
            // The outline is clipped against a flat line across the whole width at that point's
            // height, not against the wavy surface.
            var p2 = new Vector2( rightEdgeX, closestWaterPoint.Position.y );
            
            // The outline comes from the shared buffer GetColliderPolygonPoints fills, so it must
            // be consumed before the next collider is processed.
            var clippedPolygon = WaterPolygonClipping.GetIntersectedPolygon( GetColliderPolygonPoints( col, out var colliderVertexCount ), colliderVertexCount, p1, p2, out var outputVertexCount );

            if ( outputVertexCount > 0 ) {
                ApplyBuoyancyForces( col, clippedPolygon, outputVertexCount );

                // A clipped polygon with fewer vertices than the full outline also triggers a
                // splash.
                if ( outputVertexCount < colliderVertexCount )
                    generateSplashAtEntryPoint = true;
            }
        }
        else {
            submersedColliders.Remove(col);
            // A collider that was submersed last step and is out now has just left the water,
            // which also splashes.
            if ( submersedColliders_prev.Contains( col ) ) 
                generateSplashAtEntryPoint = true;
        }

        // The splash is placed at the bottom-centre of the bounds and driven by the body's
        // velocity.
        if ( generateSplashAtEntryPoint && !WaterIgnoreSplash.ColliderIgnoresSplashes( col ) )
            GenerateSplash( new Vector3(col.bounds.center.x,col.bounds.min.y,col.bounds.center.z), col.attachedRigidbody.velocity );
    }
    
    /// <summary>
    /// Applies forces for the submerged polygon: buoyancy at its centroid, then drag and lift on
    /// each edge facing the flow. Optional WaterBuoyancyModifier values scale each kind of force.
    /// </summary>
    private void ApplyBuoyancyForces( Collider col, Vector2[] intersectionPolygonPoints, int intersectionPolygonPointsCount ) {
        var body = col.attachedRigidbody;
        if ( body == null )
            return;
        
        // The buoyant force is area times 0.5 times the multiplier against gravity, e.g. area 2
        // with gravity −9.81 gives 9.81 upward; applying it at the centroid lets off-centre
        // submersion rotate the body.
        var pc = GetPolygonAreaAndCentroid( intersectionPolygonPoints, intersectionPolygonPointsCount, out var pArea );
        var pDensity = pArea * waterDensity;

        var buoyantFluidDensity = 1f;
        var linearDragMultiplier = 1f;
        var transverseDragMultiplier = 1f;
        var buoyancyModifier = WaterBuoyancyModifier.GetByCollider( col );
        if ( buoyancyModifier != null ) {
            buoyantFluidDensity = buoyancyModifier.BuoyantForceMultiplier;
            linearDragMultiplier = buoyancyModifier.DragForceMultiplier;
            transverseDragMultiplier = buoyancyModifier.LiftForceMultiplier;
        }

        var buoyantForce = pDensity * buoyantFluidDensity * -Physics.gravity;
        body.AddForceAtPosition( buoyantForce, pc );
        if ( showBuoyantForceDir )
            Debug.DrawRay( pc, buoyantForce.normalized, Color.green );
        
        // Edges are walked cyclically, so the last edge runs from the final vertex back to the
        // first.
        for ( var i = 0; i < intersectionPolygonPointsCount; i++ ) {
            var p1 = intersectionPolygonPoints[i];
            var p2 = intersectionPolygonPoints[( i + 1 ) % intersectionPolygonPointsCount];
            var midPoint = 0.5f * ( p1 + p2 );
            
            var velocity = body.GetPointVelocity( midPoint );
            var vmag = velocity.magnitude;
            velocity.Normalize();
            
            var edgeLine = p2 - p1;
            var elength = edgeLine.magnitude;
            edgeLine.Normalize();
            
            // Cross(−1, edge) gives (−edge.y, edge.x), the edge direction rotated 90°
            // counter-clockwise.
            var normal = Cross( velocityFilter, edgeLine );
            var normVel = Vector2.Dot( normal, velocity );

            // Only edges whose normal points against the local velocity receive drag and lift; a
            // zero velocity normalizes to zero and gives zero force.
            if ( normVel <= 0 ) {
                // Drag opposes motion and its magnitude is capped at 400: normVel −1, edge length
                // 1 and speed 10 give −1·0.2·1·0.5·100 = −10, i.e. 10 against the velocity.
                Vector2 dragForce = Mathf.Max( normVel * dragCoefficient * elength * 0.5f * vmag * vmag, -maxDrag ) * velocity * linearDragMultiplier;
                body.AddForceAtPosition( dragForce, midPoint );

                var tangVel = Vector2.Dot( edgeLine, velocity );
                // Lift acts along (v.y, −v.x), perpendicular to the velocity; its magnitude is
                // capped at 200.
                var liftMag = Mathf.Min( normVel * tangVel * liftCoefficient * elength * 0.5f * vmag * vmag, maxLift );
                var perpFluidDir = Cross( 1.0f, velocity );
                var liftForce = liftMag * perpFluidDir * transverseDragMultiplier;
                body.AddForceAtPosition( liftForce, midPoint );

                if ( showVelocityDir )
                    Debug.DrawRay( midPoint, velocity, Color.magenta );
                if ( showLiftDir )
                    Debug.DrawRay( midPoint, perpFluidDir, Color.yellow );
                if ( showDragDir )
                    Debug.DrawRay( midPoint, -velocity, Color.red );
                if ( showPolyEdgeNormals )
                    Debug.DrawRay( midPoint, normal, Color.cyan );
            }
        }
        
        // Debug outline of the submerged polygon, drawn only when it has at least three vertices.
        if ( showPolygons && intersectionPolygonPointsCount > 2 ) {
            for ( var i = 0; i < intersectionPolygonPointsCount; i++ ) {
                if ( i < intersectionPolygonPointsCount - 1 )
                    Debug.DrawLine( intersectionPolygonPoints[i], intersectionPolygonPoints[i + 1], Color.blue );
                else
                    Debug.DrawLine( intersectionPolygonPoints[i], intersectionPolygonPoints[0], Color.blue );
            }
        }
    }

    /// <summary>
    /// 2D cross product of a scalar with a vector: (a·b.y, −a·b.x).
    /// </summary>
    private Vector2 Cross( float a, Vector2 b ) {
        return new Vector2( a * b.y, -a * b.x );
    }

    /** Returns the collider polygon points. Returned array may have unused/obsolete elements at the end, count param returns the number of relevant elements. */
    private readonly static Vector2[] colliderPolygonPoints = new Vector2[7];
    /// <summary>
    /// Builds a counter-clockwise 2D outline in the XY plane that only considers rotation about z.
    /// Boxes give 4 points, spheres 4 and capsules 6; any other collider type gives a count of 0.
    /// </summary>
    private Vector2[] GetColliderPolygonPoints( Collider col, out int count ) {
        count = 0;
        if ( col is BoxCollider box ) {
            float angle = box.transform.eulerAngles.z;
            var radAngle = box.transform.eulerAngles.z * Mathf.Deg2Rad;
            // At multiples of 90° the world bounds already match the box, so their corners are
            // used as they are.
            if ( angle == 0 || angle == 90 || angle == 180 || angle == 270 || angle == 360 ) {
                colliderPolygonPoints[0] = new Vector2( box.bounds.min.x, box.bounds.center.y + box.bounds.extents.y );
                colliderPolygonPoints[1] = new Vector2( box.bounds.min.x, box.bounds.center.y - box.bounds.extents.y );
                colliderPolygonPoints[2] = new Vector2( box.bounds.max.x, box.bounds.center.y - box.bounds.extents.y );
                colliderPolygonPoints[3] = new Vector2( box.bounds.max.x, box.bounds.center.y + box.bounds.extents.y );
            }
            else {
                // Otherwise the box is rebuilt from its size times localScale, not the world
                // scale, and rotated about the bounds centre.
                var extX = box.size.x * box.transform.localScale.x / 2;
                var extY = box.size.y * box.transform.localScale.y / 2;
                colliderPolygonPoints[0] = new Vector2( box.bounds.center.x - extX, box.bounds.center.y + extY );
                colliderPolygonPoints[1] = new Vector2( box.bounds.center.x - extX, box.bounds.center.y - extY );
                colliderPolygonPoints[2] = new Vector2( box.bounds.center.x + extX, box.bounds.center.y - extY );
                colliderPolygonPoints[3] = new Vector2( box.bounds.center.x + extX, box.bounds.center.y + extY );

                // Standard 2D rotation of each corner about the bounds centre by the z angle.
                for ( int i = 0; i < 4; i++ ) {
                    colliderPolygonPoints[i] = new Vector2((colliderPolygonPoints[i].x - box.bounds.center.x) * Mathf.Cos(radAngle) - (colliderPolygonPoints[i].y - box.bounds.center.y) * Mathf.Sin(radAngle) + box.bounds.center.x, (colliderPolygonPoints[i].x - box.bounds.center.x) * Mathf.Sin(radAngle) + (colliderPolygonPoints[i].y - box.bounds.center.y) * Mathf.Cos(radAngle) + box.bounds.center.y);
                }
            }
            count = 4;
        }

        // A sphere becomes a diamond of 4 points at 0°, 90°, 180° and 270°, rotated by the z
        // angle.
        if ( col is SphereCollider sphere ) {
            var center = sphere.bounds.center;
            var scale = sphere.transform.localScale;
            // The radius uses the largest scale component plus 0.125, e.g. radius 0.5 at scale 1
            // gives 0.625.
            var extents = 0.125f + sphere.radius * scale.x;
            if ( scale.y > scale.x && scale.y > scale.z )
                extents = 0.125f + sphere.radius * scale.y;
            if ( scale.z > scale.x && scale.z > scale.y )
                extents = 0.125f + sphere.radius * scale.z;

            for ( var i = 0; i < 4; i++ ) {
                var radAngle = 90 * i * Mathf.Deg2Rad;
                var point = new Vector2( center.x + extents * Mathf.Cos( radAngle ), center.y + extents * Mathf.Sin( radAngle ) );
                radAngle = sphere.transform.eulerAngles.z * Mathf.Deg2Rad;
                point = new Vector2( ( point.x - center.x ) * Mathf.Cos( radAngle ) - ( point.y - center.y ) * Mathf.Sin( radAngle ) + center.x, ( point.x - center.x ) * Mathf.Sin( radAngle ) + ( point.y - center.y ) * Mathf.Cos( radAngle ) + center.y );
                colliderPolygonPoints[i] = point;
                count++;
            }
        }

        // A capsule becomes a hexagon whose upper three points move up and lower three move down,
        // stretching it along the capsule's length.
        if ( col is CapsuleCollider capsule ) {
            var scale = capsule.transform.localScale;
            var center = capsule.bounds.center;
            var extents = 0.125f + capsule.radius * capsule.transform.localScale.x;
            if ( scale.y > scale.x && scale.y > scale.z )
                extents = 0.125f + capsule.radius * scale.y;
            if ( scale.z > scale.x && scale.z > scale.y )
                extents = 0.125f + capsule.radius * scale.z;
            var direction = capsule.direction; // 0 = x , 1 = y 
            
            // Always use an even amount, so get nearest highest even number. 
            var numSides = 6;
            if ( numSides % 2 != 0 )
                numSides += 1;
            var halfOfSides = numSides / 2;

            // Half the straight section plus 0.1: height 2, scale 1 and extents 0.625 give (2 −
            // 1.25)/2 + 0.1 = 0.475.
            var aproxHeight = ( capsule.height * capsule.transform.localScale.y - 2 * extents ) / 2 + spread;
            var step = 360f / numSides;
            for ( var i = 0; i < numSides; i++ ) {
                // With 6 sides the points sit at 30°, 90°, 150°, 210°, 270° and 330°.
                var radAngle = ( ( 360 / numSides ) * i + step / 2 ) * Mathf.Deg2Rad;
                var point = new Vector2( center.x + extents * Mathf.Cos( radAngle ),
                                         center.y + ( i < halfOfSides ? aproxHeight : -aproxHeight ) + extents * Mathf.Sin( radAngle ) );
                // Capsules with direction 1 keep the z angle; any other direction adds 90°.
                radAngle = ( direction == 1 ? capsule.transform.eulerAngles.z : capsule.transform.eulerAngles.z + 90 ) * Mathf.Deg2Rad;
                point = new Vector2( ( point.x - center.x ) * Mathf.Cos( radAngle ) - ( point.y - center.y ) * Mathf.Sin( radAngle ) + center.x, ( point.x - center.x ) * Mathf.Sin( radAngle ) + ( point.y - center.y ) * Mathf.Cos( radAngle ) + center.y );
                colliderPolygonPoints[i] = point;
                count++;
            }
        }
        return colliderPolygonPoints;
    }

    /// <summary>
    /// Shoelace formula: the signed area is positive for counter-clockwise vertex order, and the
    /// centroid is the cross-weighted sum divided by 6·area.
    /// </summary>
    private Vector2 GetPolygonAreaAndCentroid( Vector2[] polygonVerts, int polygonVerticesCount, out float polygonArea ) {
        var centroid = new Vector2( 0, 0 );
        polygonArea = 0;
        for ( var i = 0; i < polygonVerticesCount; i++ ) {
            var vertex0 = polygonVerts[i];
            var vertex1 = i + 1 < polygonVerticesCount ? polygonVerts[i + 1] : polygonVerts[0];
            var cross = vertex0.x * vertex1.y - vertex0.y * vertex1.x;
            var triangleArea = 0.5f * cross;
            polygonArea += triangleArea;
            var x = ( vertex0.x + vertex1.x ) * cross;
            var y = ( vertex0.y + vertex1.y ) * cross;
            centroid += new Vector2( x, y );
        }

        // The centroid is divided by the signed area before any clamping, so the sign of each
        // cross term cancels out.
        centroid *= 1 / ( 6.0f * polygonArea );
        // A negative area, from clockwise order, is returned as 0, which gives no buoyancy.
        if ( polygonArea < 0 )
            polygonArea = 0;
        return centroid;
    }

    /// <summary>
    /// Rounds the clamped distance from the left edge to the nearest column: with 0.23 spacing, 0.5
    /// gives 2.17 and so index 2. The result stays between 0 and xSegments.
    /// </summary>
    private int GetClosestWaterPointIndex(float xPosition) {
        var relativeXPosition = Mathf.Clamp( xPosition - leftEdgeX, 0, width ); // Distance from the water's left edge, clamped to the water
        var xSegments = (int) Mathf.Ceil( width * segmentsPerUnit );
        var xIncrement = width / xSegments;
        return Mathf.RoundToInt(relativeXPosition / xIncrement);
    }

    /// <summary>
    /// True if any registered water currently lists the collider as submersed.
    /// </summary>
    public static bool ColliderIsInWater( Collider col ) {
        foreach ( var water in WatersInScene ) {
            if ( water.submersedColliders.Contains( col ) )
                return true;
        }
        return false;
    }

    public static bool PointIsUnderwater( Vector3 point )
    {
        return PointIsUnderwater(point, out float tempDepth);
    }
    /// <summary>
    /// Takes the first water whose trigger bounds contain the point and whose nearest surface point
    /// lies above it. Depth is the point's y minus the surface y, so it is negative underwater:
    /// surface 5 and point 3.5 give −1.5.
    /// </summary>
    public static bool PointIsUnderwater( Vector3 point, out float depth )
    {
        foreach ( var water in WatersInScene )
        {
            // A point inside a trigger but above that water's surface goes on to check the other
            // waters.
            if (water.triggerCollider.bounds.Contains(point))
            {
                var closestWaterPointIndex = water.GetClosestWaterPointIndex(point.x);
                if (closestWaterPointIndex < 0 || closestWaterPointIndex >= water.waterPoints.Count)
                {
                    Debug.Log($"Water: WARNING! GetClosestWaterPointIndex() returned value outside range of waterPoints.Count (name = {water.name}, pos = {water.transform.position}). Value returned was: {closestWaterPointIndex}, but waterPoints.Count == {water.waterPoints.Count}");
                }
                var waterPoint = water.waterPoints[Mathf.Clamp(closestWaterPointIndex, 0, water.waterPoints.Count - 1)];
                
                // With no match, depth is set to 0 and false is returned.
                depth = point.y - waterPoint.Position.y;
                if (depth < 0)
                    return true;
            }
        }
        depth = 0;
        return false;
    }

    /// <summary>
    /// Per-step spring constants: velocity changes by −0.01·offset − 0.01·velocity, and neighbour
    /// spread uses 0.1 of the height difference.
    /// </summary>
    private const float springConstant = 0.01f;
    private const float damping = 0.01f;
    private const float spread = 0.1f;
    private const float collisionVelocityFactor = 0.0125f;
    private const float waveSpeed = 1f;
    
    /// <summary>
    /// Scales submerged area into buoyancy before gravity is applied.
    /// </summary>
    private const float waterDensity = 0.5f;
    private const float dragCoefficient = 0.2f;
    private const float liftCoefficient = 0.9f;
    private const float maxDrag = 400f;
    private const float maxLift = 200f;
    
    /// <summary>
    /// Radius of the sphere queried at each surface point in GenerateColliderMovementWaves.
    /// </summary>
    private const float overlapSphereRadius = 0.05f;
    
    private const int polygonVertices = 4;
    private const float velocityFilter = -1;
    private const float maxEdgeWaveHeight = 0.5f;
    private const float interactionRegion = 1f;
    /// <summary>
    /// Converts texture pixels to world units for the editor-built UVs.
    /// </summary>
    private const float pixelsPerUnit = 100f;
    /// <summary>
    /// Columns per world unit; OnValidate, Awake and GetClosestWaterPointIndex all derive the same
    /// spacing from it.
    /// </summary>
    private const float segmentsPerUnit = 4f;
    private const int ySegments = 1;
    private const float zSize = 1f;
    private const float frontFaceOffset = 0.005f;
    /// <summary>
    /// How far the trigger box reaches above the surface.
    /// </summary>
    private const float triggerHeightOffset = 1f;
    private ParticleSystemPool ps_pool_splash;
    private const int splashParticlesPoolSize = 250;
    private const float sideColliderThickness = 0.2f;
}
