// Stand-in for Amplify Occlusion (ambient occlusion image effect): the component, switched by enabled.
using UnityEngine;

public class AmplifyOcclusionEffect : MonoBehaviour
{
}
