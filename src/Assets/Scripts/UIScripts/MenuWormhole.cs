/*
 * Spins a wormhole model and switches its audio between a looping ambient clip and a one-shot
 * close clip, according to PlayCloseSound. It also exposes its Animator, its key positions and
 * which layer-0 state is playing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuWormhole : MonoBehaviour
{
    [HeaderAttribute( "Sound Effects" )]
    public bool PlayCloseSound;
    [SerializeField] private AudioClip SE_WormholeAmbient;
    [SerializeField] private AudioClip SE_WormholeClose;

    [SerializeField] private Transform SuckInTransform;
    [SerializeField] private Transform SuckInVanishingPointTransform;
    [SerializeField] private Transform Armature;

    [SerializeField] private float RotationRate = -150.0f;

    private Animator animator;
    private AudioSource aSource;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        aSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // Unscaled time keeps the spin going while Time.timeScale is 0. Multiplying on the right
        // turns the armature about its own Y axis, at RotationRate degrees per second.
        Armature.rotation *= Quaternion.Euler( 0.0f, RotationRate * Time.unscaledDeltaTime, 0.0f );

        // Because the check compares against the current clip, each switch happens once. The close
        // clip plays one time and is not restarted while the flag stays set. The ambient loop
        // starts on the first Update, unless it is already the assigned clip.
        if( PlayCloseSound &&
            aSource.clip != SE_WormholeClose )
        {
            aSource.Stop();
            aSource.clip = SE_WormholeClose;
            aSource.loop = false;
            aSource.Play();
        }
        else if( !PlayCloseSound &&
                  aSource.clip != SE_WormholeAmbient )
        {
            aSource.Stop();
            aSource.clip = SE_WormholeAmbient;
            aSource.loop = true;
            aSource.Play();
        }
    }

    public Animator Animator
    {
        get
        {
            return this.animator;
        }
    }

    public Vector3 SuckInPoint
    {
        get
        {
            return SuckInTransform.position;
        }
    }
    public Vector3 VanishingPoint
    {
        get
        {
            return SuckInVanishingPointTransform.position;
        }
    }
    public Vector3 EntryForwardDirection
    {
        get
        {
            return SuckInVanishingPointTransform.position;
        }
    }

    public bool IsIdle
    {
        get
        {
            // Checks only the state currently active on layer 0, by name; during a transition this
            // reports the state being left.
            return animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Idle" );
        }
    }
    public bool IsEntering
    {
        get
        {
            return animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Enter" );
        }
    }
    public bool IsSuckingIn
    {
        get
        {
            return animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "SuckingIn" );
        }
    }
    public bool IsExiting
    {
        get
        {
            return animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Exit" );
        }
    }
}
