// Stand-in for Deform (mesh deformation library): Deformable, Deformer, SquashAndStretchDeformer.
using System.Collections.Generic;
using UnityEngine;

namespace Deform
{
    public abstract class Deformer : MonoBehaviour
    {
    }

    public class SquashAndStretchDeformer : Deformer
    {
        public float Factor;
    }

    public class Deformable : MonoBehaviour
    {
        public readonly List<Deformer> Deformers = new List<Deformer>();
        public readonly List<bool> DeformerActive = new List<bool>();

        /// <summary>
        /// Just stores it; unlike Deform, no mesh is ever deformed.
        /// </summary>
        public void AddDeformer(Deformer deformer, bool active = true)
        {
            Deformers.Add(deformer);
            DeformerActive.Add(active);
        }
    }
}
