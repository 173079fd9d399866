/*
 * Drives one city marker on the quest map from a JSON record in a data store. Link adds or reuses
 * the component on a node, caches its child nodes, sends clicks to OnCityClick and drags to the
 * parent's OnDrag, binds the data store and path, then places the marker by its slot index.
 * OnDataChanged reads position, id, progress, lock flag and map type, records the lock flag first
 * because the icon setters read it, may ask the parent to centre on an unfinished unlocked city,
 * then sets the city image, status icon, name and label background. A click either passes the city
 * id to the SendAreaMsg delegate or pushes a "locked" confirm dialog.
 */
using FC.DS;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using UnityEngine;

public class QuestCiytItemListDataLink : UIDataLink
{
    private UILabel mCityName = null;
    private UISpriteAtlas mStatusImg = null;
    private UINode mNode = null;
    private UINode mResponseNode = null;
    private UISpriteAtlas mCityImg = null;

    private UINode mLabelBg = null;

    /// <summary>
    /// Set in OnDataChanged and read by the icon setters and OnCityClick; false until the first
    /// data arrives.
    /// </summary>
    private bool mCityLocked = false;


    /// <summary>
    /// Assigned by the caller; while it is null, every click takes the locked-message branch.
    /// </summary>
    public QuestMainDataLink.SendAreaMsg_ SendAreaMsg = null;
    QuestMainDataLink mParent = null;
    public QuestMainDataLink parent
    {
        set 
        {
            mParent = value;
        }
    }


    /// <summary>
    /// Slot index that ResetItemPos uses to pick a fixed layout; only 0 to 3 have a case, and other
    /// values leave the node positions untouched.
    /// </summary>
    private int mIndex = 0;
    class AreaInfo
    {
        private Vector2 responsePos;
        private Vector2 responseSize;
        private Vector2 statusPos;
        private Vector2 labelPos;
        public AreaInfo() { }
    }
    private AreaInfo[] mAreaInfo = new AreaInfo[5];

    /// <summary>
    /// p must not be null, because its OnDrag handler is read when the drag event is wired; the
    /// node must also contain a "response_area" child.
    /// </summary>
    public static QuestCiytItemListDataLink Link(UINode go, string dsID, string path, int index, QuestMainDataLink p)
    {
        var link = go.GetComponent<QuestCiytItemListDataLink>();
        if (link == null)
            link = go.gameObject.AddComponent<QuestCiytItemListDataLink>();

        link.mNode = go;
        link.mIndex = index;
        link.parent = p;

        UINode n = null;
        n = go.GetUINode("city_img");
        // The city image node is only cached when "city_img" is found.
        if (n != null)
        {
            link.mCityImg = n as UISpriteAtlas;
        }

        link.mResponseNode = go.GetUINode("response_area");
        UIEventListener switchEvent = UIEventListener.Get(link.mResponseNode.gameObject);
        switchEvent.onClick = link.OnCityClick;
        switchEvent.onDrag1 = link.mParent.OnDrag;

        link.mStatusImg = go.GetUINode("city_item_status") as UISpriteAtlas;
        link.mCityName = go.GetUINode("city_item_label") as UILabel;
        link.mLabelBg = go.GetUINode("city_item_label_bg");

        // These two fields tell the UIDataLink base which store and path supply the data passed to
        // OnDataChanged.
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.ResetItemPos();
        return link;
    }

