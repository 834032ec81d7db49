/*
 * A grabbable ball that pops when a rigidbody carrying a Player component hits it. Burst turns off
 * its collision and physics, drops any grab and pushes nearby rigidbodies outward. It then starts
 * an Update-driven animation that ramps the shader's _BurstAmount from 0 to 1, and a world reset
 * undoes all of it.
 */
using System.Linq;
using UnityEngine;

public class Beachball : MonoBehaviour, IWorldResettable
{
  [Header("Burst properties")]
  [SerializeField]
  private float BurstAnimDuration = 0.2f;
  [SerializeField]
  private float BurstExplosionForce = 50;
  [SerializeField]
  private float BurstExplosionRadius = 1.5f;
  [SerializeField]
  private float BurstExplosionLiftModifier = 1.2f;
  private float BurstAnimElapsed;

  private Rigidbody rb;
  private SphereCollider col;
  private MaterialPropertyBlock props;
  private MeshRenderer mr;
  private PlayerGrabModifier playerGrabModifier;
  private bool bursting = false;

  private void Awake()
  {
    rb = GetComponent<Rigidbody>();
    col = GetComponent<SphereCollider>();
    props = new MaterialPropertyBlock();
    mr = GetComponent<MeshRenderer>();
    playerGrabModifier = GetComponent<PlayerGrabModifier>();

    playerGrabModifier.CanBeGrabbed = true;
  }

  private void Update()
  {
    if (bursting)
    {
      BurstAnimElapsed += Time.deltaTime;
      // Progress is elapsed time over duration, clamped to 0..1. For example, 0.1 s into a 0.2 s
      // burst gives 0.5, and the value holds at 1 afterwards.
      SetBurstAmount(Mathf.Clamp01(BurstAnimElapsed / BurstAnimDuration));
    }
  }

  void IWorldResettable.OnWorldReset()
  {
    col.enabled = true;
    rb.isKinematic = false;
    playerGrabModifier.CanBeGrabbed = true;
    bursting = false;
    BurstAnimElapsed = 0;
    SetBurstAmount(0);
  }

  public void Burst()
  {
    // The collider is disabled before the overlap query below, so the ball's own collider is not
    // part of that query.
    col.enabled = false;
    rb.isKinematic = true;
    playerGrabModifier.ForceGrabRelease();
    playerGrabModifier.CanBeGrabbed = false;

    bursting = true;

    foreach (Rigidbody r in Physics.OverlapSphere(transform.position, BurstExplosionRadius).Select(c => c.attachedRigidbody).Where(r => r != null))
    {
      r.AddExplosionForce(BurstExplosionForce, transform.position, BurstExplosionRadius, BurstExplosionLiftModifier);
    }
  }

  private void SetBurstAmount(float amount)
  {
    // A property block changes only this renderer, not the shared material.
    props.SetFloat("_BurstAmount", amount);
    mr.SetPropertyBlock(props);
  }

  private void OnCollisionEnter(Collision collision)
  {
    if (collision.collider.attachedRigidbody != null && collision.collider.attachedRigidbody.GetComponent<Player>() != null)
    {
      Burst();
    }
  }
}
