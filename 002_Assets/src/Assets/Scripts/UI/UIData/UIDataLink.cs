/*
 * Components that bind a UINode to a value in a DataStore. Each static Link gets or adds its
 * component on the node, sets the store ID, path and any options, then calls Sync; OnDataChanged
 * reads the value at the path and renders it. The figure links build a figure on the instance of
 * the UIVehicle found from the node, and swap the plane's shader between clipped and plain forms
 * in Update when the node's frameClip flag changes. The picture and portrait links turn the value
 * into an ID or record for SetPortrait.
 */
using UnityEngine;
using System;
using FC.DS;
using ZENLANIX.UI;

public class UIDataLinkFigure : DataLinkFigureBase
{
	private	float			mFigureWaitTime = 0;
	/// <summary>
	/// Clip state last applied to the renderer; Update touches the shader only when fl.frameClip
	/// differs from it, so Shader.Find runs on changes rather than every frame.
	/// </summary>
	private bool			bFrameClip = false;

	public override void OnDataChanged(DataStore ds)
	{
		// fl is cached from this object's UINode on first use; with no UINode the link does
		// nothing.
		if(fl == null)
		{
			fl  = gameObject.GetComponent<UINode>();
		}
		
		if(fl == null)
		{
			return ;
		}
		
		if( ds == null ) return ;
		
		UIVehicle tVehicle = ZENLANIX.Util.FindComponent<UIVehicle>(fl.gameObject);
		if(tVehicle == null) return;
		
		object val  = ds.GetValue(dataPath);
		
		GenerateFigure(val, tVehicle.instance, 180, .8f, mFigureWaitTime, true, true, false);

		SetEventListener(ds, dataPath_);
		
		return;
	}
	
	/// <summary>
	/// Reuses an existing component so repeated calls on one node don't stack copies; the fields
	/// are set before Sync so it sees the new path and wait time.
	/// </summary>
	public static UIDataLinkFigure Link(UINode go, string dsID, string path, float figureWaitTime = 0){
		UIDataLinkFigure d = go.GetComponent<UIDataLinkFigure>();
		if (d == null) d = go.gameObject.AddComponent<UIDataLinkFigure>();
				
		d.mFigureWaitTime = figureWaitTime;
		d.dataStoreID = dsID;
		d.dataPath = path;
		
		d.Sync();
		return d;
	}
	
	void Update()
	{
		if(planeObj == null)
		{
			return;
		}
		
		
		// frame clip
		bool tClip = false;
		if(fl != null && fl.frameClip)
		{
			tClip = true;
		}
		
		if(tClip != bFrameClip)
		{
			if(tClip)
			{
				if(planeObj.renderer != null)
				{
					// The shader is set on sharedMaterial, so every renderer using that material
					// gets it too. The clip values go through UITools.tmpPB, a shared block, which
					// is cleared first so values left by another user don't carry over.
					planeObj.renderer.sharedMaterial.shader = Shader.Find("Custom/FigureClip");
					
					UITools.tmpPB.Clear();
					fl.GetClipData(UITools.tmpPB);
					planeObj.renderer.SetPropertyBlock(UITools.tmpPB);
				}
			}else{
				if(planeObj.renderer != null)
				{
					planeObj.renderer.sharedMaterial.shader = Shader.Find("Custom/Figure");
					
					// Applying the cleared block drops the clip values set when clipping was
					// turned on.
					UITools.tmpPB.Clear();
					planeObj.renderer.SetPropertyBlock(UITools.tmpPB);
				}
			}
			
			// Recorded even when the renderer is null, so the change is not retried next frame.
			bFrameClip = tClip;
		}
	}
}


/// <summary>
/// Same data flow and clip handling as UIDataLinkFigure; only its Link differs, setting noBase,
/// fRealSize and adjuestPic before Sync.
/// </summary>
public class UIDataLinkFigureEx : DataLinkFigureBase
{
	private	float			mFigureWaitTime = 0;
	private bool			bFrameClip = false;
	
	public override void OnDataChanged(DataStore ds)
	{
		if(fl == null)
		{
			fl  = gameObject.GetComponent<UINode>();
		}
		
		if(fl == null)
		{
			return ;
		}
		
		if( ds == null ) return ;
		
		UIVehicle tVehicle = ZENLANIX.Util.FindComponent<UIVehicle>(fl.gameObject);
		if(tVehicle == null) return;
		
		object val  = ds.GetValue(dataPath);
		
		GenerateFigure(val, tVehicle.instance, 180, .8f, mFigureWaitTime, true, true, false);

		SetEventListener(ds, dataPath_);
		
		return;
	}
	
	public static UIDataLinkFigureEx Link(UINode go, string dsID, string path, float fRealSize, float figureWaitTime = 0){
		UIDataLinkFigureEx d = go.GetComponent<UIDataLinkFigureEx>();
		if (d == null) d = go.gameObject.AddComponent<UIDataLinkFigureEx>();
		
		d.noBase = true;
		d.fRealSize = fRealSize;
		d.adjuestPic = true;
		d.mFigureWaitTime = figureWaitTime;
		d.dataStoreID = dsID;
		d.dataPath = path;
		
		d.Sync();
		return d;
	}
	
