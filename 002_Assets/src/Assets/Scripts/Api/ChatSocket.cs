/*
 * Runs a chat client on a socket base, keeping one channel per chat group named in the login data
 * plus a shared whisper channel. Setting LoginString parses its JSON into loginData, rebuilds the
 * channel dictionary and flags the string, which is then sent on connect or on a later loop update
 * as a login pack (type 10) or, once logged in, an update pack (type 15). Outgoing group (20) and
 * whisper (30) messages can be cached in their channel's send queue before sending. Received packs
 * of types 20, 21, 30 and 31 go to receive queues, and PopMsg takes them from there. A socket
 * close clears IsLogIn and re-flags the login string, so the login is sent again after
 * reconnecting.
 */
using System;
using System.Collections.Generic;
using ValnoVia.Net;
using ValnoVia.Util;

using RENNOTO;
using System.Text;

// ==============================================================
// ChatSocket
// ==============================================================
public class ChatSocket : KSocket<CBasePack>
{
    /// <summary>
    /// Queue ids passed through CachePack to KChannel.Push; Q_SEND reads the pack's content and
    /// Q_RECV reads its recvContent.
    /// </summary>
    private const int Q_SEND = 0;
    private const int Q_RECV = 1;

    /// <summary>
    /// ReGenChDic always appends this key, so whispers always have a channel, and PopMsg falls back
    /// to it when no group is given.
    /// </summary>
    public const string WHISPER_GROUP = "NULL";

    private Dictionary<string, KChannel<CBasePack>> chDic = new Dictionary<string, KChannel<CBasePack>>();
    protected LoginData loginData;

    public bool IsLogIn { get; protected set; }

    public ChatSocket()
    {
        _packMgr = new ChatPackMgr();
        IsLogIn = false;
    }

    protected override void SocketConnectted()
    {
        KDebug.Log("socket connected...");
        AutoUpdateLoginString();
    }

    protected override void SocketClosed()
    {
        base.SocketClosed();
        // IsLogIn is false after this, so the next connect sends a full login (type 10) rather
        // than an update.
        _loginStringChanged = true;
        IsLogIn = false;
    }

    public override void LoopUpdate()
    {
        base.LoopUpdate();
        // Each loop tick retries a pending login or update until the socket is connected.
        AutoUpdateLoginString();
    }

    protected override void ProcessPack(CBasePack pack)
    {
        switch (pack.type)
        {
            // Type 10 marks the login as done, 20/21 and 30/31 are queued for reading, and 11, 15,
            // 16 and all other types are dropped.
            case 10:
                KDebug.Log("Chat Socket Login Success");
                IsLogIn = true;
                break;
            case 11: break;
            case 15: break;
            case 16: break;
            case 20: CachePack(pack, Q_RECV); break;
            case 21: CachePack(pack, Q_RECV); break;
            case 30: CachePack(pack, Q_RECV); break;
            case 31: CachePack(pack, Q_RECV); break;
        }
    }

    protected void ReGenChDic(string keys)
    {
        // For example "a,,b" becomes "a","","b","NULL"; the empty entry is skipped, and the
        // channels for a and b keep their queued packs. Channels for groups no longer listed are
        // discarded. The handler still receives the raw list, including the empty entry and NULL.
        keys = keys + ",NULL";
        string[] keylist = keys.Split(',');
        var newDic = new Dictionary<string, KChannel<CBasePack>>();
        KChannel<CBasePack> r;
        foreach (var k in keylist)
        {
            if (string.IsNullOrEmpty(k)) continue;
            if (!chDic.TryGetValue(k, out r))
            {
                r = new KChannel<CBasePack>(2);
            }
            newDic[k] = r;
        }
        chDic = newDic;

        SendActionToHander("ac_groups", keylist);
    }

    protected void CachePack(CBasePack pack, int queueId = Q_SEND)
    {
        string group = null;
        CBaseContent content = null;
        switch (queueId)
        {
            case Q_SEND: content = pack.content; break;
            case Q_RECV: content = pack.recvContent; break;
        }
        // Nothing is cached when the chosen content is null or the type is not 20, 21, 30 or 31;
        // login and update packs stop here.
        if (content == null) return;
        switch (pack.type)
        {
            case 20: group = content.group; break;
            case 21: group = content.group; break;
            case 30: group = WHISPER_GROUP; break;
            case 31: group = WHISPER_GROUP; break;
        }
        if (group == null) return;
        // loginData must already be set through LoginString when a cached send reaches this step.
        if (queueId == Q_SEND)
            pack.CacheSend2Recv(loginData.userInfo);
        KChannel<CBasePack> result;
        // A pack whose group has no channel is silently dropped.
        if (chDic.TryGetValue(group, out result))
        {
            result.Push(pack, queueId);
        }
    }

