/*
 * Looks up serialized animation curves by name; the first entry with a matching name wins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI
{
    // An asset of named animation curves (battle motion curves).
    public class AnimationCurveSet : MonoBehaviour
    {
        [System.Serializable]
        public class NamedCurve
        {
            public string name;
            public AnimationCurve curve;
        }

        public List<NamedCurve> curves = new List<NamedCurve>();

        public AnimationCurve GetCurve(string name)
        {
            NamedCurve c = curves.Find(x => x.name == name);
            // An unknown name returns null rather than throwing.
            return c != null ? c.curve : null;
        }
    }
}
