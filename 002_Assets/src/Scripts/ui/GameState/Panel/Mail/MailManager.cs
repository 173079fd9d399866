/*
 * A singleton that owns one MailBase per category and forwards each call to the instance for the
 * given ECheckType. Init must run first: it clears the dictionary, then creates and initializes
 * five categories. Every lookup uses the dictionary indexer, so a type with no entry, including
 * any call before Init or with Max, throws KeyNotFoundException. Two helpers format id lists and
 * convert times to Unix seconds.
 */
using System;
using System.Collections.Generic;

public class MailManager
{
    // 更新所有未读邮件的提示
    public const string UpdateAllUnreadCount = "Mail_UpdateAllUnReadcount";

    // 更新删除消息
    public const string UpdateDelete = "Mail_UpdateDelete";

    // 提示没有邮件显示
    public const string UpdateNoMail = "Mail_UpdateNoMail";

    // 更新未读邮件的数量
    public const string UpdateUnreadCount = "Mail_UpdateUnreadCount";

    private GameStateMail.ECheckType m_eSelectType = GameStateMail.ECheckType.Max;


    // 邮件分类
    private readonly Dictionary<GameStateMail.ECheckType, MailBase> m_dicMail = new Dictionary<GameStateMail.ECheckType, MailBase>();


    private static readonly MailManager s_Instance = new MailManager();

    public static MailManager Instance
    {
        get { return s_Instance; }
    }

    private MailManager()
    {
    }
    
    public void Init()
    {
        if (m_dicMail != null)
        {
            // Clearing first lets Init run again without Add throwing on duplicate keys. Each run
            // builds fresh category objects, and these re-read their prefs.
            m_dicMail.Clear();
        }
        
        // The per-player pref keys are fixed when these objects are constructed, so
        // PlayerInfoUtil.uid must be set before Init.
        m_dicMail.Add(GameStateMail.ECheckType.Messages, new InboxMail());
        m_dicMail.Add(GameStateMail.ECheckType.Notifications, new NotificationsMail());
        m_dicMail.Add(GameStateMail.ECheckType.Sent, new SentMail());
        m_dicMail.Add(GameStateMail.ECheckType.Attachment, new AttachmentMail());
        m_dicMail.Add(GameStateMail.ECheckType.Blacklist, new BlacklistMail());

        foreach (var m in m_dicMail.Values)
        {
            m.Init();
        }
    }

    public GameStateMail.ECheckType SelectType
    {
        get { return m_eSelectType; }
        set { m_eSelectType = value; }
    }
    
    public void AddData(GameStateMail.ECheckType type, object obj)
    {
        m_dicMail[type].AddData(obj);
    }
    
    public bool IsExist(GameStateMail.ECheckType type, int id)
    {
        return m_dicMail[type].IsExistData(id);
    }
    
    public void AppendDataList(GameStateMail.ECheckType type, object obj)
    {
        m_dicMail[type].AppendDataList(obj);
    }

    public void UpdateData(GameStateMail.ECheckType type, object obj)
    {
        m_dicMail[type].UpdateData(obj);
    }
    //设置成已读
    public void SetReaded(GameStateMail.ECheckType type, int id)
    {
        m_dicMail[type].SetReaded(id);
    }
    
    public bool IsReaded(GameStateMail.ECheckType type, int id)
    {
        return m_dicMail[type].IsRead(id);
    }
    
    public void Delete(GameStateMail.ECheckType type,List<int> lst)
    {
        m_dicMail[type].Delete(lst);
    }
    
    public void Delete(GameStateMail.ECheckType type, int id)
    {
        m_dicMail[type].Delete(id);
    }
    
    public List<int> GetSelectIds(GameStateMail.ECheckType type)
    {
        return m_dicMail[type].GetSelectIds();
    }
    
    public int GetMaxID(GameStateMail.ECheckType type)
    {
        return m_dicMail[type].GetMaxID();
    }

    public int GetLeader(GameStateMail.ECheckType type, int nIndex)
    {
        return m_dicMail[type].GetLeader(nIndex);
    }
    
    public int GetMailsCount(GameStateMail.ECheckType type)
    {
        return m_dicMail[type].GetMailCount();
    }
    
    public int GetUnReadCount(GameStateMail.ECheckType eType)
    {
        return m_dicMail[eType].GetUnreadCount();
    }
    
    public void ResetSelect(GameStateMail.ECheckType eType)
    {
        m_dicMail[eType].ResetSelect();
    }

    /// <summary>
    /// Sums every category's unread count; the blacklist always contributes 0.
    /// </summary>
    public int GetAllUnreadCount()
    {
        int nCount = 0;
        foreach (var m in m_dicMail.Values)
        {
            nCount += m.GetUnreadCount();
        }
        return nCount;
    }

    public int SelectCount(GameStateMail.ECheckType eType)
    {
        return m_dicMail[eType].GetSelectCount();
    }
    
    public void RefrushDatatore(GameStateMail.ECheckType eType)
    {
        m_dicMail[eType].RefreshDataStore();
    }
    
    public void RefrushAllDaaStore()
    {
        foreach (var m in m_dicMail.Values)
        {
            m.RefreshDataStore();
        }
    }
    
    public void WritePref(GameStateMail.ECheckType eType)
    {
       m_dicMail[eType].WritePref();
    }
    
    public void WriteAllPref()
    {
        foreach (var m in m_dicMail.Values)
        {
            m.WritePref();
        }
    }
    
    /// <summary>
    /// Joins ids with commas and no trailing comma, e.g. [3, 7] becomes "3,7". An empty list gives
    /// an empty string, and a null list throws.
    /// </summary>
    public string IntArrayToStr(List<int> arr)
    {
        string strIds = string.Empty;
        for(int i = 0,length = arr.Count;i < length;i++)
        {
            strIds += arr[i].ToString();
            if (i != length - 1)
            {
                strIds += ",";
            }
        }
        return strIds;
    }
    
    /// <summary>
    /// Counts seconds from a UTC epoch; a date one minute after the epoch gives 60. The subtraction
    /// ignores DateTimeKind, so the date is treated as if it were UTC. Convert.ToInt32 rounds the
    /// fractional seconds and throws OverflowException beyond Int32 range.
    /// </summary>
    public int ToUnixTime(DateTime date)
    {
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return (Convert.ToInt32((date - time).TotalSeconds));
    }
    public void SetSelect(GameStateMail.ECheckType eType, int id, bool bSelect)
    {
        m_dicMail[eType].SetSelect(id, bSelect);
    }
}
