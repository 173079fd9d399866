/*
 * Fills the UILabel on the same GameObject with the localized string for key each time it is
 * enabled in play mode.
 */
using ZENLANIX.UI;
using UnityEngine;

[AddComponentMenu("FCUI/Localize/UILocalize")]
public class UILocalize : MonoBehaviour
{
	public string key;

	void OnEnable()
	{
		if (Application.isPlaying && !string.IsNullOrEmpty(key))
		{
			var label = GetComponent<UILabel>();
			if (label != null)
			{
				label.text = StringUtil.GetString(key);
			}
		}
	}
}
