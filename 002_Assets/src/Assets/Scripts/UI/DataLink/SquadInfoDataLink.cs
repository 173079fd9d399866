/*
 * Shows one squad card: the leader badge, lock state, rank pips, and a layout for either the main
 * party screen or the edit party screen. HP, attack, index, flag, clan and the team combo list are
 * linked to sub-paths of the same store. Link sets the path and mode, runs Init to find and link
 * the children, then calls Sync. Each data change reruns Init, reads a SquadInfoData at dataPath
 * and applies it. Init is skipped once the "bg" node has been found, so the children are linked
 * only once unless that node is absent.
 */
using System.Collections.Generic;
using ZENLANIX.UI;
using FC.DS;
using UnityEngine;

public class SquadInfoDataLink : UIDataLink
{
    /// <summary>
    /// Cached UINode of this object. Awake, OnDataChanged and Init each fill it if it is still
    /// null.
    /// </summary>
    UINode node_ = null;
    UINode squadLock = null;
    UINode squadIndex = null;
    UINode totalATK = null;
    UINode totalHP = null;
    UINode dataPanel = null;
    UINode squadRankPanel = null;
    UINode leaderSprite = null;
    UINode bgSprite = null;
    UINode deckIndexPanel = null;
    UINode teamComboPanel = null;
    UISpriteAtlas flagSprite = null;
    UISpriteAtlas clanSprite = null;
    UINode lockTip = null;
    UINode teamCombo = null;

    /// <summary>
    /// Chooses the layout in OnDataChanged. Link sets it before Sync, so the first update already
    /// uses it.
    /// </summary>
    public bool isEditParty = false;
    /// <summary>
    /// The last squad read from the store. It is kept when a later update passes a null store.
    /// </summary>
    private SquadInfoData data = null;
    UICustomListLink teamComboListLink = null;
    List<UINode> rankSprites;

    void Awake () {
        if(node_ == null) {
            node_ = gameObject.GetComponent<UINode>();
        }
    }

    /// <summary>
    /// Special squads show the leader badge at full scale at (156, 234); other squads show it at
    /// half scale at (97, 141). Nothing happens until data is set.
    /// </summary>
    void ShowLeader (bool bShow) {
        if(leaderSprite != null && data != null) {
            leaderSprite.gameObject.SetActive(bShow);
            if(bShow) {
                if(data.isSpecial) {
                    leaderSprite.scaleSize = Vector2.one;
                    leaderSprite.position = new Vector2(156, 234);    
                }
                else {
                    leaderSprite.scaleSize = Vector2.one * 0.5f;
                    leaderSprite.position = new Vector2(97, 141);
                }
            }
        }
    }

