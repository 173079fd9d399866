/*
 * Holds a serialized list of name and prefab pairs and looks one up by exact, case-sensitive name.
 * With duplicate names the first entry in list order wins, and an unknown name gives null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI
{
    // An asset of named effect prefabs (battle effects).
    public class EffectSet : MonoBehaviour
    {
        [System.Serializable]
        public class NamedEffect
        {
            public string name;
            public GameObject effect;
        }

        public List<NamedEffect> effects = new List<NamedEffect>();

        public GameObject GetEffect(string name)
        {
            NamedEffect e = effects.Find(x => x.name == name);
            return e != null ? e.effect : null;
        }
    }
}
