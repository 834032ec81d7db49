/*
 * Builds a row of crowd figures from a prefab as children of this object and gives each a random
 * color, jump height and jump speed. These per-figure values are set through a property block on
 * each renderer, so every figure keeps its prefab's material without a new material instance being
 * made. The script runs in edit mode too, and Start and Regenerate rebuild the whole row after
 * deleting any existing children. Excitement is written to the shared CrowdMaterial, so it reaches
 * every renderer using that material, not just this crowd.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class Crowd : MonoBehaviour
{
    [Header("Crowd Generation")]
    [SerializeField] private Vector3 Spacing = new Vector3(1, 0, 0);
    [SerializeField] private int CrowdSize = 100;
    [SerializeField] private Material CrowdMaterial;
    [SerializeField] private GameObject Prefab_CrowdSingle;
    public Color[] CrowdColors;

    [Header("Crowd Movement")]
    public float ExcitementFactor = 1.0f;
    [SerializeField] private float MinJumpSpeed = 1.0f;
    [SerializeField] private float MaxJumpSpeed = 2.0f;
    [SerializeField] private float MinJumpHeight = 0.1f;
    [SerializeField] private float MaxJumpHeight = 1.0f;

    private List<GameObject> crowdUnits;
    private List<int> crowdMovementOffsetFactor;

    private void Start()
    {
        Regenerate();
    }

    private void OnDrawGizmosSelected()
    {
        // Runs while the object is selected in the editor, so inspector changes to
        // ExcitementFactor show up at once.
        SetCrowdExcitementFactor(ExcitementFactor);
    }

    public void SetCrowdExcitementFactor(float factor)
    {
        CrowdMaterial.SetFloat("_ExcitementFactor", factor);
    }


    public void Regenerate()
    {
        //delete all children
        foreach (var childTransform in GetComponentsInChildren<Transform>().Where(t => t != transform))
        {
            if (childTransform != null)
            {
                DestroyImmediate(childTransform.gameObject);
            }
        }

        for (int i = 0; i < CrowdSize; i++)
        {
            GameObject go = Instantiate(Prefab_CrowdSingle);
            go.transform.parent = transform;
            // Figures are spaced evenly along Spacing, e.g. with (1,0,0), figure 3 sits at local
            // (3,0,0).
            go.transform.localPosition = Spacing * i;
            go.transform.localScale = 1.5f * Vector3.one;
            go.isStatic = false;
            go.layer = gameObject.layer;

            MaterialPropertyBlock propBlock = new MaterialPropertyBlock();

            // The integer Random.Range excludes its upper bound, so the index stays within the
            // array.
            propBlock.SetColor("_Color", CrowdColors[Random.Range(0, CrowdColors.Length)]);
            propBlock.SetFloat("_JumpHeight", Random.Range(MinJumpHeight, MaxJumpHeight));
            propBlock.SetFloat("_JumpSpeed", Random.Range(MinJumpSpeed, MaxJumpSpeed));
            go.GetComponent<Renderer>().SetPropertyBlock(propBlock);
        }
    }
}
