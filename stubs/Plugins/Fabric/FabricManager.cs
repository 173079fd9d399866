// Stand-in for Fabric's FabricManager, the root of the loaded audio groups; lives on the "Fabric" object that EventManager makes.
using UnityEngine;

namespace Fabric
{
	public class FabricManager : MonoBehaviour
	{
		public static FabricManager Instance {
			get {
				GameObject go = EventManager.Instance.gameObject;
				FabricManager fm = go.GetComponent<FabricManager>();
				return fm != null ? fm : go.AddComponent<FabricManager>();
			}
		}

		// puts an audio group object under the category node of the Fabric hierarchy
		public void LoadAsset(GameObject group, string categoryName)
		{
			Transform category = transform.Find(categoryName);
			if (category == null) {
				category = new GameObject(categoryName).transform;
				category.parent = transform;
			}
			group.transform.parent = category;
		}
	}
}
