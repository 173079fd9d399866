/*
 * Shows a paged panel of system messages and tracks which message ids the player has already seen.
 * The message list, read ids, receive time and open flag are static, so every panel instance
 * shares them. Init creates and registers the data store once, UpdateSysMsg replaces the list and
 * prunes read ids, and the read ids persist in PlayerPrefs as a comma-separated string under a key
 * built from the player uid. Link binds a panel, wires its buttons and calls RefreshInfo, which
 * opens the panel on the first unread message. Displaying a message through SetCurrInfo marks it
 * read and saves the ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;
using UnityEngine;
using ZENLANIX.UI;
using FC.DS;
using ZENLANIX.Net;
using Newtonsoft.Json.Linq;
using Time = UnityEngine.Time;

public class LoginMessageDataLink : UIDataLink 
{
    public const string DataStoreSysMsg = "DataStoreSysMsg";
    /// <summary>
    /// Created by Init; UpdateSysMsg writes into it, so Init has to run first.
    /// </summary>
    private static DataStoreClass<SystemMsgListVO> m_msgsDataStore;
    private UINode m_Root;
    private static bool m_Init = false;
    private static SystemMsgListVO m_sysMsgList = new SystemMsgListVO();
    /// <summary>
    /// Ids of messages already displayed, in the order they were first shown; AddRead skips ids
    /// already present.
    /// </summary>
    private static List<int> m_lstRead = new List<int>();
    private UILabel m_PageLabel;
    private UINode m_NewMarkNode;
    private UINode m_btnGroup;
    private UILabel m_TitleLabel;
    private UILabel m_ContentLabel;
    private UITimer m_CountDownTimer;
    private int m_nIndex;
    /// <summary>
    /// Value of realtimeSinceStartup when the list was last received; countdowns subtract the time
    /// elapsed since then from each message's leftTime.
    /// </summary>
    private static float m_fRecvTime = 0f;
    private static float m_fSendTime = -900000f;
    /// <summary>
    /// Whether the panel was last opened through Visiable; it lets RefreshInfo reopen the panel on
    /// the first message even when no message is unread.
    /// </summary>
    private static bool m_OpenState = false;
    /// <summary>
    /// Returns the index of the first non-null message whose id is not in the read list; index is 0
    /// when the result is false. For example, ids [3, 7, 9] with read ids [3, 7] give index 2.
    /// </summary>
    public static bool hasNewMessage(out int index)
    {
        index = 0;
        if (null == m_sysMsgList || null == m_sysMsgList.msg || m_sysMsgList.msg.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < m_sysMsgList.msg.Count; i++)
        {
            SystemMessageVO vo = m_sysMsgList.msg[i];
            if (null == vo)
            {
                continue;
            }

            if (!m_lstRead.Exists(x => x == vo.id))
            {
                index = i;
                return true;
            }
        }
        return false;
    }
    static public bool hasMessage
    {
        get
        {
            if (null == m_sysMsgList || null == m_sysMsgList.msg || m_sysMsgList.msg.Count <= 0)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Per-player PlayerPrefs key; for example, uid 42 gives "42_SysMsgPref".
    /// </summary>
    static public string PerfName
    {
        get
        {
            return PlayerInfoUtil.uid.ToString() + "_SysMsgPref";
        }
    }
    static public float SendTime
    {
        get
        {
            return m_fSendTime;
        }
        set
        {
            m_fSendTime = value;
        }
    }
    /// <summary>
    /// Reloads read ids from PlayerPrefs, then drops those no longer in the new list. The loop
    /// walks backwards so RemoveAt does not shift entries still to be checked. For example, read
    /// ids [3, 7] and new ids [7, 9] leave [7]. An empty or missing list clears all read ids.
    /// </summary>
    static public void UpdateSysMsg(JToken data)
    {
        m_fRecvTime = Time.realtimeSinceStartup;
        m_sysMsgList = JSON.ParseObject<SystemMsgListVO>(data.ToString());
        m_msgsDataStore.SetValue(string.Empty, m_sysMsgList);
       
        ReadPref();
        // 清除过期消息
        if (null != m_sysMsgList && null != m_sysMsgList.msg && m_sysMsgList.msg.Count > 0)
        {
            for (int i = m_lstRead.Count - 1; i >= 0; --i)
            {
                if (!m_sysMsgList.msg.Exists(x => (x.id == m_lstRead[i])))
                {
                    m_lstRead.RemoveAt(i);
                }
            }
        }
        else
        {
            m_lstRead.Clear();
        }
        WritePref();
    }
    /// <summary>
    /// The m_Init guard keeps the store from being created and registered twice.
    /// </summary>
    static public void Init()
    {
        if (m_Init)
        {
            return;
        }
        m_msgsDataStore = new DataStoreClass<SystemMsgListVO>(DataStoreSysMsg, null);
        Facade.Instance.dataStoreManager.Register(m_msgsDataStore);

        m_msgsDataStore.SetValue(string.Empty, m_sysMsgList);
        ReadPref();
        m_Init = true;
    }
    /// <summary>
    /// Replaces the in-memory read ids only when a stored string exists; otherwise the current list
    /// stays. The trailing comma written by WritePref yields an empty last piece, which fails
    /// int.TryParse and is skipped, so "3,7," gives [3, 7].
    /// </summary>
    static public void ReadPref()
    {
        string szPref = PlayerPrefs.GetString(PerfName);
        if (!string.IsNullOrEmpty(szPref))
        {
            var lstPref = szPref.Split(new char[] { ',' });
            if (null != lstPref)
            {
                m_lstRead.Clear();
                for (int i = 0; i < lstPref.Length; ++i)
                {
                    int val = 0;
                    if (int.TryParse(lstPref[i], out val))
                    {
                        m_lstRead.Add(val);
                    }
                }
            }
        }
    }
    static public float RecvTime
    {
        get
        {
            return m_fRecvTime;
        }
    }
    static public bool IsRead(int id)
    {
        return m_lstRead.Exists(x => x == id);
    }
    /// <summary>
    /// Saves immediately, so each newly read id reaches PlayerPrefs at once.
    /// </summary>
    static public void AddRead( int id)
    {
        if (m_lstRead.Exists(x => x == id))
        {
            return;
        }
        m_lstRead.Add(id);
        WritePref(); 
    }
    static public void ClearPref()
    {
        PlayerPrefs.DeleteKey(PerfName);
        return;
    }
    /// <summary>
    /// Writes each id followed by a comma, so [3, 7] becomes "3,7,". With no read ids it returns
    /// without writing, and any stored string is left as it was.
    /// </summary>
    static public void WritePref()
    {
        if (null == m_lstRead || m_lstRead.Count <= 0)
        {
            return;
        }
        string szPref = string.Empty;
        for (int i = 0; i < m_lstRead.Count; ++i)
        {
            szPref += m_lstRead[i];
            szPref += ",";
        }
        PlayerPrefs.SetString(PerfName, szPref);
    }
    /// <summary>
    /// Init runs first so the shared store exists before the component is bound to it at path
    /// "msg".
    /// </summary>
    static public new LoginMessageDataLink Link(UINode go)
    {
        Init();

        LoginMessageDataLink messageDataLink = go.GetComponent<LoginMessageDataLink>();
        if (messageDataLink == null)
        {
            messageDataLink = go.gameObject.AddComponent<LoginMessageDataLink>();
        }

        messageDataLink.dataStoreID = DataStoreSysMsg;
        messageDataLink.dataPath = "msg";
        messageDataLink.InitData(go);

        return messageDataLink;
    }
    /// <summary>
    /// Wires the OK, close, next and previous buttons by node name. The OK button's parent becomes
    /// m_btnGroup, which SetCurrInfo hides for messages without a target. Ends with RefreshInfo, so
    /// linking may open the panel immediately.
    /// </summary>
    private void InitData(UINode go)
    {
        m_nIndex = 0;
        m_Root = go;       
        m_NewMarkNode = m_Root.GetUINode("loginMsg_NewMark");
        m_PageLabel = m_Root.GetUINode("loginMsg_PageLabel") as UILabel;
        m_TitleLabel = m_Root.GetUINode("loginMsg_TitleLabel") as UILabel;
        m_ContentLabel = m_Root.GetUINode("loginMsg_ContentLabel") as UILabel;
        m_CountDownTimer = m_Root.GetUINode("loginMsg_CountDownLabel") as UITimer;

        UINode btnNode = m_Root.GetUINode("loginMsg_OKBtn");
        UIEventListener listener = UIEventListener.Get(btnNode.gameObject);
        listener.onClick = OnClickOK;
        m_btnGroup = btnNode.parent;

        btnNode = m_Root.GetUINode("loginMsg_CloseBtn");
        listener = UIEventListener.Get(btnNode.gameObject);
        listener.onClick = OnClickClose;
        

        btnNode = m_Root.GetUINode("loginMsg_NextBtn");
        listener = UIEventListener.Get(btnNode.gameObject);
        listener.onClick = OnClickNext;

        btnNode = m_Root.GetUINode("loginMsg_PrevBtn");
        listener = UIEventListener.Get(btnNode.gameObject);
        listener.onClick = OnClickPrev;

        UIScrollBar scroll = m_Root.GetUINode("iv_scrollbarmsg") as UIScrollBar;
        scroll.targetNode = m_Root.GetUINode("contentnode");

        RefreshInfo();
    }
    /// <summary>
    /// Left empty; the panel reads the static list directly through RefreshInfo and SetCurrInfo
    /// rather than reacting to store changes.
    /// </summary>
    public override void OnDataChanged(DataStore ds)
    {
    }
    /// <summary>
    /// Setting Visiable to true first shows message 0 and marks it read, and only then is the
    /// chosen index shown. With no unread messages, the panel reopens at 0 only if it was last left
    /// open.
    /// </summary>
    public void RefreshInfo()
    {
        int nIndex = 0;
        if( hasNewMessage( out nIndex))
        {
            Visiable = true;
            m_nIndex = nIndex;
            SetCurrInfo( m_nIndex);
        }
        else if( m_OpenState && hasMessage)
        {
            Visiable = true;
            m_nIndex = 0;
            SetCurrInfo(m_nIndex);
        }
        else
        {
            Visiable = false;
        }
    }
    /// <summary>
    /// Formats seconds as "HH:MM:SS" when at least an hour remains and as "MM:SS" otherwise: 3725
    /// gives "01:02:05", 65 gives "01:05" and 5 gives "00:05".
    /// </summary>
    static public string ComputeTimeString( int t)
    {
        int hour = t / 3600;
        int min = (t % 3600) / 60;
        int sec = t % 60;
        
        if( hour > 0)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
        }
        if (min > 0)
        {
            return string.Format("{0:00}:{1:00}", min, sec);
        }
        
        return string.Format("{0:00}:{1:00}", min, sec);
    }
    /// <summary>
    /// Refreshes the countdown every frame. A leftTime of 100 received at 50 s gives 70 at 80 s,
    /// shown as "01:10". Once the time runs out it stays at "00:00".
    /// </summary>
    void Update()
    {
        if ( null == m_sysMsgList || null == m_sysMsgList.msg || m_sysMsgList.msg.Count == 0)
        {
            return;
        }
        if( m_nIndex < 0 || m_nIndex >= m_sysMsgList.msg.Count)
        {
            return;
        }
        SystemMessageVO vo = m_sysMsgList.msg[m_nIndex];
        int nTimer = vo.leftTime - (int)(Time.realtimeSinceStartup - RecvTime );
        if (nTimer < 0)
        {
            nTimer = 0;
        }

        m_CountDownTimer.text = ComputeTimeString( nTimer);
    }
    /// <summary>
    /// A null or out-of-range entry leaves the panel unchanged. Otherwise it shows page text such
    /// as "2/5", hides the countdown once the time has run out, and marks the message read.
    /// </summary>
    private void SetCurrInfo(int nIndex)
    {
        if (null == m_sysMsgList || null == m_sysMsgList.msg)
        {
            return;
        }
        if (nIndex < 0 || nIndex >= m_sysMsgList.msg.Count)
        {
            return;
        }
        SystemMessageVO vo = m_sysMsgList.msg[nIndex];
        if (null == vo)
        {
            return;
        }

        m_PageLabel.SetData((nIndex + 1).ToString() + "/" + m_sysMsgList.msg.Count.ToString());
        m_TitleLabel.SetData(vo.title);
        m_ContentLabel.SetData(vo.body);
        // 设置Timer
        int nTimer = vo.leftTime - (int)(Time.realtimeSinceStartup - RecvTime);

        VisiableNewMark = false;
        if (nTimer < 0)
        {
            VisiableTime = false;
        }
        else
        {
            VisiableTime = true;
            m_CountDownTimer.text = ComputeTimeString(nTimer);
        }

        // 关闭按钮
        if (null != m_btnGroup)
        {
            if (string.IsNullOrEmpty(vo.targetType))
            {
                m_btnGroup.gameObject.SetActive(false);
            }
            else
            {
                m_btnGroup.gameObject.SetActive(true);
            }
        }
        AddRead(vo.id);
    }
    /// <summary>
    /// Coroutine that starts the UITimer with ntime and then yields one frame.
    /// </summary>
    private IEnumerator SetTimer(int ntime)
    {
        m_CountDownTimer.SetTimer(ntime, UITimer.TimerFormat.Auto);
        yield return null;
    }
    /// <summary>
    /// Acts on the current message's target. "url" opens targetDetail with Application.OpenURL.
    /// "button" goes to the arena for "arenaLobby", sends a "payouts" request for "payment", or
    /// otherwise pushes the state named by targetDetail. Any other targetType does nothing.
    /// </summary>
    private void OnClickOK( GameObject obj)
    {
        if (null == m_sysMsgList || null == m_sysMsgList.msg)
        {
            return;
        }
        if (m_nIndex < 0 || m_nIndex >= m_sysMsgList.msg.Count)
        {
            return;
        }

        SystemMessageVO vo = m_sysMsgList.msg[m_nIndex];
        if (null == vo)
        {
            return;
        }
        switch (vo.targetType)
        {
            case "url":
                {
                    Application.OpenURL(vo.targetDetail);
                }
                break;
            case "button":
                {
                    switch( vo.targetDetail)
                    {
                        case "arenaLobby":
                            {
                                GameStateChrome chromeState = Facade.Instance.stateManager.GetState("chrome") as GameStateChrome;
                                chromeState.GotoArena(null);
                            }
                            break;
                        case "payment":
                            {
                                Request request = NetEventsFactory.CreateRequest("payouts");
                                Facade.Instance.apiEndPoint.Service(request);
                            }
                            break;
                        default:
                            {
                                Facade.Instance.stateManager.PushState(vo.targetDetail);
                            }
                            break;
                    }
                    
                }
                break;
        }
    }
    private void OnClickClose(GameObject obj)
    {
        Visiable = false;
    }
    /// <summary>
    /// Stops at the last message: with 3 messages, index 2 stays 2. An empty list makes the index
    /// -1, which SetCurrInfo ignores.
    /// </summary>
    private void OnClickNext(GameObject obj)
    {
        if (null == m_sysMsgList || null == m_sysMsgList.msg)
        {
            return;
        }
        m_nIndex++;
        m_nIndex = m_nIndex >= m_sysMsgList.msg.Count ? m_sysMsgList.msg.Count - 1 : m_nIndex;
        SetCurrInfo(m_nIndex);
    }
    /// <summary>
    /// Stops at the first message; SetCurrInfo rejects an index past the end.
    /// </summary>
    private void OnClickPrev(GameObject obj)
    {
        m_nIndex--;
        m_nIndex = m_nIndex < 0 ? 0 : m_nIndex;
        SetCurrInfo(m_nIndex);
    }
    public void UpdateVisiable()
    {
        Visiable = !Visiable;
    }
    /// <summary>
    /// Opening is refused during FTE or when there are no messages, and in that case m_OpenState is
    /// unchanged. Each successful open resets to message 0 and marks it read.
    /// </summary>
    public bool Visiable
    {
        get
        {
            if (null == m_Root)
            {
                return false;
            }
            return m_Root.gameObject.activeSelf;
        }
        set
        {
            if (null == m_Root)
            {
                return;
            }
            if (value && GameStateFTE.IsInFte) //new users don't show prompt
            {
                return;
            }
            if (value && !hasMessage )
            {
                return;
            }
            m_Root.gameObject.SetActive(value);
            m_OpenState = value;
            if( value)
            {
                m_nIndex = 0;
                SetCurrInfo(m_nIndex);
            }
        } 
    }
    private bool VisiableTime
    {
        set
        {
            if( null == m_CountDownTimer)
            {
                return;
            }
            m_CountDownTimer.gameObject.SetActive( value);
        }
    }
    private bool VisiableNewMark
    {
        set
        {
            if (null == m_NewMarkNode)
            {
                return;
            }
            m_NewMarkNode.gameObject.SetActive(value);
        }
    }
}
