/*
 * Binds a node's AP and BP displays to a JSON data store entry. Link attaches or reuses this
 * component and syncs it. OnDataChanged reads each resource's current, max, time and
 * recovery-speed values and hands them to an ABP component on each bar, along with the node's
 * label, timer and bar children.
 */
using ZENLANIX;
using ZENLANIX.UI;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class ChromeApBpDataLink : UIDataLink
{
    private ABP apComponent = null;
    private ABP bpComponent = null;
    public bool showCountDown = false;
    
    /// <summary>
    /// Each bar is handled on its own. If a bar child is missing, that half is skipped. If data is
    /// not a JObject, the ABP still gets its UI references but no values.
    /// </summary>
    public override void OnDataChanged(object data)
    {
        JObject jo = data as JObject;

        UINode node = GetComponent<UINode>();
        UILabel apValueLabel = node.GetUINode("ApValue") as UILabel;
        UILabel bpValueLabel = node.GetUINode("BpValue") as UILabel;
        UIProgressBar apProgressBar = node.GetUINode("ApBar") as UIProgressBar;
        UIProgressBar bpProgressBar = node.GetUINode("BpBar") as UIProgressBar;
        UITimer apCountDownTimer = node.GetUINode("ApCountDownValue") as UITimer;
        UITimer bpCountDownTimer = node.GetUINode("BpCountDownValue") as UITimer;

        if (apProgressBar != null)
        {
            // Reuses an ABP already on the bar, so repeated data changes don't stack components;
            // one is added only on the first call.
            apComponent = apProgressBar.GetComponent<ABP>();
            if (!apComponent)
            {
                apComponent = apProgressBar.gameObject.AddComponent<ABP>();
            }
            apComponent.InitUI(apValueLabel, apCountDownTimer, apProgressBar, showCountDown);
            if (jo != null)
            {
                // Each field goes through Util.ParseInt with 0 as its second argument, so all four
                // values reach InitData as ints.
                int curAp = Util.ParseInt(jo["curAP"],0);
                int maxAp = Util.ParseInt(jo["maxAP"],0);
                int apTime = Util.ParseInt(jo["aptime"], 0);
                int apSpeed = Util.ParseInt(jo["recoverAPSpeed"], 0);

                apComponent.InitData(curAp, maxAp, apTime, apSpeed);
            }
        }

        if (bpProgressBar != null)
        {
            bpComponent = bpProgressBar.GetComponent<ABP>();
            if (!bpComponent)
            {
                bpComponent = bpProgressBar.gameObject.AddComponent<ABP>();
            }
            bpComponent.InitUI(bpValueLabel, bpCountDownTimer, bpProgressBar, showCountDown);
            if (jo != null)
            {
                int curBp = Util.ParseInt(jo["curBP"],0);
                int maxBp = Util.ParseInt(jo["maxBP"],0);
                int bpTime = Util.ParseInt(jo["bptime"], 0);
                int bpSpeed = Util.ParseInt(jo["recoverBPSpeed"], 0);

                bpComponent.InitData(curBp, maxBp, bpTime, bpSpeed);
            }
        }    
    }

    /// <summary>
    /// Returns the link already on the node if there is one, so calling Link again only updates its
    /// store id, path and countdown flag. Sync runs after all three are set.
    /// </summary>
    public static ChromeApBpDataLink Link(UINode go, string dsID, string path, bool showCountDownLabel)
    {
        ChromeApBpDataLink link = go.GetComponent<ChromeApBpDataLink>();
        if (!link)
        {
            link = go.gameObject.AddComponent<ChromeApBpDataLink>();
        }
        link.dataStoreID = dsID;
        link.dataPath = path;
        link.showCountDown = showCountDownLabel;
        link.Sync();
        return link;
    }
}