    void ResetItemPos()
    {

        // Each case positions the whole marker and sets its hit area, status icon, city image
        // size, name label and label background to fixed values for that slot. For example, index
        // 2 puts the node at (1207.30, 434.97) with a 150×350 hit area.
        switch (mIndex)
        {
            case 0:
                {
                    mResponseNode.position = new Vector2(40, 6); mResponseNode.size = new Vector2(300, 330);
                    mStatusImg.position = new Vector2(212, 126); mCityImg.size = new Vector2(398, 348);                   
                    mNode.position = new Vector2(669.16f, 510.6f);
                    mCityName.position = new Vector2(217, 221);
                    mCityName.size = new Vector2(150, 18);
                    mLabelBg.position = new Vector2(215, 222);
                    mLabelBg.size = new Vector2(250, 65);
                    break;
                }
            case 1:
                {
                    mResponseNode.position = new Vector2(29, 2.5f); mResponseNode.size = new Vector2(220, 250);
                    mStatusImg.position = new Vector2(141, 102);
                    mCityImg.size = new Vector2(299, 341);
                    mNode.position = new Vector2(995.5f, 478.3f);
                    mCityName.position = new Vector2(156, 193);
                    mCityName.size = new Vector2(150, 18);
                    mLabelBg.position = new Vector2(147, 193);
                    mLabelBg.size = new Vector2(250, 65);
                    break;
                }
            case 2:
                {
                    mResponseNode.position = new Vector2(67, 26); mResponseNode.size = new Vector2(150, 350);
                    mStatusImg.position = new Vector2(167, 92); mCityImg.size = new Vector2(283, 410); 
                    mNode.position = new Vector2(1207.30f, 434.97f);
                    mCityName.position = new Vector2(168, 181);
                    mCityName.size = new Vector2(170, 18);
                    mLabelBg.position = new Vector2(167, 183);
                    mLabelBg.size = new Vector2(280, 65);
                    break;
                }
            case 3:
                {
                    mResponseNode.position = new Vector2(78, 27); mResponseNode.size = new Vector2(160, 300);
                    mStatusImg.position = new Vector2(185, 148); mCityImg.size = new Vector2(288, 368);
                    mNode.position = new Vector2(1378.67f, 450.68f);
                    mCityName.position = new Vector2(168, 236);
                    mCityName.size = new Vector2(190, 18);
                    mLabelBg.position = new Vector2(171, 236);
                    mLabelBg.size = new Vector2(370, 65);
                    break;
                }
        }

    }

    void ReSizeLabelBk()
    {
        // UpdateSize comes first so printedSize reflects the text that was just set.
        mCityName.UpdateSize();
        // Width is the printed text width times the label scale plus 40 of padding, and the height
        // is fixed at 65. For example, a printed width of 100 at scale 1.2 gives a 160×65
        // background.
        float txtW = mCityName.printedSize.x * mCityName.scaleSize.x;
        mLabelBg.size = new Vector2(txtW + 40, 65);
    }

    public override void OnDataChanged(object data)
    {
        try
        {
            JObject jobj = data as JObject;

            Vector2 position = Vector2.zero;
            // An empty x or y keeps that coordinate at 0. A missing key or a non-numeric value
            // throws, and the catch below handles it.
            string pos = jobj["x"].ToString();
            if (pos.Length > 0)
            {
                position.x = float.Parse(jobj["x"].ToString());
            }
            pos = jobj["y"].ToString();
            if (pos.Length > 0)
            {
                position.y = float.Parse(jobj["y"].ToString());
            }

            // Fallback for a component whose data arrives without Link having set mNode.
            if (mNode == null)
            {
                mNode = GetComponent<UINode>();
            }
            mNode.id = jobj["id"].ToString();

            int npstep = jobj.Value<int>("stepProgress");
            int ncprogress = jobj.Value<int>("cardProgress");
            // Must be set before SetCityIcon and SetCityStatusIcon, because both default paths
            // branch on it.
            mCityLocked = bool.Parse(jobj["locked"].ToString());

            // Only unlocked cities with step progress below 100 ask the parent to centre on their
            // position.
            if (!mCityLocked && mParent != null && npstep < 100)
            {
                mParent.CenterPos(position);
            }             

            SetCityIcon(jobj);
            SetCityStatusIcon(jobj, npstep, ncprogress);

            // The name key is built from the city id: "quest.map.name." followed by the id.
            string strName = StringUtil.GetString("quest.map.name." + mNode.id, new object[] { string.Empty });
            mCityName.text = strName;

            ReSizeLabelBk();
        }
        catch (Exception e)
        {
            ZENLANIX.Debug.LogError("QuestCiytItemListDataLink Error " + e.Message);
        }
    }

