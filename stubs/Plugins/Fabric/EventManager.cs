// Stand-in for Fabric's EventManager: each event name plays on its own AudioSource of the engine stand-in
// (a child of the "Fabric" object named after the event, whole: "MUS/Home/Dwarf" is one name, not a path; its clip loaded
// from Resources by that name when there is one).
using UnityEngine;

namespace Fabric
{
	public class EventManager : MonoBehaviour
	{
		static EventManager _instance;

		public static EventManager Instance {
			get {
				if (_instance == null) {
					GameObject go = new GameObject("Fabric");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<EventManager>();
				}
				return _instance;
			}
		}

		public bool PostEvent(string eventName, EventAction action)
		{
			Transform node = null;
			for (int i = 0; i < transform.childCount && node == null; i++)
				if (transform.GetChild(i).name == eventName) node = transform.GetChild(i);
			if (node == null) {
				if (action != EventAction.PlaySound) return false;
				node = new GameObject(eventName).transform;
				node.parent = transform;
				AudioSource src = node.gameObject.AddComponent<AudioSource>();
				src.clip = Resources.Load(eventName, typeof(AudioClip)) as AudioClip;
			}
			AudioSource source = node.GetComponent<AudioSource>();
			switch (action) {
			case EventAction.PlaySound:
			case EventAction.ResumeSound:
				source.Play();
				break;
			case EventAction.StopSound:
				source.Stop();
				break;
			case EventAction.PauseSound:
				source.Pause();
				break;
			}
			return true;
		}
	}
}
