/*
 * Switches the carrot's physics between world values and lighter held values when a player grabs
 * or releases it, scaling its spring-trap force and its water buoyancy and drag by the same
 * held-to-world mass ratio. Awake caches the sibling and child components that later calls use.
 * When a wormhole sucks the carrot in, any grab is forced to release and further grabbing is
 * blocked until a world reset restores it. While LockZPosition is set, Update pins the carrot to z
 * = 0 each frame.
 */
using UnityEngine;

public class Carrot : MonoBehaviour, IWorldResettable, IPlayerGrabbable
{
  [HideInInspector]
  public Rigidbody rb;

  [Header("Physics")]
  [SerializeField]
  private float WorldMass = 1;

  [SerializeField]
  private float PickedUpMass = 0.1f;

  public bool LockZPosition;

  private PlayerGrabModifier playerGrabModifier;
  private SpringTrapForceModifier springTrapForceModifier;
  [HideInInspector]
  public WormholeSuckableMesh wormholeSuckableMesh;
  private WaterBuoyancyModifier waterBuoyancyModifier;

  const float waterFactor_Buoyancy = 4.25f;
  const float waterFactor_Drag = 2f;

  private void Awake()
  {
    rb = GetComponent<Rigidbody>();
    playerGrabModifier = GetComponent<PlayerGrabModifier>();
    springTrapForceModifier = GetComponent<SpringTrapForceModifier>();
    waterBuoyancyModifier = GetComponentInChildren<WaterBuoyancyModifier>();

    // The true argument also finds the mesh on inactive children.
    wormholeSuckableMesh = GetComponentInChildren<WormholeSuckableMesh>(true);

    wormholeSuckableMesh.OnSuckedIn += wormhole =>
    {
      playerGrabModifier.ForceGrabRelease();
      playerGrabModifier.CanBeGrabbed = false;

      // The story manager is optional, so the carrot also works in scenes without one.
      if (GameManagerStory.Instance != null)
      {
        GameManagerStory.Instance.OnWormholeSuckedInCarrot();
      }
    };
  }

  private void Update()
  {
    if (LockZPosition)
    {
      transform.position = new Vector3(transform.position.x, transform.position.y, 0);
    }
  }

  void IWorldResettable.OnWorldReset()
  {
    LayerHelper.SetHidden(gameObject, false);
    LockZPosition = true; // carrots always spawn in the x-y plane
    // Restores world mass, a spring-trap modifier of 1, and the full water multipliers.
    SetPickedUp(false);
    playerGrabModifier.CanBeGrabbed = true;
    transform.localScale = Vector3.one;
  }

  public void SetPickedUp(bool isPickedUp)
  {
    rb.mass = isPickedUp ? PickedUpMass : WorldMass;

    if (isPickedUp)
    {
      springTrapForceModifier.Modifier = PickedUpMass / WorldMass;
    }
    else
    {
      springTrapForceModifier.Modifier = 1f;
    }

    if (isPickedUp)
    {
      // With the defaults 0.1 / 1, the ratio is 0.1, so buoyancy becomes 4.25 * 0.1 = 0.425 and
      // drag becomes 2 * 0.1 = 0.2.
      var pickedUpMassRatio = PickedUpMass / WorldMass;
      waterBuoyancyModifier.BuoyantForceMultiplier = waterFactor_Buoyancy * pickedUpMassRatio;
      waterBuoyancyModifier.DragForceMultiplier = waterFactor_Drag * pickedUpMassRatio;
    }
    else
    {
      waterBuoyancyModifier.BuoyantForceMultiplier = waterFactor_Buoyancy;
      waterBuoyancyModifier.DragForceMultiplier = waterFactor_Drag;
    }
  }

  void IPlayerGrabbable.OnGrabbedByPlayer(Player grabbedBy)
  {
    SetPickedUp(true);
  }

  void IPlayerGrabbable.OnReleasedByPlayer(Player releasedBy)
  {
    SetPickedUp(false);
  }
}
