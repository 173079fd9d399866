/*
 * Test screen for the chat socket plus the chat wire types. ChatUI builds a LoginData JSON for the
 * socket, wires buttons to connect, send a group or whisper message and close, then polls the W_1
 * and A_1 queues every 0.25 s into a label below the test area. CBasePack frames outgoing content
 * as type, length and UTF-8 JSON, and parses incoming JSON into RecvContent; the content classes
 * define that JSON.
 */
using System;
using System.Collections.Generic;
using ValnoVia.Core;
using ValnoVia.Net;
using ValnoVia.Util;
using UnityEngine;





public class ChatUI : BaseTest,IActionHandler 
{
	
	public string UID = string.Empty;
	public string UName = string.Empty;
	public string TUID = string.Empty;
	private int msgCount ;
	private ChatSocket socket;
	protected string dMsg = string.Empty;
	protected Rect dRect = default(Rect);
	
   
	protected override void InitBtnDic( ){
		this.btnDic = new Dictionary<string, Func_Ptr>(){
			{"Connect",T_Connect},
			{"T_Send1",T_SendGroup},
			{"T_Send2",T_SendWhisper},
			{"T_Close",T_Close}
		};
	}
	
	protected override void InitPostStart()
	{
		base.InitPostStart();
		
		var loginO = new LoginData();
		loginO.userInfo = new CUserInfo();
		loginO.token =  "...token...";
		// These group names must match the ones polled in LoopReadMsg.
		loginO.groups = "W_1,A_1";
		loginO.userInfo.avatar = "..avatar..";
		loginO.userInfo.userId = UID;
		loginO.userInfo.userName = UName;
		socket = new ChatSocket();
		socket.LoginString = JsonFx.Json.JsonWriter.Serialize(loginO);
		socket.host="10.80.130.43";
		socket.port =	8090;
		socket.DEBUG=true;
		
		socket.handler= this;
	
		
		dRect.x = RealRect.x;
		dRect.width =  RealRect.width ;
		dRect.height = 60;
		dRect.y = RealRect.y + RealRect.height ;
		 
		InvokeRepeating("LoopReadMsg",0.5f, 0.25f);
	}

	
	
	
	protected void OnPostGUI(){
		if(dMsg != null){
			GUI.Label(dRect,dMsg);
		}
	}
	
	
	
	void T_Connect(){
		socket.Connect();
	}
	void T_SendGroup(){
		var tmp="Group Message:"+System.DateTime.Now.ToLongTimeString();
		socket.SendGroupMsg(tmp,"W_1");
	}
	void T_SendWhisper(){
		var tmp="Whisper Message:"+System.DateTime.Now.ToLongTimeString();
		socket.SendMsgToUser(tmp,TUID);
	}
	
	void T_Close(){
		socket.Close();
	}
	
	/// <summary>
	/// A W_1 message replaces the shown text and an A_1 message is appended; with only an A_1
	/// message, it is appended to whatever text was there before.
	/// </summary>
	void LoopReadMsg(){//in MainThread
		var cbp = socket.PopMsg("W_1");
		if(cbp != null){
			dMsg = cbp.recvContent.ToJsonString();
		}
		cbp = socket.PopMsg("A_1");
		if(cbp != null){
			dMsg = dMsg +  "\n" + cbp.recvContent.ToJsonString();
		}
	}
	
	
	//handle action in Main Thread, can call unity3D object directly( MonoBehaviour)
	public void handleAction(string type , object data, object sender){
		KDebug.Log(" handle Action type:{0}  data:{1}",type,data);
		switch(type){
		case ChatSocket.Action_Auth:
			HandleStatus((KSocketStatus)data);
			break;
		case CConst.Action.AC_GROUPS:
			
			break;

		}
	}
	
	protected void HandleStatus(KSocketStatus status){
		switch(status){
		case KSocketStatus.AUTH_SUCCESS:
			
			break;
		case KSocketStatus.CONNECT_S:
			break;
		}
	}
}


public class CConst{
	 
	public const Endian SOCKET_ENDIAN = Endian.BIG_ENDIAN;
	public class CType{
		public const int LOGIN = 10;
		public const int LOGIN_F = 11;
		
