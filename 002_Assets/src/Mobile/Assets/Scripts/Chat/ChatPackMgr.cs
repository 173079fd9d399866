/*
 * Decodes chat packets in two steps from the byte stream. KPostInit sizes step 0 at 8 bytes;
 * DecodeHead reads the type and body length as two ints and sizes step 1 to that length;
 * DecodeContent copies the body into tmpBS and lets curPack parse it. The 8-byte head matches what
 * CBasePack.EncodeToSend writes before the body.
 */
using ValnoVia.Net;
using ValnoVia.Util;
using UnityEngine ;

public class ChatPackMgr : KBasePackMgr<CBasePack>
{
	private const int MAX_STEP = 2;
	protected KByteStream tmpBS = new KByteStream();
	public ChatPackMgr():base(MAX_STEP,CConst.SOCKET_ENDIAN , 10)
	{
		 
	}
	protected override void KPostInit ()
	{
		base.KPostInit ();
		
		//Prepare First Step
		pstatusMgr.SetStepSize(8, 0);
		
	}
	
	protected override int DecodePackWithStep (int step)
	{
		int tmpStep = 0;
		switch(step){
		case 0:
			tmpStep = DecodeHead();
			break;
		case 1:
			tmpStep = DecodeContent();
			break;
		}
		return tmpStep;
	}
	
	public override IKPack DecodeByte (byte[] buffer, int offset, int length)
	{
		return null;
	}

	public override byte[] EncodeToSend (IKCommand cmd){
		 return cmd.EncodeToSend();
	}
	
	protected int DecodeHead(){
		//Decode Head Only In MsgQueue Thread; no lock
		curPack.type = byteStream.ReadInt();
		int contentlen = byteStream.ReadInt();
		SetStepSize(contentlen,1);
		//byteStream waiting for the content
		return 1;
	}
	
	
	protected int DecodeContent(){
		int size = GetStepSize(-1);
		
		//Decode Content Only In MsgQueue Thread; no lock
		tmpBS.Reset();
		byteStream.ReadByteToStream(tmpBS,size);
		curPack.DecodeByte( tmpBS.BytesArray , 0 , tmpBS.ReadableSize);
		
		// Bytes left after the body are logged, not decoded.
		if(byteStream.ReadableSize >0){
			KDebug.LogError("Chat Pack Mgr ... remain:{0}",byteStream.ReadableSize);
		}
		return 1;
	}
	
}
