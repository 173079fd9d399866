/*
 * Opens a native text input laid over a UIPanel. Start sets the input options once; each OnClick
 * converts the panel's size and position to dip and opens the input for target, prefilled with
 * firstShowStr; while NotifyConnectedStatus has set false, clicks do nothing.
 */
using ZENLANIX.UI;
using ValnoVia.Net;
using UnityEngine;
using ValnoVia.NewInput;
using ValnoVia.Util;
using ValnoVia.Core;

public class ChatIOSInput : MonoBehaviour {
	private const float heightBias = 2f;
	public UILabel label;
	public UIPanel panel;
	public IKInputTarget target;

	public KInputParameter inputP = new KInputParameter();
	
	private bool isConnected = true;
	
	public string firstShowStr = string.Empty;

	// Use this for initialization
	void Start () {
		inputP.clearAfterClickDone = true;  //点done后，编辑框会不会清空
		inputP.finishWhileTouchOut = true;  //触摸任意点，会不会导致关闭编辑框
		inputP.finishWhileClickDone = false; //在这里点击done，是否能立即结束编辑框
		inputP.maxChars = 140;
		inputP.inputAction = KIMAction.KIMActionDone;
		inputP.keepKeyboardDistance = KPlatform.px2dip((int) (3f * UIScreen.PixelDensity));// in dip
	}
	public void OnClick(){	
		if(!isConnected)
			return;
		
		// Only logged; the input's position comes from panel.position instead.
		Vector3 uipanelPos = panel.UIToWorldPoint(Vector2.zero, Vector2.zero);//bottom left
		KDebug.Log("ChatIOSInput Click {0}",uipanelPos);
		inputP.width	= KPlatform.px2dip( (int) ( panel.size.x * UIScreen.PixelDensity));
		// heightBias makes the box taller than the panel: a 40-unit-high panel at density 2 passes
		// 84 pixels to px2dip.
		inputP.height	= KPlatform.px2dip((int) ( (panel.size.y + heightBias) * UIScreen.PixelDensity));
		
		inputP.x		= KPlatform.px2dip((int) (panel.position.x * UIScreen.PixelDensity ));
		inputP.y		= KPlatform.px2dip((int) (panel.position.y * UIScreen.PixelDensity ));	
		
		inputP.text 	= firstShowStr;
		KInputMgr.openInput(this.target, inputP);
	}
	
	public void NotifyConnectedStatus(bool isConnected)
	{
		this.isConnected = isConnected;
	}
}
