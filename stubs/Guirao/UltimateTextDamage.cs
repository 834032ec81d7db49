// Stand-in for Guirao.UltimateTextDamage (floating damage text asset): src only imports the namespace.
using UnityEngine;

namespace Guirao.UltimateTextDamage
{
    public class UltimateTextDamageManager : MonoBehaviour
    {
    }
}
