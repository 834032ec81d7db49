/*
 * Sizes the fire on the attached Flammable in proportion to its ps_volume at start.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class BurningPlatform : MonoBehaviour
{
  [Header("Fire")]
  [SerializeField]
  float FireParticleCountVsVolumeFactor = 100;

  [Header("Coals generation")]
  [SerializeField]
  private Mesh CoalsMesh;
  [SerializeField]
  private Material CoalsMaterial;
  [SerializeField]
  private float CoalsPerSquareMeter;
  [SerializeField]
  private float MinCoalSize;
  [SerializeField]
  private float MaxCoalSize;

  [SerializeField]
  private float MinCoalYPos;
  [SerializeField]
  private float MaxCoalYPos;

  [SerializeField]
  private float MinCoalZPos;
  [SerializeField]
  private float MaxCoalZPos;

  [Header("Generation")]
  [SerializeField]
  private float length = 1;

  [SerializeField]
  private bool regenerateNow;

  private void Start()
  {
    var flammable = GetComponent<Flammable>();
    // The product is truncated to an int. For example, a ps_volume of 0.5 with the default factor
    // of 100 gives 50, which is used as both the particle cap and the emission rate.
    int particleCount = (int)(flammable.ps_volume * FireParticleCountVsVolumeFactor);
    flammable.MaxFireParticles = particleCount;
    flammable.OverridenFinalEmissionRate = particleCount;
  }
}
