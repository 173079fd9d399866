/*
 * Binds an explore-progress widget to one data-store entry. Link finds or adds the component,
 * resolves the progress bar, its text label and the level-name label, sets the store id and path,
 * and then calls Sync. After that, OnDataChanged copies the entry's progress percentage,
 * next-level id and localized level name into those widgets.
 */
using UnityEngine;
using ZENLANIX;
using FC.DS;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;

public class QuestExploreDataLink : UIDataLink
{
    private UIProgressBar mProgress;
    private UILabel mProgressLabel;

    private UILabel mLevelName;

    private string mNextLevel;

    public override void OnDataChanged(object data)
    {
        JObject jobj = data as JObject;
        // Any value that is not a JObject, including null, leaves every widget and mNextLevel
        // unchanged.
        if (null == jobj)
            return;

        int progress = jobj.Value<int>("progress");
        mNextLevel = jobj.Value<string>("nextId");
        mProgress.SetProgress((int)(progress));
        mProgressLabel.text = progress.ToString() + "%";
        // The localized key is "quest.map.name." followed by the entry's id, with string.Empty
        // passed as the second argument.
        mLevelName.text = StringUtil.GetString("quest.map.name." + jobj.Value<string>("id"), string.Empty);
    }

    public static QuestExploreDataLink Link(UINode go, string dsID, string path)
    {
        QuestExploreDataLink link = go.GetComponent<QuestExploreDataLink>();

        if (link == null)
        {
            link = go.gameObject.AddComponent<QuestExploreDataLink>();
        }

        link.mProgress = go.GetUINode("ql_exploer_progress") as UIProgressBar;
        // The percentage label is looked up under the progress bar node, not under go, so it must
        // be a descendant of ql_exploer_progress.
        link.mProgressLabel = link.mProgress.GetUINode("ql_exploer_progtext") as UILabel;

        link.mLevelName = go.GetUINode("qe_level_name") as UILabel;

        link.dataStoreID = dsID;
        link.dataPath = path;

        link.Sync();

        return link;
    }
}
