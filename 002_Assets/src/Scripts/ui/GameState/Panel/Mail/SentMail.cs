/*
 * Keeps a mail box on the device as a MailListVO, saved as JSON in PlayerPrefs and published to a
 * data store the UI reads. Init must run first, because it creates and registers that store, which
 * RefreshDataStore and every later change write to. Adding and replacing go through Trim, which
 * sorts newest first, cuts to Max_Mail_Count, publishes and saves. Delete publishes and saves
 * without trimming. The read-state methods report every mail as read and none unread;
 * NotificationsMail overrides them.
 */
using System.Collections.Generic;
using FC.DS;
using UnityEngine;

// Mails the player sent: kept on the device only (GameStateMail deletes them locally).
public class SentMail : MailBase
{
	public const string DataStore_MailSent = "ds_mailListSent";

	private readonly string m_DataStoreId;
	private readonly string m_PrefKey;
	private DataStoreClass<MailListVO> m_DataStore;
	protected MailListVO m_List = new MailListVO();

	public SentMail() : this(DataStore_MailSent, "_SentMailListPref") { }

	protected SentMail(string dataStoreId, string prefSuffix)
	{
		m_DataStoreId = dataStoreId;
		// The key is fixed at construction with the uid known then, so uid 42 and the sent suffix
		// give "42_SentMailListPref".
		m_PrefKey = PlayerInfoUtil.uid.ToString() + prefSuffix;
	}

	public override void Init()
	{
		m_DataStore = new DataStoreClass<MailListVO>(m_DataStoreId, null);
		ZENLANIX.Facade.Instance.dataStoreManager.Register(m_DataStore);
		// If parsing the stored text gives null, the box starts empty.
		m_List = ZENLANIX.JSON.ParseObject<MailListVO>(PlayerPrefs.GetString(m_PrefKey)) ?? new MailListVO();
		if (m_List.mails == null)
			m_List.mails = new List<MailItemVO>();
		MailListVO.Sort(m_List);
		m_DataStore.SetValue(string.Empty, m_List);
	}

	protected MailItemVO Find(int id)
	{
		return m_List.mails.Find(x => x != null && x.mailId == id);
	}

	public override void SetSelect(int id, bool bSelect)
	{
		var m = Find(id);
		if (m != null) m.select = bSelect;
		// Selection is saved right away but not published to the data store.
		WritePref();
	}

	public override bool IsRead(int id) { return true; }

	public override void SetReaded(int id) { }

	public override int GetUnreadCount() { return 0; }

	public override void AddData(object data)
	{
		var item = data as MailItemVO;
		if (item == null)
			return;
		// A mail with an id already in the box replaces the old entry instead of adding a
		// duplicate.
		m_List.mails.RemoveAll(x => x.mailId == item.mailId);
		m_List.mails.Add(item);
		Trim();
	}

	public override bool IsExistData(int id) { return Find(id) != null; }

	public override void WritePref()
	{
		PlayerPrefs.SetString(m_PrefKey, ZENLANIX.JSON.SerializeObject(m_List));
	}

	public override void RefreshDataStore()
	{
		m_DataStore.SetValue(string.Empty, m_List);
	}

	public override int GetMaxID()
	{
		// Needs the newest-first order kept by Sort; an empty box gives 0.
		return m_List.mails.Count > 0 ? m_List.mails[0].mailId : 0;
	}

	public override void UpdateData(object data)
	{
		var list = data as MailListVO;
		if (list == null)
			return;
		// The given list object becomes the box itself, so later changes here also show in the
		// caller's object.
		m_List = list;
		if (m_List.mails == null)
			m_List.mails = new List<MailItemVO>();
		Trim();
	}

	public override int GetLeader(int nIndex)
	{
		return (nIndex >= 0 && nIndex < m_List.mails.Count && m_List.mails[nIndex] != null) ? m_List.mails[nIndex].leader : 0;
	}

	public override int GetMailCount() { return m_List.mails.Count; }

	public override int GetSelectCount() { return MailListVO.GetSelectCount(m_List); }

	public override void Delete(int nID)
	{
		Delete(new List<int> { nID });
	}

	public override void AppendDataList(object list)
	{
		var tempList = list as MailListVO;
		if (tempList == null || tempList.mails == null)
			return;
		foreach (var item in tempList.mails)
		{
			// Mails whose id is already present are skipped, so the local copies keep their select
			// state.
			if (item != null && !IsExistData(item.mailId))
				m_List.mails.Add(item);
		}
		Trim();
	}

	public override void ResetSelect()
	{
		foreach (var m in m_List.mails)
			m.select = false;
		RefreshDataStore();
		WritePref();
	}

	public override List<int> GetSelectIds()
	{
		return m_List.mails.FindAll(x => x.select).ConvertAll(x => x.mailId);
	}

	public override void Delete(List<int> lstIds)
	{
		if (lstIds == null || lstIds.Count <= 0)
			return;
		// Ids not in the box are ignored; the list only shrinks, so no trim is needed.
		m_List.mails.RemoveAll(x => lstIds.Contains(x.mailId));
		RefreshDataStore();
		WritePref();
	}

	// sort newest first, keep at most Max_Mail_Count, then publish and save
	private void Trim()
	{
		MailListVO.Sort(m_List);
		// If Max_Mail_Count were 50 and 53 mails remained, the 3 with the smallest ids, at indices
		// 50 to 52, would be removed.
		if (m_List.mails.Count > Max_Mail_Count)
			m_List.mails.RemoveRange(Max_Mail_Count, m_List.mails.Count - Max_Mail_Count);
		RefreshDataStore();
		WritePref();
	}
}