    void OnCityClick(GameObject go)
    {
        // A click goes through only if the id is non-empty, the city is unlocked and a delegate is
        // set; if any of these fails, the locked dialog is shown instead, even when the only
        // problem is a missing delegate.
        if (mNode.id.Length > 0 && !mCityLocked && SendAreaMsg != null)
        {
                SendAreaMsg(mNode.id);
                SoundHelper.PlaySFX("UI/Button/Tap");
        }
        else
        {
            string strMsg = StringUtil.GetString("quest.map.lock");
            ConfirmDialogeData data = new ConfirmDialogeData(strMsg, string.Empty, ConfirmDialogeData.ButtonFlag.OK);
            ZENLANIX.Facade.Instance.stateManager.PushState("confirmDialoge", data);
            SoundHelper.PlaySFX("UI/Quest/Map/Locked");
        }
        
    }


    /// <summary>
    /// A custom cityIconName is used only for "cityEvent" maps that have extraMapInfo with a
    /// non-empty name, and it then shows even if the city is locked; every other case uses the
    /// default icon.
    /// </summary>
    private void SetCityIcon(JObject data)
    {
        string type = data.Value<string>("mapType");
        if (type == "cityEvent")
        {
            JToken extranMapInfo = data.SelectToken("extraMapInfo");
            if (extranMapInfo != null)
            {
                string cityIcon = extranMapInfo.Value<string>("cityIconName");
                if (string.IsNullOrEmpty(cityIcon))
                {
                    SetDefaultCityIcon(data);
                }
                else
                {
                    mCityImg.gameObject.SetActive(true);
                    mCityImg.spriteName = cityIcon;
                }
            }
            else
            {
                SetDefaultCityIcon(data);
            }
        }
        else
        {
            SetDefaultCityIcon(data);
        }      
    }

    /// <summary>
    /// A locked city hides its image; an unlocked one uses its own id as the sprite name.
    /// </summary>
    private void SetDefaultCityIcon(JObject data)
    {
        if(mCityLocked)
        {
            mCityImg.gameObject.SetActive(false);
        }
        else
        {
            mCityImg.gameObject.SetActive(true);
            mCityImg.spriteName = data.Value<string>("id");
        }
    }

    

    /// <summary>
    /// For a "cityEvent" record without extraMapInfo, neither branch runs, so the status sprite
    /// keeps whatever it showed before.
    /// </summary>
    private void SetCityStatusIcon(JObject data,int stepProgress,int cardProgress)
    {
        string type = data.Value<string>("mapType");
        if (type == "cityEvent")
        {
            JToken extranMapInfo = data.SelectToken("extraMapInfo");
            if (extranMapInfo != null)
            {
                string cityIcon = extranMapInfo.Value<string>("eventIconName");
                if (string.IsNullOrEmpty(cityIcon))
                {
                    SetDefaultCityStatusIcon(data,stepProgress,cardProgress);
                }
                else
                {
                    mStatusImg.spriteName = cityIcon;
                }
            }
        }
        else
        { 
            SetDefaultCityStatusIcon(data, stepProgress, cardProgress);
        }        
    }

    /// <summary>
    /// Checked in order: locked → "locked"; step progress below 100 → "going" plus a scale tween if
    /// one is attached; card progress below 100 → "normal"; otherwise "perfect". For example, step
    /// 100 and card 40 give "normal".
    /// </summary>
    private void SetDefaultCityStatusIcon(JObject data, int stepProgress, int cardProgress)
    {
        if (mCityLocked)
        {
            mStatusImg.spriteName = "locked";
        }
        else if (stepProgress < 100)
        {
            mStatusImg.spriteName = "going";
            UITweenScale iconScaleTweener = mStatusImg.GetComponent<UITweenScale>();
            if (iconScaleTweener != null )
                iconScaleTweener.Play(true);
        }
        else if (cardProgress < 100)
        {
            mStatusImg.spriteName = "normal";
        }
        else
        {
            mStatusImg.spriteName = "perfect";
        }
    }

}