    protected override string DebugLogSend(byte[] data)
    {
        // Both debug readers use big-endian order: two ints, then a string.
        KByteStream stream = new KByteStream(data);
        stream.Endian = EndianConst.BIG;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(stream.ReadInt());
        builder.Append(" , ");
        builder.Append(stream.ReadInt());
        builder.Append(" , ");
        builder.Append(stream.ReadString());
        return builder.ToString();
    }

    protected override string DebugLogRecv(byte[] data, int index, int length)
    {
        KByteStream stream = new KByteStream(data);
        stream.Endian = EndianConst.BIG;
        stream.ReadSkip(index);
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(stream.ReadInt());
        builder.Append(" , ");
        builder.Append(stream.ReadInt());
        builder.Append(" , ");
        // The two 4-byte ints take 8 bytes, so a 20-byte frame leaves 12 bytes for the string.
        builder.Append(stream.ReadString(length - 8));
        return builder.ToString();
    }

    protected string _loginString;
    protected bool _loginStringChanged;
    public string LoginString
    {
        protected get { return _loginString; }
        set
        {
            // Null, empty and unchanged values are ignored, so the login cannot be cleared and an
            // identical string is not resent.
            if (_loginString != value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _loginStringChanged = true;
                    _loginString = value;
                    DecodeLoginStr(value);
                }
            }
        }
    }

    protected void DecodeLoginStr(string str)
    {
        loginData = JsonFx.Json.JsonReader.Deserialize<LoginData>(str);
        ReGenChDic(loginData.groups);
        KDebug.Log("DecodeLoginStr:{0}", loginData.ToJsonString());
    }

    protected void AutoUpdateLoginString()
    {
        if (_loginStringChanged && status == KSocketStatus.conneced)
        {
            // The flag is cleared before sending, so a send that does not go out is not retried
            // until the flag is set again.
            _loginStringChanged = false;
            KDebug.Log("..... Send Login/Update Info");
            if (!IsLogIn)
                SendLoginString();
            else
                SendInfoUpdate();
        }
    }

    public void SendGroupMsg(string msg, string groupId, bool cache = true)
    {
        CSendContent content = new CSendContent();
        content.msg = msg;
        content.group = groupId;
        Send(20, content, cache);
    }

    public void SendMsgToUser(string msg, string targetId, string targetName = null, bool cache = true)
    {
        CSendWhisperContent content = new CSendWhisperContent();
        content.msg = msg;
        content.targetId = targetId;
        content.targetName = targetName;
        Send(30, content, cache);
    }

    /// <summary>
    /// A null groupId reads the whisper channel, and a group without a channel returns null.
    /// </summary>
    public CBasePack PopMsg(string groupId = null)
    {
        if (groupId == null) groupId = WHISPER_GROUP;
        KChannel<CBasePack> result;
        if (chDic.TryGetValue(groupId, out result))
        {
            return result.Pop();
        }
        return null;
    }

    protected void SendLoginString()
    {
        Send(10, LoginString);
    }

    protected void SendInfoUpdate()
    {
        Send(15, LoginString);
    }

    protected void Send(int type, string content)
    {
        CBasePack pack = new CBasePack(content);
        pack.type = type;
        // This uses the caching overload's default, but login and update types select no group, so
        // they are never queued.
        Send(pack);
    }

    protected void Send(int type, CBaseContent content, bool cache)
    {
        CBasePack pack = new CBasePack(content);
        pack.type = type;
        Send(pack, cache);
    }

    protected void Send(CBasePack pack, bool cache = true)
    {
        // A second login attempt after success is dropped.
        if (IsLogIn && pack.type == 10)
            return;
        if (!IsConnected)
        {
            // When disconnected, the pack is discarded rather than held for later; the handler
            // only learns the socket is waiting.
            SendActionToHander("socket_status_changed", KSocketStatus.waiting);
            return;
        }
        if (cache)
            CachePack(pack, Q_SEND);
        base.Send(pack);
    }

    //#################### Ignore List ###############
    protected List<string> _ignoreUserList = new List<string>();
    public List<string> IgnoreUserList
    {
        get { return _ignoreUserList; }
        protected set { _ignoreUserList = value; }
    }
    public void AddIgnoreUser(List<string> list)
    {
        foreach (var uid in list)
        {
            AddIgnoreUser(uid);
        }
    }
    public void AddIgnoreUser(string uid)
    {
        // The Contains check stops duplicates, so RemoveIgnoreUser's single Remove clears the id.
        if (!IgnoreUserList.Contains(uid))
        {
            IgnoreUserList.Add(uid);
        }
    }
    public void RemoveIgnoreUser(string uid)
    {
        if (IgnoreUserList.Contains(uid))
        {
            IgnoreUserList.Remove(uid);
        }
    }
    public bool ContainIgnoreUser(string uid)
    {
        return IgnoreUserList.Contains(uid);
    }
    public void RemoveAllIgnore()
    {
        IgnoreUserList.Clear();
    }
}
