/*
 * Forwards to ZENLANIX.Coroutines.Run, so FC code starts tagged coroutines on the Facade.
 */
using System.Collections;
using UnityEngine;

namespace FC
{
    public static class Coroutines
    {
        public static Coroutine Run(IEnumerator routine, string tag = null)
        {
            return ZENLANIX.Coroutines.Run(routine, tag);
        }
    }
}
