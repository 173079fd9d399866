/*
 * Fills a team combo bonus widget. An int skill id read from the store sets the icon directly and
 * selects localized texts by key: id 12 gives "skill.name.12", "skill.condition.12",
 * "skill.effect.12" and "skill.lvcondition.12" for the name, current condition, effect and
 * next-level condition nodes. Link finds those child nodes before Sync so the first update can
 * fill them, and any node that is missing is skipped.
 */
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class TeamBonusDataLink : UIDataLink
{
    UINode name;//技能描述
    UISpriteAtlas icon;//图标
    UINode cur;
    UINode effect;
    UINode next;

    /// <summary>
    /// A null store leaves every node as it was.
    /// </summary>
    public override void OnDataChanged (DataStore ds) {
        if(ds != null) {
            int skillId = ds.GetValue<int>("skill");
            if(icon != null) {
                icon.SetData(skillId);
            }
            if(name != null) {
                name.SetData(StringUtil.GetString("skill." + "name" + "."+skillId));
            }
            if(cur != null) {
                cur.SetData(StringUtil.GetString("skill." + "condition" + "."+skillId));
            }
            if(effect != null) {
                effect.SetData(StringUtil.GetString("skill." + "effect" + "."+skillId));
            }
            if(next != null) {
                next.SetData(StringUtil.GetString("skill." + "lvcondition" + "."+skillId));
            }
        }

    }

    public static TeamBonusDataLink Link (UINode go, string dsID, string path) {
        TeamBonusDataLink itemLink = go.GetComponent<TeamBonusDataLink>();
        if (itemLink == null)
            itemLink = go.gameObject.AddComponent<TeamBonusDataLink>();
        itemLink.dataStoreID = dsID;
        itemLink.dataPath = path;
        itemLink.icon = go.GetUINode("comboIcon") as UISpriteAtlas;
        itemLink.name = go.GetUINode("name");
        itemLink.cur = go.GetUINode("cur");
        itemLink.effect = go.GetUINode("effect");
        itemLink.next = go.GetUINode("next");
        itemLink.Sync();
        return itemLink;
    }
}
