/*
 * Keeps the attachment mail category: a sorted list of MailItemVO held in memory and pushed into a
 * registered data store, plus a list of ids the player has read. Only the read ids are saved to
 * PlayerPrefs; the mails themselves are not. Init registers the store and restores the read ids.
 * Most mutating methods then edit the list, call RefreshDataStore to push it and call WritePref to
 * save the read ids. Read state is kept apart from the mails, so deleting a mail leaves its id in
 * the read list.
 */
using System.Collections.Generic;
using FC.DS;
using UnityEngine;

public class AttachmentMail : MailBase
{
	public const string DataStore_MailAttachments = "ds_mailAttachments";
	private DataStoreClass<MailListVO> m_attachmentDataStore;

	/// <summary>
	/// The key is built when the object is constructed, so PlayerInfoUtil.uid must already hold the
	/// current player, and each player gets a separate read list. Despite the name, the value holds
	/// ids that have been read.
	/// </summary>
	public readonly string Pref_AttachmentsUnread = PlayerInfoUtil.uid.ToString() + "_Pref_AttachmentsUnread";
	private MailListVO m_AttachmentsList = new MailListVO();
	/// <summary>
	/// Ids of mails marked read; GetUnreadCount counts every mail whose id is missing from this
	/// list.
	/// </summary>
	private List<int> m_lstAttachmentsRead = new List<int>();


	
	public override void Init()
	{
		m_attachmentDataStore = new DataStoreClass<MailListVO>(DataStore_MailAttachments, null);
		ZENLANIX.Facade.Instance.dataStoreManager.Register(m_attachmentDataStore);
		// The store starts with the empty list, since attachments are not restored from prefs.
		m_attachmentDataStore.SetValue(string.Empty, m_AttachmentsList);
		MailListVO.Sort(m_AttachmentsList);
		
		string strPrefValue = PlayerPrefs.GetString(Pref_AttachmentsUnread);
		if (!string.IsNullOrEmpty(strPrefValue))
		{
			// WritePref saves ids with a trailing comma, e.g. "5,9,". Split yields "5", "9" and
			// "", and the empty piece fails TryParse and is skipped, leaving [5, 9].
			string[] tempIds = strPrefValue.Split(',');
			if (tempIds != null)
			{
				m_lstAttachmentsRead.Clear();
				for (int i = 0; i < tempIds.Length; ++i)
				{
					int idReaded = 0;
					if (int.TryParse(tempIds[i], out idReaded))
					{
						m_lstAttachmentsRead.Add(idReaded);
					}
				}
			}
		}
	}

	public override void SetReaded(int id)
	{
		if (m_lstAttachmentsRead == null)
		{
			return;
		}
		// Returning early for an id that is already read keeps the list free of duplicates and
		// skips a needless refresh and save.
		if (m_lstAttachmentsRead.Exists(x=>x == id))
		{
			return;
		}

		m_lstAttachmentsRead.Add(id);
		RefreshDataStore();
		WritePref();
	}
	
	public override void AddData(object data)
	{
		
		if (!(data is MailItemVO))
		{
			return;
		}
		if (m_AttachmentsList == null)
		{
			m_AttachmentsList = new MailListVO();
		}
		if (m_AttachmentsList.mails == null)
		{
			m_AttachmentsList.mails = new List<MailItemVO>();
		}
		// Any mail with the same id is removed first, so adding it again replaces it instead of
		// duplicating it.
		m_AttachmentsList.mails.RemoveAll(x => x.mailId == (data as MailItemVO).mailId);
		m_AttachmentsList.mails.Add(data as MailItemVO);
		MailListVO.Sort(m_AttachmentsList);
		RefreshDataStore();
		WritePref();
	}

