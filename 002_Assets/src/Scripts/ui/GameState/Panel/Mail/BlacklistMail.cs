/*
 * Holds the blacklist category: a list of BlackItemVO keyed by uid, behind the same MailBase
 * contract as the mail categories. Entries live only in memory and in the data store registered at
 * Init. WritePref and SetReaded do nothing, GetMaxID and GetUnreadCount return 0, and IsRead is
 * always true, so blocked users never add to unread totals. Mutations edit the list and then call
 * RefreshDataStore to push it to the store.
 */
using System.Collections.Generic;
using FC.DS;

public class BlacklistMail : MailBase
{
	public const string DataStore_MailBlacklist = "ds_mailBlacklist";
	private DataStoreClass<BlackListVO> m_blacklistDataStore;

	private BlackListVO m_BlackList = new BlackListVO();

	public override void Init()
	{
		m_blacklistDataStore = new DataStoreClass<BlackListVO>(DataStore_MailBlacklist, null);
		ZENLANIX.Facade.Instance.dataStoreManager.Register(m_blacklistDataStore);
		m_BlackList = new BlackListVO();
		// Each Init starts from an empty list, since nothing is restored from storage.
		m_blacklistDataStore.SetValue(string.Empty, m_BlackList);
	}
	

	public override void AddData(object data)
	{
		
		if (!(data is BlackItemVO))
		{
			return;
		}
		if (m_BlackList == null)
		{
			m_BlackList = new BlackListVO();
		}
		if (m_BlackList.blackList == null)
		{
			m_BlackList.blackList = new List<BlackItemVO>();
		}
		// Any entry for the same uid is removed first, so adding a user who is already blocked
		// replaces that entry.
		m_BlackList.blackList.RemoveAll(x => x.uid == (data as BlackItemVO).uid);
		m_BlackList.blackList.Add(data as BlackItemVO);
		RefreshDataStore();
		WritePref();
	}
	
	public override void AppendDataList(object list)
	{
		BlackListVO tempList = list as BlackListVO;
		if (tempList == null)
		{
			return;
		}
		
		if (tempList == null || tempList.blackList == null || tempList.blackList.Count <= 0)
		{
			return;
		}
		
		if (m_BlackList == null)
		{
			m_BlackList = new BlackListVO();
		}
		if (m_BlackList.blackList == null)
		{
			m_BlackList.blackList = new List<BlackItemVO>();
		}

		foreach (var item in tempList.blackList)
		{
			// This list is never sorted, so the entry dropped at index 0 is the earliest still
			// held in insertion order. With 101 entries it drops to 100, and the add brings it
			// back to 101.
			if (m_BlackList.blackList.Count > 100)
			{
				m_BlackList.blackList.RemoveAt(0);
			}
			m_BlackList.blackList.Add(item);
		}
		RefreshDataStore();
		WritePref();
	}
	
	/// <summary>
	/// Blocked users carry no read state.
	/// </summary>
	public override void SetReaded(int id)
	{
	}
	
	public override bool IsExistData(int id)
	{
		if (m_BlackList == null || m_BlackList.blackList == null)
		{
			return false;
		}
		return m_BlackList.blackList.Exists(x => x.uid == id);
	}
	
	/// <summary>
	/// Nothing is persisted for the blacklist, although the mutating methods still call this after
	/// each change.
	/// </summary>
	public override void WritePref()
	{
		
	}

	public override List<int> GetSelectIds()
	{
		if (m_BlackList == null || m_BlackList.blackList == null)
		{
			return null;
		}
		
		List<int> lst = new List<int>();
		
		foreach (var m in m_BlackList.blackList)
		{
			if (m == null)
			{
				continue;
			}
			if (m.select)
			{
				lst.Add(m.uid);
			}
		}
		
		return lst;
	}
	
	public override void Delete(List<int> lstIds)
	{
		if (lstIds == null || lstIds.Count <= 0 || m_BlackList == null || m_BlackList.blackList == null)
		{
			return;
		}
		foreach (var id in lstIds)
		{
			m_BlackList.blackList.RemoveAll(x => x.uid == id);
		}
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
		int nLeader = 0;
		if (m_BlackList != null && m_BlackList.blackList != null && nIndex < m_BlackList.blackList.Count)
		{
			var temp = m_BlackList.blackList[nIndex];
			if (temp != null)
			{
				// Here leader is text. A non-numeric or empty value fails TryParse, which sets
				// nLeader to 0.
				int.TryParse(temp.leader, out nLeader);
			}
		}
		return nLeader;
	}
	
	public override int GetMailCount()
	{
		int nCount = 0;
		if (m_BlackList != null && m_BlackList.blackList != null)
		{
			nCount = m_BlackList.blackList.Count;
		}
		return nCount;
	}
	
	public override int GetMaxID()
	{
		return 0;
	}
	
	public override int GetSelectCount()
	{
		return BlackListVO.GetSelectCount(m_BlackList);
	}
	
	public override int GetUnreadCount()
	{
		return 0;
	}
	
	public override void RefreshDataStore()
	{
		if (m_BlackList == null || m_BlackList.blackList == null)
		{
			return;
		}
		m_blacklistDataStore.SetValue(string.Empty, m_BlackList);
	}
	
	public override void ResetSelect()
	{
		if (m_BlackList == null || m_BlackList.blackList == null)
		{
			return;
		}
		for (int i = 0; i < m_BlackList.blackList.Count; ++i)
		{
			if (m_BlackList.blackList[i] == null)
			{
				continue;
			}
			m_BlackList.blackList[i].select = false;
		}
		RefreshDataStore();
		WritePref();
	}
	
	public override void UpdateData(object data)
	{
		// A null or wrong-typed argument fails the type test and is ignored.
		if (data is BlackListVO)
		{
			BlackListVO temp = data as BlackListVO;
			m_BlackList = temp;
			RefreshDataStore();
			WritePref();
		}
	}
	
	public override bool IsRead(int id)
	{
		// Every entry counts as read.
		return true;
	}
	
	public override void SetSelect(int id, bool bSelect)
	{
		if (m_BlackList == null || m_BlackList.blackList == null)
		{
			return;
		}
		for (int i = 0; i < m_BlackList.blackList.Count; ++i)
		{
			if (m_BlackList.blackList[i] == null)
			{
				continue;
			}
			if (id == m_BlackList.blackList[i].uid)
			{
				m_BlackList.blackList[i].select = bSelect;
			}
		}
		WritePref();
	}
}
