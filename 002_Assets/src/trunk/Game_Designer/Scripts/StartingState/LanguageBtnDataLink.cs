using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;

// One language button of the language list ({id, name}): shows the name, is checked while its language is
// the selected one, and a tap selects it.
public class LanguageBtnDataLink : UIDataLink
{
	private string langId_;

	public override void OnDataChanged(object data)
	{
		JObject jo = data as JObject;
		UINode node = GetComponent<UINode>();
		if (jo == null || node == null)
		{
			return;
		}
		langId_ = jo.Value<string>("id");
		UILabel label = node.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = jo.Value<string>("name");
		}
		node.click = true;
		UIEventListener.Get(gameObject).onClick = OnSelectLanguage;
		GameStateLanguage.SelecfFunc -= OnLanguageSelected;
		GameStateLanguage.SelecfFunc += OnLanguageSelected;
		OnLanguageSelected(AppMgr.GetAppLang());
	}

	void OnSelectLanguage(GameObject go)
	{
		GameStateLanguage.SelectLanguage(langId_);
	}

	void OnLanguageSelected(string id)
	{
		UICheckButton check = GetComponent<UICheckButton>();
		if (check != null)
		{
			check.Checked = id == langId_;
		}
	}
}
