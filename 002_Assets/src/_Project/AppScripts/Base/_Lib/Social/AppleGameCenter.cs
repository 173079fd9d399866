/*
 * Lazily creates a GameObject holding the single AppleGameCenter component and returns it on later
 * calls.
 */
using UnityEngine;

public class AppleGameCenter : GameCenterBase {

    private static AppleGameCenter instance;

    public static AppleGameCenter Instance {
        get {
            if (instance == null) {
                instance = new GameObject("AppleGameCenter").AddComponent<AppleGameCenter> ();
            }

            return instance;
        }
    }
}
