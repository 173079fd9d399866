/*
 * Shows one blacklist entry in the mail screen and lets the player tick it for deletion. Link sets
 * the row index first, because InitBlockItemDataLink needs it to look up the leader and build the
 * picture path; it then points the link at the data store and syncs. OnDataChanged fills the name
 * and time labels from a BlackItemVO and shows its selection state. The checkbox handler flips
 * that selection through MailManager. Both handlers emit "Mail_UpdateDelete" so listeners can
 * refresh.
 */
using System;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

public class BlockItemDataLink : UIDataLink
{
	private int Index = 0;
	BlackItemVO m_blackItem;
	private UINode m_CheckedNode;
	private UILabel m_FromeLabel;
	private UILabel m_SubjectLabel;
	private UILabel m_TimeLabel;
	/// <summary>
	/// Removes any UIDataLink already on the node, which can include an earlier BlockItemDataLink
	/// since this class derives from it, then reuses or adds this component.
	/// </summary>
	public static BlockItemDataLink Link(UINode go, string dsID, string path,int nindex)
	{
		var uig = go.GetComponent<UIDataLink>();
		if (null != uig){
			GameObject.DestroyImmediate (uig);
		}
		var tmpBlockItemDataLink = go.GetComponent<BlockItemDataLink>();
		if (null == tmpBlockItemDataLink)
			tmpBlockItemDataLink = go.gameObject.AddComponent<BlockItemDataLink>();
		// Must run before InitBlockItemDataLink, which reads Index.
		tmpBlockItemDataLink.Index = nindex;
		tmpBlockItemDataLink.InitBlockItemDataLink (go);
		
		tmpBlockItemDataLink.dataStoreID = dsID;
		tmpBlockItemDataLink.dataPath = path;
		tmpBlockItemDataLink.Sync();
		return tmpBlockItemDataLink;
	}

	public void InitBlockItemDataLink(UINode go)
	{
		m_CheckedNode = go.GetUINode("CheckOKSprite");
		m_FromeLabel = go.GetUINode ("FromeLabel") as UILabel;
		m_SubjectLabel = go.GetUINode ("SubjectLabel") as UILabel;
		m_TimeLabel = go.GetUINode ("TimeLabel") as UILabel;
		var m_CheckBtn = go.GetUINode ("ClickCheckBox");
		UIHelper.SetClick (m_CheckBtn, OnClickCheckBox);

		UIReference tmpuipicRef = go.GetUINode ("uipicRef") as UIReference;
		UIReference tmplogoRef = go.GetUINode ("logoRef") as UIReference;
		UIHelper.Visiable (m_SubjectLabel, false);
		// A positive leader shows the portrait bound to this row's leader field, so Index 3 binds
		// "blackList[3].leader"; zero or less shows the logo instead.
		int leader = MailManager.Instance.GetLeader (GameStateMail.ECheckType.Blacklist,Index);
		if (leader > 0) {
			UIHelper.Visiable (tmplogoRef,false);
			UIHelper.Visiable (tmpuipicRef, true);

			UIDataLinkPicture tmpDataLinkPicture = tmpuipicRef.refObject.GetComponent<UIDataLinkPicture>();
			if (null != tmpDataLinkPicture)
			{
				GameObject.DestroyImmediate(tmpDataLinkPicture);
			}

			if (null != tmpuipicRef)
			{	
				UIDataLinkPicture.Link(tmpuipicRef.refObject, "ds_mailBlacklist", "blackList["+Index+"].leader");
			}
		} else {
			UIHelper.Visiable(tmplogoRef,true);
			UIHelper.Visiable(tmpuipicRef,false);
		}

	}

	private void OnClickCheckBox(UnityEngine.GameObject go)
	{
		if (null == m_CheckedNode || m_blackItem == null)
			return;
		// Requests the opposite of the current flag; the checkmark below then shows
		// m_blackItem.select as read after this call.
		MailManager.Instance.SetSelect (GameStateMail.ECheckType.Blacklist,m_blackItem.uid,!m_blackItem.select);
		UIHelper.Visiable (m_CheckedNode, m_blackItem.select);
		Facade.Instance.emitter.Emit ("Mail_UpdateDelete");
	}

	public override void OnDataChanged(object data)
	{
		m_blackItem = data as BlackItemVO;
		if (m_blackItem == null)
			return;
		UIHelper.SetData (m_FromeLabel, m_blackItem.name);
		UIHelper.SetLabelColor (m_FromeLabel,"gray");
		// The stored timestamp is in POSIX time and is shown as local time in the default string
		// format.
		UIHelper.SetData (m_TimeLabel,  ValnoVia.Core.KTime.FromPosixTime(m_blackItem.timestamp).ToLocalTime().ToString());
		UIHelper.SetLabelColor (m_TimeLabel,"gray");
		UIHelper.Visiable (m_CheckedNode, m_blackItem.select);
		Facade.Instance.emitter.Emit ("Mail_UpdateDelete");
	}
}