    /// <summary>
    /// Shows the pips from the start of the list up to and including squadRank. Rank 2 lights three
    /// pips, and rank -1 lights none.
    /// </summary>
    void SetSquadRank(int squadRank) {
        if(rankSprites != null) {
            for(int i = 0, im = rankSprites.Count; i < im; i++) {
                if(i <= squadRank) {
                    rankSprites[i].gameObject.SetActive(true);
                }
                else {
                    rankSprites[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Init runs on every update, so the children are found even when Link was not used. Without a
    /// UINode, nothing is updated.
    /// </summary>
    public override void OnDataChanged (DataStore ds) {
        if(node_ == null) {
            node_ = gameObject.GetComponent<UINode>();
        }
        if(node_ == null)
            return;
        base.OnDataChanged (ds);
        Init();
        // A null store keeps the previous data, and the card is redrawn from it.
        if(ds != null) {
            data = ds.GetValue(dataPath) as SquadInfoData;
        }
        if(data != null) {
            ShowLeader(data.isLeader);
            SetInfo(data.locked);
            SetSquadRank(data.squadRank);
        }
        // The layout is applied on every update, even when there is no data.
        if(isEditParty) {
            SetEditParty();
        }
        else {
            SetMainParty();
        }
    }

    /// <summary>
    /// The edit layout uses a larger background, hides the deck index and shows the team combo
    /// panel; SetMainParty reverses each of these.
    /// </summary>
    void SetEditParty () {
        if(bgSprite != null) {
            bgSprite.size = new Vector2(337, 560);
        }
        if(deckIndexPanel != null) {
            deckIndexPanel.gameObject.SetActive(false);
        }
        if(teamComboPanel != null) {
            teamComboPanel.gameObject.SetActive(true);
        }
    }
    void SetMainParty () {
        if(bgSprite != null) {
            bgSprite.size = new Vector2(270, 423);
        }
        if(deckIndexPanel != null) {
            deckIndexPanel.gameObject.SetActive(true);
        }
        if(teamComboPanel != null) {
            teamComboPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Locked squads show the lock icon and tip and hide the stats panel; the index is shown either
    /// way. The tip reads data.index, so data must be set whenever a tip node exists. The unlock
    /// level is looked up with data.index - 1.
    /// </summary>
    public void SetInfo (bool locked) {
        if(squadLock != null) {
            squadLock.gameObject.SetActive(locked);
        }
        if(dataPanel != null) {
            dataPanel.gameObject.SetActive(!locked);
        }
        if(squadIndex != null) {
            squadIndex.gameObject.SetActive(true);
        }
        if(lockTip != null) {
            lockTip.SetData(StringUtil.GetString("deck.locktip", DeckProxy.GetInstance().GetUnlockLevel(data.index -1)));
            lockTip.gameObject.SetActive(locked);
        }
    }

    void Init () {
        // bg is looked up last, so finding it marks a completed pass.
        if(bgSprite != null)
            return;
        if(node_ == null) {
            node_ = gameObject.GetComponent<UINode>();
        }
        if(node_ == null)
            return;
        leaderSprite = node_.GetUINode("leader");
        squadRankPanel = node_.GetUINode("columnRank");
        if(squadRankPanel != null) {
            // Pips are found by the child names "1" up to the child count. Names that are not
            // found are skipped, so the list can be shorter than the number of children.
            int childCount = squadRankPanel.transform.childCount;
            // The list is cleared and reused, so a rerun does not keep old entries.
            if(rankSprites != null) {
                rankSprites.Clear();
            }
            else {
                rankSprites = new List<UINode>();
            }
            for(int i = 0; i < childCount; i++) {
                UINode rankNode = squadRankPanel.GetUINode((i+1).ToString());
                if(rankNode != null) {
                    rankSprites.Add(rankNode);
                }
            }
        }
        totalHP = node_.GetUINode("Hp");
        if(totalHP != null) {
            // With an empty dataPath the child key is used on its own; otherwise it is joined with
            // a dot, so the path "squads[0]" gives "squads[0].Hp". Each linked child below follows
            // the same rule.
            if(string.IsNullOrEmpty(dataPath)) {
                UIGeneralNodeLink.Link(totalHP, dataStoreID, dataPath + "Hp");
            }
            else {
                UIGeneralNodeLink.Link(totalHP, dataStoreID, dataPath + ".Hp");
            }
        }
        totalATK = node_.GetUINode("Atk");
                if(totalATK != null) {
            if(string.IsNullOrEmpty(dataPath)) {
                UIGeneralNodeLink.Link(totalATK, dataStoreID, dataPath + "Atk");
            }
            else {
                UIGeneralNodeLink.Link(totalATK, dataStoreID, dataPath + ".Atk");
            }
        }
        squadIndex = node_.GetUINode("index");
        if(squadIndex != null) {
            if(string.IsNullOrEmpty(dataPath)) {
                UIGeneralNodeLink.Link(squadIndex, dataStoreID, dataPath + "index");
            }
            else {
                UIGeneralNodeLink.Link(squadIndex, dataStoreID, dataPath + ".index");
            }
        }
        squadLock = node_.GetUINode("lock");
        dataPanel = node_.GetUINode("dataPanel");
        lockTip = node_.GetUINode("lockTip");
        teamCombo = node_.GetUINode("TeamCombo");
        if(teamCombo != null) {
            if(string.IsNullOrEmpty(dataPath)) {
                teamComboListLink = UICustomListLink.Link<ComboItemDatalink>(teamCombo, dataStoreID, dataPath + "teamCombo");
            }
            else {
                teamComboListLink = UICustomListLink.Link<ComboItemDatalink>(teamCombo, dataStoreID, dataPath + ".teamCombo");
            }
            teamComboListLink.actions = actions;
        }

        flagSprite = node_.GetUINode("squadFlagSprite") as UISpriteAtlas;
        if(flagSprite != null) {
            if(string.IsNullOrEmpty(dataPath)) {
                UIGeneralNodeLink.Link(flagSprite, dataStoreID, dataPath + "squadFlag");
            }
            else {
                UIGeneralNodeLink.Link(flagSprite, dataStoreID, dataPath + ".squadFlag");
            }
        }

        clanSprite = node_.GetUINode("squadClanSprite") as UISpriteAtlas;
        if(clanSprite != null) {
            if(string.IsNullOrEmpty(dataPath)) {
                UIGeneralNodeLink.Link(clanSprite, dataStoreID, dataPath + "squadClan");
            }
            else {
                UIGeneralNodeLink.Link(clanSprite, dataStoreID, dataPath + ".squadClan");
            }
        }

        bgSprite = node_.GetUINode("bg");
        deckIndexPanel = node_.GetUINode("deckIndexPanel");
        teamComboPanel = node_.GetUINode("teamComboPanel");
    }

    /// <summary>
    /// Init runs before Sync, so the children are linked with this path before the first data push.
    /// </summary>
    public static SquadInfoDataLink Link (UINode go, string dsID, string path, bool isEditParty = false) {
        SquadInfoDataLink itemLink = go.GetComponent<SquadInfoDataLink>();
        if (itemLink == null)
            itemLink = go.gameObject.AddComponent<SquadInfoDataLink>();
        itemLink.dataStoreID = dsID;
        itemLink.dataPath = path;
        itemLink.isEditParty = isEditParty;
        itemLink.Init();
        itemLink.Sync();
        return itemLink;
    }
}
