/*
 * Each frame, tints the sausage's skinned mesh toward BurnColor by the average fire strength of
 * its Flammable parts. After all Updates, it pins every child rigidbody to z = 0.
 */
using UnityEngine;

/// <summary>
/// Hierarquy manager for hotdog-like characters.
/// </summary>
public class HotdogSausage : MonoBehaviour
{
    [SerializeField]
    private Color BurnColor;

    private Rigidbody[] rigidbodies;
    private Flammable[] flammables;
    private SkinnedMeshRenderer mr;
    private Color defaultColor;

    void Awake()
    {
        rigidbodies = GetComponentsInChildren<Rigidbody>();
        flammables = GetComponentsInChildren<Flammable>();
        mr = GetComponentInChildren<SkinnedMeshRenderer>();
        // Only material index 0 is read here and tinted in Update.
        defaultColor = mr.GetColor(0);
    }

    void Update()
    {
        float fireStrengthValue = 0f;
        foreach (Flammable flammable in flammables)
        {
            fireStrengthValue += flammable.CurrentFireStrength;
        }
        // Three parts at 0.9, 0.3 and 0 average to 0.4, so the colour moves 40% of the way to
        // BurnColor. Color.Lerp clamps values above 1.
        fireStrengthValue /= flammables.Length;

        mr.SetColor(0, Color.Lerp(defaultColor, BurnColor, fireStrengthValue));
    }

    void LateUpdate()
    {
        foreach (Rigidbody rb in rigidbodies)
        {
            rb.transform.position = new Vector3(rb.transform.position.x, rb.transform.position.y, 0f);
        }
    }
}