	void Update()
	{
		if(planeObj == null)
		{
			return;
		}
		
		
		// frame clip
		bool tClip = false;
		if(fl != null && fl.frameClip)
		{
			tClip = true;
		}
		
		if(tClip != bFrameClip)
		{
			if(tClip)
			{
				if(planeObj.renderer != null)
				{
					planeObj.renderer.sharedMaterial.shader = Shader.Find("Custom/FigureClip");
					
					UITools.tmpPB.Clear();
					fl.GetClipData(UITools.tmpPB);
					planeObj.renderer.SetPropertyBlock(UITools.tmpPB);
				}
			}else{
				if(planeObj.renderer != null)
				{
					planeObj.renderer.sharedMaterial.shader = Shader.Find("Custom/Figure");
					
					UITools.tmpPB.Clear();
					planeObj.renderer.SetPropertyBlock(UITools.tmpPB);
				}
			}
			
			bFrameClip = tClip;
		}
	}
}


public class UIDataLinkPicture : DataLinkPortraitBase
{
	public override void OnDataChanged(DataStore ds)
	{
        // Errors such as a non-numeric value in int.Parse or a failed JSON conversion are caught
        // and only their stack trace is logged, so the portrait stays as it was.
        try
        {

            if (fl == null)
            {
                fl = gameObject.GetComponent<UINode>();
            }
            if (fl == null)
            {
                return;
            }
            if (ds is DataStoreJson)
            {
                Newtonsoft.Json.Linq.JToken jtSource = ds.GetValue(dataPath_) as Newtonsoft.Json.Linq.JToken;
                // cardId wins over talkerId: a token {"cardId":5,"talkerId":9} shows card 5. A
                // token with neither key, or no token, changes nothing.
                if (jtSource != null && jtSource.SelectToken("cardId") != null)
                {
                    int id = jtSource.Value<int>("cardId");
                    SetPortrait(id, fl, string.Empty);
                }
                else if (jtSource != null && jtSource.SelectToken("talkerId") != null)
                {
                    int id = jtSource.Value<int>("talkerId");
                    SetPortrait(id, fl, string.Empty);
                }
            }
            else if (ds is DataStoreClass<AchievementVO>)
            {
                object val = ds.GetValue(dataPath_);
                if (val != null)
                {
                    AchievementItemVO vo = new AchievementItemVO();
                    vo.ID = int.Parse(val.ToString());
                    SetPortrait(vo, fl, "Achievement");
                }
            }
            else
            {
                object val = ds.GetValue(dataPath_);
                if (val != null)
                {
                    int id = 0;
                    string strVal = val.ToString();
                    // Non-numeric values are skipped: "12" shows 12, "abc" leaves the portrait as
                    // it was.
                    if (int.TryParse(strVal, out id))
                    {
                        SetPortrait(id, fl, string.Empty);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ZENLANIX.Debug.LogError("UIDataLinkPicture Error " + ex.StackTrace);
        }
	}
	
	
	public void SetCardId(int cardId)
	{
		if(fl == null)
		{
			fl = gameObject.GetComponent<UINode>();
		}
		if(fl == null)
		{
			return;
		}
		SetPortrait(cardId, fl, string.Empty);
	}
	
	public static UIDataLinkPicture Link(UINode go, string dsID, string path)
	{
		UIDataLinkPicture d = go.GetComponent<UIDataLinkPicture>();
		if (d == null) d = go.gameObject.AddComponent<UIDataLinkPicture>();
		d.dataStoreID = dsID;
		d.dataPath = path;
		d.Sync();
		return d;
	}
}


public class UIDataLinkPortrait : DataLinkPortraitBase
{
	public override void OnDataChanged(DataStore ds)
	{
		if(fl == null)
		{
			fl  = gameObject.GetComponent<UINode>();
		}
		
		if(fl == null)
		{
			return ;
		}
		
		object val  = ds.GetValue(dataPath_);
		
		// The raw value is passed as is; turning it into a card is left to SetPortrait.
		SetPortrait(val, fl, string.Empty );
		
		SetEventListener(ds, dataPath_);
		
		return;
	}
	
	public static UIDataLinkPortrait Link(UINode go, string dsID, string path, int id = -1){
		UIDataLinkPortrait d = go.GetComponent<UIDataLinkPortrait>();
		if (d == null) d = go.gameObject.AddComponent<UIDataLinkPortrait>();
		
		d.dataStoreID = dsID;
		d.dataPath = path;
		
		// Only IDs above zero are shown ahead of Sync; the default -1 and 0 skip this step.
		if(id > 0){
			d.SetCardID(id);
		}
		
		d.Sync();
		return d;
	}
	
	
	public void SetCardID(int id)
	{
		if(fl == null)
		{
			fl  = gameObject.GetComponent<UINode>();
		}
		if(fl == null)
		{
			return ;
		}
		SetPortrait(id, fl, string.Empty);
	}
}


public class UIDataLinkPortraitAD : DataLinkPortraitBase
{
	public override void OnDataChanged(DataStore ds)
	{
		if(fl == null)
		{
			fl  = gameObject.GetComponent<UINode>();
		}
		
		if(fl == null)
		{
			return ;
		}
		
		object val  = ds.GetValue(dataPath_);
		
		SetPortrait(val, fl, string.Empty );
		
		SetEventListener(ds, dataPath_);
		
		return;
	}
	
	public static UIDataLinkPortraitAD Link(UINode go, string dsID, string path){
		UIDataLinkPortraitAD d = go.GetComponent<UIDataLinkPortraitAD>();
		if (d == null) d = go.gameObject.AddComponent<UIDataLinkPortraitAD>();
		
		d.dataStoreID = dsID;
		d.dataPath = path;
		// Differs from UIDataLinkPortrait only in this image type, set before Sync so the first
		// render uses it.
		d.cardImageType = CardAD;
		
		d.Sync();
		return d;
	}
}
