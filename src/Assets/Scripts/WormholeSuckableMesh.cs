using Deform;
using UnityEngine;

public class WormholeSuckableMesh : MonoBehaviour, IWorldResettable
{
    [HeaderAttribute("Parameters")]
    [SerializeField] private Renderer originalRenderer;
    public Rigidbody OriginalRigidbody;

    [HeaderAttribute("Runtime")]
    public bool SuckedIntoWormhole;
    private MeshFilter mf;
    private MeshRenderer mr;
    private Deformable deformable;
    private Mesh bakedMesh;

    public OnSuckedIntoWormholeEvent OnSuckedIn;


    private void Awake()
    {
        bakedMesh = new Mesh();
        // The handler runs only when the event is raised, so it may use mf and mr, which are added
        // further down in Awake.
        OnSuckedIn += wormhole =>
        {
            SuckedIntoWormhole = true;
            transform.parent = originalRenderer.transform;
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;

            // Skinned meshes are baked again so the copy takes the current pose; plain meshes keep
            // the copy made in Awake.
            if (originalRenderer is SkinnedMeshRenderer skinnedRenderer)
            {
                skinnedRenderer.BakeMesh(bakedMesh);
                mf.sharedMesh = null;
                mf.sharedMesh = bakedMesh;
            }
            mr.materials = originalRenderer.sharedMaterials;

            // Original meshes won't be visible and colliding anymore
            LayerHelper.SetHidden(OriginalRigidbody.gameObject, true);
            originalRenderer.enabled = false;
            mr.enabled = true;
            gameObject.layer = LayerHelper.DefaultLayer;
        };

        WorldResetHandler.RegisterWorldResettable(this);

        mf = gameObject.AddComponent<MeshFilter>();
        mr = gameObject.AddComponent<MeshRenderer>();

        // Any other renderer type leaves the new filter without a mesh.
        switch (originalRenderer)
        {
            case SkinnedMeshRenderer skinnedMeshRenderer:
                var m = new Mesh();
                skinnedMeshRenderer.BakeMesh(m);
                mf.sharedMesh = m;
                break;
            case MeshRenderer meshRenderer:
                var original_mf_mesh = meshRenderer.GetComponent<MeshFilter>().sharedMesh;
                // A copy, so deformers change this mesh rather than the original's shared mesh.
                mf.sharedMesh = Instantiate(original_mf_mesh);
                break;
        }

        mr.materials = originalRenderer.sharedMaterials;

        deformable = gameObject.AddComponent<Deformable>();

        Hide();
    }

    private void Start()
    {
        if (Wormhole.Instance != null)
        {
            // Without a wormhole instance no deformers are added.
            foreach (var d in Wormhole.Instance.SuckInDeformers) deformable.AddDeformer(d, true);
        }
    }

    void IWorldResettable.OnWorldReset()
    {
        // Undoes the sucked-in handler, making the original visible and colliding again.
        SuckedIntoWormhole = false;
        Hide();
        LayerHelper.SetHidden(OriginalRigidbody.gameObject, false);
        originalRenderer.enabled = true;
        originalRenderer.gameObject.layer = LayerHelper.DefaultLayer;
    }

    /// <summary>
    /// Identity local transform under the original renderer, so the copy sits exactly over it when
    /// shown.
    /// </summary>
    public void Hide()
    {
        mr.enabled = false;
        transform.parent = originalRenderer.transform;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
    }
}
