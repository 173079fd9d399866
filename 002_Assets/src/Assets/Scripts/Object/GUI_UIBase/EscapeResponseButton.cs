/*
 * While enabled, lets the GameObject's OnClick answer escape at the given priority.
 */
using UnityEngine;

public class EscapeResponseButton : MonoBehaviour {

    public int priority = 0;

	void OnEnable () {
        EscapeResponseManager.RegisterResponse(gameObject, "OnClick", priority);
	}
	
	void OnDisable () {
        EscapeResponseManager.UnRegisterResponse(gameObject);
	}
}
