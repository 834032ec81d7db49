/*
 * Receives an impalement: the Impaler, the hit point and the tip direction.
 */
using UnityEngine;

public interface IImpaleable
{
    void OnImpalement(Impaler impaler, Vector3 impalePoint, Vector3 tipDirection);
}
