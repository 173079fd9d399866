/*
 * Holds the received-messages category: a sorted MailItemVO list whose read state lives on each
 * mail's status field. Status 0 counts as unread and 1 as read. The whole list is serialized to
 * JSON in PlayerPrefs under a per-player key, restored in Init and pushed into a registered data
 * store. Most mutating methods edit the list, call RefreshDataStore and then WritePref to re-save
 * it. SetReaded only flips status, so that change is stored on the next WritePref.
 */
using System.Collections.Generic;
using FC.DS;
using UnityEngine;

public class InboxMail : MailBase
{
	// Messages的DataStore
	public const string DataStore_MailMessages = "ds_mailListRecv";
	private DataStoreClass<MailListVO> m_msgMailListDataStore;

	// messageInboxMail的Pref
	public readonly string Pref_MailMessages = PlayerInfoUtil.uid.ToString() + "_RecvMailListPref";

	// messageInboxMail的邮件列表
	private MailListVO m_MessagesMailList = new MailListVO();

	public override void Init()
	{
		m_msgMailListDataStore = new DataStoreClass<MailListVO>(DataStore_MailMessages, null);
		ZENLANIX.Facade.Instance.dataStoreManager.Register(m_msgMailListDataStore);

		string strPrefValue = PlayerPrefs.GetString(Pref_MailMessages);
		// Restores the JSON that WritePref saved under this player's key. The list is handed to
		// the store first and sorted afterwards, in place on the same object.
		m_MessagesMailList = ZENLANIX.JSON.ParseObject<MailListVO>(strPrefValue);
		m_msgMailListDataStore.SetValue(string.Empty, m_MessagesMailList);
		MailListVO.Sort(m_MessagesMailList);
	}

	public override void AddData(object data)
	{
		if (!(data is MailItemVO))
		{
			return;
		}
		if (m_MessagesMailList == null)
		{
			m_MessagesMailList = new MailListVO();
		}
		if (m_MessagesMailList.mails == null)
		{
			m_MessagesMailList.mails = new List<MailItemVO>();
		}
		// Any mail with the same id is removed first, so adding it again replaces it instead of
		// duplicating it.
		m_MessagesMailList.mails.RemoveAll(x => x.mailId == (data as MailItemVO).mailId);
		m_MessagesMailList.mails.Add(data as MailItemVO);
		MailListVO.Sort(m_MessagesMailList);
		RefreshDataStore();
		WritePref();
	}

