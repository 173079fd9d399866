/*
 * Exposes a loaded scene's named animations, mount points and fog settings to code outside the
 * scene. Animations are looked up by name in a serialized list and driven either through a legacy
 * Animation clip or an Animator. PlayAnimation is a coroutine that runs a clip until a stop point,
 * freezes it and then calls back. Fog values from SceneSetting are written into RenderSettings
 * when the component is enabled, and fog is switched off when it is disabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZENLANIX.Scene
{
	public class SceneController : MonoBehaviour
	{
		[Serializable]
		public class AnimationInfo{
			public string name;
			public Animation animation;
			public Animator animator;
			public string clipName;
		}
		[Serializable]
		public class MountPointInfo{
			public string name;
			public GameObject point;
		}
		[Serializable]
		public class SceneSetting{
			public bool enableFog;
			public FogMode fogMode = FogMode.Linear;
			public Color fogColor = Color.white;
			public float fogDensity;
			public float fogStart;
			public float fogEnd = 300.0f;
		}
		public string sceneName;
		public Camera camera;
		public List<AnimationInfo> animations = new List<AnimationInfo>();
		public List<MountPointInfo> mountPoints = new List<MountPointInfo>();
		public SceneSetting sceneSetting = new SceneSetting();
		/// <summary>
		/// A linear scan that returns the first entry with a matching name, or null; later entries
		/// with the same name are never reached.
		/// </summary>
		public AnimationInfo GetAnimation(string name){
			foreach(AnimationInfo a in animations){
				if(a.name == name)
					return a;
			}
			return null;
		}
        public void SetAniSpeed(string name, float fSpeed)
        {
            AnimationInfo info = GetAnimation(name);
            if (info == null)
                return;
			// When both are set, the legacy Animation wins and the Animator is left untouched.
			if(null != info.animation)
            	info.animation[info.clipName].speed = fSpeed;
			else if (null != info.animator)
				info.animator.speed = fSpeed;

        }
		/// <summary>
		/// Must be run as a coroutine. It polls once per frame and re-fetches the entry each time,
		/// so RemoveAnimation ends the wait early; cb still fires in that case.
		/// </summary>
		public IEnumerator PlayAnimation(string name, float normalizedTime = 0f, Action<string> cb = null, float stopNormalizedTime = 1f){
			var info = GetAnimation(name);
			if(info == null){
				Debug.LogError("Can not find animation " + name);
				yield break;
			}
			Debug.Log("Play Animation " + name);
            if (info.animation != null)
            {
                if (string.IsNullOrEmpty(info.clipName))
                {
                    // An empty clip name falls back to the Animation's default clip, and that name
                    // is stored back on the entry.
                    info.clipName = info.animation.clip.name;
                }
                info.animation[info.clipName].speed = 1f;
                info.animation[info.clipName].normalizedTime = Mathf.Clamp01(normalizedTime);
                info.animation.Play(info.clipName);
                yield return null;

                while (true)
                {
                    info = GetAnimation(name);
                    if (info != null)
                    {
                        // Stops once normalized time passes the clamped stop point or the clip
                        // stops playing. With stopNormalizedTime 0.5, the clip freezes on the
                        // first frame past halfway by setting its speed to 0 rather than stopping
                        // it.
                        if (info.animation[info.clipName].normalizedTime <= Mathf.Clamp01(stopNormalizedTime)
                            && info.animation.isPlaying)
                            yield return null;
                        else
                        {
                            info.animation[info.clipName].speed = 0f;
                            break;
                        }
                    }
                    else
                        break;
                }
            }
            else if( info.animator != null)
            {
                info.animator.gameObject.SetActive(true);
                info.animator.enabled = true;
                info.animator.speed = 1f;
                // The Animator path plays clipName on layer 0 without clamping normalizedTime, and
                // the stop check below compares against the unclamped stop value.
                info.animator.Play(info.clipName, 0, normalizedTime);
                yield return null;
                while (true)
                {
                    info = GetAnimation(name);
                    if (info != null)
                    {
                        if (info.animator == null)
                            break;
                        // On looping states, layer 0's normalized time keeps growing past 1, so
                        // the default stop point of 1 is passed after one full loop.
                        if (info.animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= stopNormalizedTime)
                            yield return null;
                        else
                        {
                            info.animator.speed = 0f;
                            break;
                        }
                    }
                    else
                        break;
                }

            }
            if (cb != null)
                cb(name);

		}
		public void RemoveAnimation(string name){
			foreach(AnimationInfo a in animations){
				if(a.name == name){
					// Breaking right after Remove avoids continuing the foreach over a modified
					// list, which would throw.
					animations.Remove(a);
					break;
				}
			}
		}
		public GameObject GetMountPoint(string name){
			var info = mountPoints.Find(x => x.name == name);
			if(info != null)
				return info.point;
			return null;
		}

		public void OnEnable(){
			ApplySetting();
		}
		public void OnDisable(){
			// Only fog is turned off; the other fog values stay as this scene set them.
			RenderSettings.fog = false;
		}
		public void ApplySetting(){
			if(sceneSetting != null){
				RenderSettings.fog = sceneSetting.enableFog;
				RenderSettings.fogColor = sceneSetting.fogColor;
				RenderSettings.fogDensity = sceneSetting.fogDensity;
				RenderSettings.fogStartDistance = sceneSetting.fogStart;
				RenderSettings.fogEndDistance = sceneSetting.fogEnd;
				RenderSettings.fogMode = sceneSetting.fogMode;
			}
		}
	}
}
