/*
 * Defines the contract that each mail category implements, so MailManager can hold every category
 * in one dictionary and forward calls by category. In the shown subclasses, ids are mail ids for
 * mail lists and uids for the blacklist.
 */
using System.Collections.Generic;
using FC.DS;
using UnityEngine;

public abstract class MailBase
{   
    // 每个分类最多存100封邮件
    public const int Max_Mail_Count = 100;

    public GameStateMail.ECheckType CheckType
    {
        get { return m_eType; }
        set { m_eType = value; }
    }

    public abstract void Init();
    // 设置选中状态
    public abstract void SetSelect(int id, bool bSelect);
    // 返回邮件是否已读
    public abstract bool IsRead(int id);
    // 设置成已读
    public abstract void SetReaded(int id);

    public abstract void AddData(object data);

    public abstract bool IsExistData(int id);

    public abstract void WritePref();

    public abstract void RefreshDataStore();

    public abstract int GetUnreadCount();

    public abstract int GetMaxID();

    public abstract void UpdateData(object data);

    public abstract int GetLeader(int nIndex);

    public abstract int GetMailCount();

    public abstract int GetSelectCount();
	
    public abstract void Delete(int nID);
	
    public abstract void AppendDataList(object list);
    
    public abstract void ResetSelect();

    public abstract List<int> GetSelectIds();

    public abstract void Delete(List<int> lstIds);

    /// <summary>
    /// Starts at ECheckType.Max until CheckType is assigned; MailManager.Init does not assign it.
    /// </summary>
    protected GameStateMail.ECheckType m_eType = GameStateMail.ECheckType.Max;
}