	public override bool IsExistData(int id)
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return false;
		}
		return m_AttachmentsList.mails.Exists(x => x.mailId == id);
	}

	public override List<int> GetSelectIds()
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return null;
		}

		List<int> lst = new List<int>();
		
		foreach (var m in m_AttachmentsList.mails)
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
		if (lstIds == null || lstIds.Count <= 0 || m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return;
		}
		foreach (var id in lstIds)
		{
			m_AttachmentsList.mails.RemoveAll(x => x.mailId == id);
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
		
		if (m_AttachmentsList == null)
		{
			m_AttachmentsList = new MailListVO();
		}
		if (m_AttachmentsList.mails == null)
		{
			m_AttachmentsList.mails = new List<MailItemVO>();
		}

		foreach (var item in tempList.mails)
		{
			// The list is capped while appending: once it holds more than 100, it is sorted and
			// its last entry is dropped before the next add. With 101 mails it sorts, drops to
			// 100, then the add brings it back to 101. Appended items are not checked for
			// duplicate ids.
			if (m_AttachmentsList.mails.Count > 100)
			{
				MailListVO.Sort(m_AttachmentsList);
				m_AttachmentsList.mails.RemoveAt(m_AttachmentsList.mails.Count - 1);
			}
			m_AttachmentsList.mails.Add(item);
		}
		MailListVO.Sort(m_AttachmentsList);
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
		if (m_AttachmentsList != null && m_AttachmentsList.mails != null && nIndex < m_AttachmentsList.mails.Count)
		{
			var temp = m_AttachmentsList.mails[nIndex];
			if (temp != null)
			{
				nLeader = temp.leader;
			}
		}
		return nLeader;
	}
	
	public override int GetMailCount()
	{
		int nCount = 0;
		if (m_AttachmentsList != null && m_AttachmentsList.mails != null)
		{
			nCount = m_AttachmentsList.mails.Count;
		}
		return nCount;
	}
	
	public override int GetMaxID()
	{
		int nMaxId = 0;
		if (m_AttachmentsList != null && m_AttachmentsList.mails != null && m_AttachmentsList.mails.Count > 0)
		{
			// Returns the id of whichever mail Sort placed first, or 0 when the list is empty.
			nMaxId = m_AttachmentsList.mails[0].mailId;
		}
		return nMaxId;
	}	

	public override int GetSelectCount()
	{
		return MailListVO.GetSelectCount(m_AttachmentsList);
	}
	
	public override int GetUnreadCount()
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null || m_lstAttachmentsRead == null)
		{
			return 0;
		}
		int nCount = 0;
		foreach (var m in m_AttachmentsList.mails)
		{
			// This is a linear search per mail, so the cost grows as mails × read ids.
			if (!m_lstAttachmentsRead.Exists(x=>x == m.mailId))
			{
				nCount++;
			}
		}
		return nCount;
	}
	
	public override void RefreshDataStore()
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return;
		}
		// Pushes the current list object into the store registered in Init. It is skipped while
		// the list or its mails are null.
		m_attachmentDataStore.SetValue(string.Empty, m_AttachmentsList);
	}
	
	public override void ResetSelect()
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return;
		}
		for (int i = 0; i < m_AttachmentsList.mails.Count; ++i)
		{
			if (m_AttachmentsList.mails[i] == null)
			{
				continue;
			}
			m_AttachmentsList.mails[i].select = false;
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
		// The passed object becomes the list, and the previous mails are dropped. The read ids are
		// kept.
		m_AttachmentsList = temp;
		MailListVO.Sort(m_AttachmentsList);
		RefreshDataStore();
		WritePref();
	}
	
	public override void WritePref()
	{
		if (m_lstAttachmentsRead == null)
		{
			return;
		}
		string readedString = string.Empty;
		for (int i = 0; i < m_lstAttachmentsRead.Count; ++i)
		{
			readedString += m_lstAttachmentsRead[i].ToString();
			readedString += ",";
		}
		PlayerPrefs.SetString(Pref_AttachmentsUnread, readedString);
	}
	
	public override bool IsRead(int id)
	{
		if (m_lstAttachmentsRead == null)
		{
			return false;
		}
		return m_lstAttachmentsRead.Exists(x => x == id);
	}
	
	public override void SetSelect(int id, bool bSelect)
	{
		if (m_AttachmentsList == null || m_AttachmentsList.mails == null)
		{
			return;
		}
		for (int i = 0; i < m_AttachmentsList.mails.Count; ++i)
		{
			if (m_AttachmentsList.mails[i] == null)
			{
				continue;
			}
			if (id == m_AttachmentsList.mails[i].mailId)
			{
				m_AttachmentsList.mails[i].select = bSelect;
			}
		}
		// Only the select flag changes. The store is not refreshed here, and WritePref saves read
		// ids only.
		WritePref();
	}
}