	public override bool IsExistData(int id)
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return false;
		}
		return m_MessagesMailList.mails.Exists(x => x.mailId == id);
	}

	public override List<int> GetSelectIds()
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return null;
		}

		List<int> lst = new List<int>();
		
		foreach (var m in m_MessagesMailList.mails)
		{
			if (m == null)
			{
				continue;
			}
			if (m.select)
			{
				lst.Add(m.mailId);
			}
		}
		
		return lst;
	}

	public override void Delete(List<int> lstIds)
	{
		if (lstIds == null || lstIds.Count <= 0 || m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return;
		}
		foreach (var id in lstIds)
		{
			m_MessagesMailList.mails.RemoveAll(x => x.mailId == id);
		}
		RefreshDataStore();
		WritePref();
	}

	public override void AppendDataList(object list)
	{
		MailListVO tempList = list as MailListVO;
		if (tempList == null || tempList.mails == null || tempList.mails.Count <= 0)
		{
			return;
		}
		
		if (m_MessagesMailList == null)
		{
			m_MessagesMailList = new MailListVO();
		}
		if (m_MessagesMailList.mails == null)
		{
			m_MessagesMailList.mails = new List<MailItemVO>();
		}

		foreach (var item in tempList.mails)
		{
			// Same cap as the other categories: above 100, the list is sorted and its last entry
			// dropped before each add. With 101 mails it drops to 100, and the add brings it back
			// to 101.
			if (m_MessagesMailList.mails.Count > 100)
			{
				MailListVO.Sort(m_MessagesMailList);
				m_MessagesMailList.mails.RemoveAt(m_MessagesMailList.mails.Count - 1);
			}
			m_MessagesMailList.mails.Add(item);
		}
		MailListVO.Sort(m_MessagesMailList);
		RefreshDataStore();
		WritePref();
	}
	
	public override void Delete(int nID)
	{
		List<int> lst = new List<int>();
		lst.Add(nID);
		Delete(lst);
	}
	
	public override int GetLeader(int nIndex)
	{
		if (m_MessagesMailList != null)
			if (m_MessagesMailList.mails != null && nIndex < m_MessagesMailList.mails.Count)
				if (nIndex >= 0)
				{
					var temp = m_MessagesMailList.mails[nIndex];
					if (temp != null)
					{
					// Both bounds are checked, so a negative or too-large index, or a null entry,
					// falls through to 0.
					return temp.leader;
					}
				}
		return 0;
	}

	public override int GetMailCount()
	{
		int nCount = 0;
		if (m_MessagesMailList != null && m_MessagesMailList.mails != null)
		{
			nCount = m_MessagesMailList.mails.Count;
		}
		return nCount;
	}
	
	public override int GetMaxID()
	{
		int nMaxId = 0;
		if (m_MessagesMailList != null && m_MessagesMailList.mails != null && m_MessagesMailList.mails.Count > 0)
		{
			// Returns the id of whichever mail Sort placed first, or 0 when the list is empty.
			nMaxId = m_MessagesMailList.mails[0].mailId;
		}
		return nMaxId;
	}

	public override int GetSelectCount()
	{
		return MailListVO.GetSelectCount(m_MessagesMailList);
	}
	
	public override int GetUnreadCount()
	{
		int nCount = 0;
		if (m_MessagesMailList != null && m_MessagesMailList.mails != null)
		{
			foreach (var m in m_MessagesMailList.mails)
			{
				if (m == null)
				{
					continue;
				}
				// Only status 0 is counted as unread; any other value is not.
				if (m.status == 0)
				{
					nCount++;
				}
			}
		}
		return nCount;
	}
	
	public override void RefreshDataStore()
	{
		if (m_MessagesMailList == null || m_MessagesMailList == null)
		{
			return;
		}
		m_msgMailListDataStore.SetValue(string.Empty, m_MessagesMailList);
	}
	
	public override void ResetSelect()
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return;
		}
		for (int i = 0; i < m_MessagesMailList.mails.Count; ++i)
		{
			if (m_MessagesMailList.mails[i] == null)
			{
				continue;
			}
			m_MessagesMailList.mails[i].select = false;
		}
		RefreshDataStore();
		WritePref();
	}
	
	public override void UpdateData(object data)
	{
		MailListVO temp = data as MailListVO;
		if (temp == null)
		{
			return;
		}
		m_MessagesMailList = temp;
		MailListVO.Sort(m_MessagesMailList);
		RefreshDataStore();
		WritePref();
	}
	
	public override void WritePref()
	{
		if (m_MessagesMailList == null)
		{
			return;
		}
		// The entire list is rewritten on every save, so the cost grows with the number of mails
		// held.
		string temp = ZENLANIX.JSON.SerializeObject(m_MessagesMailList);
		PlayerPrefs.SetString(Pref_MailMessages, temp);
	}
	
	public override void SetReaded(int id)
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return;
		}
		foreach (var m in m_MessagesMailList.mails)
		{
			if (m == null)
			{
				continue;
			}
			if (m.mailId == id)
			{
				// The status is changed in memory only. Neither RefreshDataStore nor WritePref
				// runs here.
				m.status = 1;
			}
		}
	}
	
	public override bool IsRead(int id)
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return false;
		}
		foreach (var m in m_MessagesMailList.mails)
		{
			if (m == null)
			{
				continue;
			}
			if (m.mailId == id)
			{
				return m.status == 1;
			}
		}
		// An id that is not in the list counts as read.
		return true;
	}
	
	public override void SetSelect(int id, bool bSelect)
	{
		if (m_MessagesMailList == null || m_MessagesMailList.mails == null)
		{
			return;
		}
		for (int i = 0; i < m_MessagesMailList.mails.Count; ++i)
		{
			if (m_MessagesMailList.mails[i] == null)
			{
				continue;
			}
			if (id == m_MessagesMailList.mails[i].mailId)
			{
				m_MessagesMailList.mails[i].select = bSelect;
			}
		}
		// Saves the whole list but does not refresh the store.
		WritePref();
	}
}
