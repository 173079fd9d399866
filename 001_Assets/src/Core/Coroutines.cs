/*
 * Each routine is wrapped in an Entry that is kept in a static list and driven by Step on the
 * Facade singleton, so it can later be stopped by the routine or by its tag. Step checks the
 * entry's stopped flag before every advance, and its finally block drops the entry once the loop
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX
{
    // Runs coroutines on the Facade's MonoBehaviour; a tag lets a group be stopped together.
    public static class Coroutines
    {
        private class Entry
        {
            public IEnumerator routine;
            public string tag;
            public bool stopped;
        }

        private static List<Entry> running_ = new List<Entry>();

        public static Coroutine Run(this IEnumerator routine, string tag = null)
        {
            var e = new Entry { routine = routine, tag = tag };
            running_.Add(e);
            return Facade.Instance.StartCoroutine(Step(e));
        }

        public static void Stop(IEnumerator routine)
        {
            // Stop only sets a flag, so the routine halts when Step next checks it, after the
            // current yield has finished, rather than at once.
            foreach (var e in running_)
                if (e.routine == routine)
                    e.stopped = true;
        }

        public static void Stop(string tag)
        {
            // A null tag matches every entry started without a tag.
            foreach (var e in running_)
                if (e.tag == tag)
                    e.stopped = true;
        }

        public static Coroutine NextFrame(Action fn)
        {
            // Delay yields null here, so fn runs on the next frame.
            return Run(Delay(null, fn));
        }

        public static Coroutine SetTimeout(Action fn, int ms)
        {
            // Milliseconds become seconds for WaitForSeconds, which uses scaled time; for example,
            // 1500 ms waits 1.5 s.
            return Run(Delay(new WaitForSeconds(ms / 1000f), fn));
        }

        private static IEnumerator Delay(object wait, Action fn)
        {
            yield return wait;
            fn();
        }

        private static IEnumerator Step(Entry e)
        {
            try
            {
                // The flag is checked before MoveNext, so no further code of a stopped routine
                // runs.
                while (!e.stopped && e.routine.MoveNext())
                    yield return e.routine.Current;
            }
            finally
            {
                // Removing the entry here keeps running_ limited to live routines, which are the
                // only ones Stop can reach.
                running_.Remove(e);
            }
        }
    }
}