		public const int UPDATE_INFO = 15;
		public const int UPDATE_INFO_F = 16; 
		public const int MSG_GLOBAL = 20;
		public const int MSG_GLOBAL_F = 21;
		
		public const int MSG_WHISPER = 30;
		public const int MSG_WHISPER_F = 31; 
	}
	public class Action{
		public const string AC_GROUPS = "ac_groups";
	}
	
}
public class CBasePack : IKCommand,IKPack {
	public int type;
	protected int length;
	public CBaseContent content;
	public RecvContent recvContent;
	protected string contentString;
	
	public CBasePack(){
	}
	public CBasePack(string contentString){
		this.contentString = contentString;
	}
	public CBasePack(CBaseContent content){
		this.content = content;
	}
	
	/// <summary>
	/// Frame layout: type, body length, then the UTF-8 body. contentString wins over content and is
	/// kept after the first call, so later changes to content are not sent. A body of "hi" gives 2
	/// bytes and totalLength 10.
	/// </summary>
	public byte[] EncodeToSend(){
		if( contentString == null){
			contentString = content.ToJsonString();
		}
		var dataArray = System.Text.Encoding.UTF8.GetBytes(contentString) ;
		int totalLength = 8 + dataArray.Length ;
		var bs = new KByteStream(totalLength);
		bs.Endian	=	CConst.SOCKET_ENDIAN; 
		bs.Write(type);
		bs.Write(dataArray.Length);
		bs.Write(dataArray,0,-1);
		
		KDebug.Log("EncodeToSend:{0}",totalLength); 
		return bs.BytesArray;
	}
	
	/// <summary>
	/// Reads length bytes from offset as UTF-8 JSON into recvContent.
	/// </summary>
	public void DecodeByte(byte[] buffer,int offset,int length){
		var conStr = System.Text.Encoding.UTF8.GetString(buffer,offset,length);
		this.recvContent = JsonFx.Json.JsonReader.Deserialize<RecvContent>(conStr);

		KDebug.Log("....Decode Recv offset:{0},length:{1}",offset,length);
	}
	
	///因为基本上 socket 的酒会发回消息 , 所以发送也要加入消息队列 , 方便查询
	public void CacheSend2Recv(CUserInfo info){
		recvContent = new RecvContent();
		recvContent.userInfo = info;
		recvContent.msg = content.msg;
		recvContent.group = content.group;
		recvContent.ts = KUtil.getUTCTime();
	}
	
	 
}
	
	public class CBase{
		public virtual string ToJsonString(){
			return JsonFx.Json.JsonWriter.Serialize(this);
		}
	}
	
	

public class CBaseContent : CBase{
	public string msg;
	public string group;
	public long ts;
}
	
public class CSendContent : CBaseContent{
		protected Dictionary<string,string> dic = new Dictionary<string,string>();
		
		
		
		/// <summary>
		/// A null value removes the key if present and is ignored otherwise; any other value
		/// overwrites.
		/// </summary>
		public void Add(string key,string value){
			if(value == null && dic.ContainsKey(key)){
				dic.Remove(key);//reset;
			}else if(value != null){
				dic[key] = value;
			}
		}
		
		/// <summary>
		/// Serializes dic, not the fields, so ts is not sent. msg is written even when null, group
		/// only when set, and both stay in dic after the call. With targetId u2, msg hi and group
		/// W_1, the JSON has keys targetId, msg and group.
		/// </summary>
		public override string ToJsonString (){
			dic["msg"] = msg;
			if(group != null){
				dic["group"] = group;
			}
			return JsonFx.Json.JsonWriter.Serialize(dic);
		} 
	}
	
	public class CSendWhisperContent : CSendContent{
		/// <summary>
		/// Write-only; each value reaches the JSON through Add, so null clears it.
		/// </summary>
		public string targetId{
			set{
				Add("targetId",value);
			}
		}
		public string targetName{
			set{
				Add("targetName",value);
			}
		}
	}
	
	public class RecvContent: CBaseContent{
		public  CUserInfo userInfo;
		 
	}
	
	public class CUserInfo{
		public string userId;
		public string userName;
		public string avatar;//头像地址
	}
	
	public class CUpdateUserData : CBase{

		public string groups;//group name list , split with "," ;
		public CUserInfo userInfo;
	}
	public class LoginData : CUpdateUserData{
		public string token;
	}
