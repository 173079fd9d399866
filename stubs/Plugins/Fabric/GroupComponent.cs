// Stand-in for Fabric's GroupComponent: a group of audio components; Mute mutes every AudioSource under it.
using UnityEngine;

namespace Fabric
{
	public class GroupComponent : MonoBehaviour
	{
		bool mute;

		public bool Mute {
			get { return mute; }
			set {
				mute = value;
				foreach (AudioSource s in GetComponentsInChildren<AudioSource>(true)) s.mute = value;
			}
		}
	}
}
