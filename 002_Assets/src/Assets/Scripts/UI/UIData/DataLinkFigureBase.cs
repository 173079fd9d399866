using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;

// Base of the 3D card-figure links: builds the figure (a card plane, optionally on a base) under a parent object.
public abstract class DataLinkFigureBase : UIDataLink
{
	protected UINode fl;
	protected GameObject figureObj_;
	protected GameObject planeObj;
	protected int isGiant_ = 0;
	public bool noBase = false;
	public bool adjuestPic = false;
	public float fRealSize = 1f;
	public Color tint = Color.white;

	protected void GenerateFigure(object data, GameObject parent, int angle, float scale, float waitTime, bool showAnim, bool withBase, bool flip)
	{
		if (figureObj_ != null) Object.Destroy(figureObj_);
		figureObj_ = null;
		planeObj = null;
		if (data == null || parent == null) return;

		DeckItemVO vo = data as DeckItemVO;
		JObject jo = data as JObject;
		isGiant_ = vo != null ? vo.isGiant : (jo != null && jo["isGiant"] != null ? jo.Value<int>("isGiant") : 0);

		figureObj_ = new GameObject("Figure_" + DataLinkPortraitBase.GetCardImageId(data));
		figureObj_.transform.parent = parent.transform;
		figureObj_.transform.localPosition = Vector3.zero;
		figureObj_.transform.localEulerAngles = new Vector3(0f, angle, 0f);
		float s = scale * (adjuestPic ? fRealSize : 1f);
		figureObj_.transform.localScale = new Vector3(flip ? -s : s, s, s);

		planeObj = new GameObject("Plane");
		planeObj.transform.parent = figureObj_.transform;
		planeObj.transform.localPosition = Vector3.zero;
		planeObj.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Figure"));

		if (withBase && !noBase)
		{
			GameObject baseObj = new GameObject("Base");
			baseObj.transform.parent = figureObj_.transform;
			baseObj.transform.localPosition = Vector3.zero;
		}

		// a figure of a list (a UINode) is tapped like a card: the listener's parameter is the item's data (a tap its state set stays)
		if (fl == null) return;
		UIEventListener.Get(fl.gameObject).parameter = data;
		if (UIEventListener.Get(fl.gameObject).onClick == null) UIEventListener.Get(fl.gameObject).onClick = go => actions.Emit<GameObject>("Event_OnClickCard", go);
	}
}
