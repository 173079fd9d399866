/*
 * Makes this object follow a target while keeping the offset it had when chasing began, easing
 * toward that spot each frame with SmoothDamp. Setting the target or enabling the component
 * captures the offset, and disabling snaps the object to the exact followed spot.
 */
using UnityEngine;

/**
 * Position chase another gameobject
 * this script attach on gameobject who want to chase othen gameobject
 * 
*/
public class PositionChase : MonoBehaviour 
{
	GameObject target_;
	
	Vector3 offset_ = Vector3.zero;
	Vector3 currPos_;
	float smooth_ = 1f;
	Vector3 tempVel = Vector3.zero;

	public GameObject target
	{
		set
		{
			target_ = value;
			// The offset is captured here only while active; otherwise OnEnable captures it later
			// from the position at that moment.
			if(enabled && gameObject.activeInHierarchy)
			{
				BeginChase();
			}
		}
	}

	public float smooth
	{
		set
		{
			smooth_ = value;
		}
	}

	void OnEnable()
	{
		BeginChase();
	}

	void OnDisable()
	{
		if(target_ != null)
		{
			// Without this snap, the object would stay wherever the easing left it.
			gameObject.transform.position = target_.transform.position + offset_;
		}
	}

	void BeginChase()
	{
		if(target_ != null)
		{
			currPos_ = gameObject.transform.position;
			offset_ = currPos_ - target_.transform.position;
		}
	}
	
	void LateUpdate()
	{
		if(target_ == null)
			return;

		Vector3 targetPos = target_.transform.position + offset_;
		// smooth_ is roughly the time to catch up, and tempVel carries the easing velocity between
		// frames.
		currPos_ = Vector3.SmoothDamp(currPos_ , targetPos , ref tempVel , smooth_);
		
		gameObject.transform.position = currPos_;
	}
}
