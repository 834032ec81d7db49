/*
 * Holds a list of ropes set in the inspector; its Unity callbacks have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;

public class RopeSwingingPlatform : MonoBehaviour
{
    #region inspector references

    [SerializeField]
    List<Rope> ropes;

    #endregion

    void OnDrawGizmosSelected()
    {
    }

    void Start() { }

    void Update() { }
    
}
