/*
 * Runs a TCP client whose blocking receive loop lives on a background thread, while all event
 * delivery happens on Unity's main thread. The receive thread feeds raw bytes to a KPackMgr and
 * records status changes and exceptions in queues. KSocketBehaviour calls LoopUpdate every frame,
 * which drains those queues, pops up to PackCountPerFrame packets and forwards everything to the
 * handler as actions. LoopHalfSecond counts down a delayed connect every half second. Sending
 * writes either directly on the caller's thread or through a queue drained by a separate send
 * thread, and a failure on either worker thread is handed back to the main thread for Close.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using ValnoVia.Core;
using ValnoVia.Util;
using UnityEngine;
using System.Collections.Generic;


namespace ValnoVia.Net
{
    /// <summary>
    /// Callbacks driven by KSocketBehaviour: LoopUpdate once per frame and LoopHalfSecond every
    /// half second.
    /// </summary>
    public interface ISocketHandler : IKBaseHandler
    {
        void LoopUpdate();
        void LoopHalfSecond();
    }

    public class KSocket<T> : KBaseActionHandelr , ISocketHandler where T : IKPack
    {
        /// <summary>
        /// Terminator appended by Send(string).
        /// </summary>
        public const string EOM = "\r\n";
        /// <summary>
        /// Sleep budget for each pass of the send loop in T_ThreadSend.
        /// </summary>
        public const int SEND_TIME_SLICE = 25; // mill second;

        protected TcpClient client;
        protected byte[] buffer;
        protected Thread thread;
        protected NetworkStream netStream;
        protected KSocketStatus _status;
		protected KForWardStatus _fstatus;
		
		protected bool _isForwarding;
        protected KPackMgr<T> _packMgr;

        /// <summary>
        /// Set on a worker thread by NoMainClose; LoopUpdate sees it and calls Close on the main
        /// thread.
        /// </summary>
        protected bool flagThreadClose;
        /// <summary>
        /// The receive thread sets flagResetPeer after every read, and CheckPeer on the main thread
        /// turns it into this timestamp for the keep-alive timer.
        /// </summary>
        protected float lastActiveTime;
        protected bool flagResetPeer;
        /// <summary>
        /// Seconds left before a delayed connect; LoopHalfSecond takes 0.5 off on each tick.
        /// </summary>
        protected float delayConnectTime;

        private bool _useDelayConnect;

        /// <summary>
        /// Exceptions from the receive thread wait here for HandlePack; status changes wait in
        /// statusQueue under _lock_status.
        /// </summary>
        protected Queue<Exception> exceptions;
        protected Queue<KSocketStatus> statusQueue;
        protected object _lock_exception;
        protected object _lock_status;
        #region debug*****
        public bool DEBUG = false;
        #endregion *****

        public int PackCountPerFrame = 10;
		
		/// <summary>
		/// The receive time out. if read nothing in required time
		/// we catch a time out exception.
		/// </summary>
        public int ReceiveTimeOut = 900;
        /// <summary>
        /// Seconds, like ReceiveTimeOut; both are converted to milliseconds for TcpClient in
        /// _ConnectToServer.
        /// </summary>
        public int SendTimeOut = 10; // second
        /// <summary>
        /// Receive buffer size; the buffer is allocated on the first connect and kept, so later
        /// changes do not resize it.
        /// </summary>
        public int BufferSize = 1024;

		/// <summary>
		/// The current EP.
		/// </summary>
        protected KSEndPoint curEP;
		/// <summary>
		/// sync by default,or use async send
		/// </summary>
        public bool UseSyncSend = true;

        /// <summary>
        /// The send thread and its queue are used only when UseSyncSend is false; _lock_ guards the
        /// queue.
        /// </summary>
        protected Thread t_send;
        protected Queue<SendQueueData> sendQueue;
        private object _lock_;
		/// <summary>
		/// Initializes a new instance of the <see cref="ValnoVia.Net.KSocket`1"/> class.
		/// default socket config. if you didn't config it ahead,
		/// it will disconnted with server in default time because of default writeTimeOut and readTimeOut
		/// </summary>
        public KSocket()
        {
            sendQueue = new Queue<SendQueueData>();
            _lock_ = new object();
			
			_status = KSocketStatus.Disconnected;
            exceptions = new Queue<Exception>();
            statusQueue = new Queue<KSocketStatus>();

            _lock_exception = new object();
            _lock_status = new object();
            
			PackCountPerFrame = 10;
            ReceiveTimeOut = 900;
            SendTimeOut = 10;
            BufferSize = 1024;
            curEP = new KSEndPoint();

            UseSyncSend = true;
        }

        /// <summary>
        /// Set by a delayed Connect and cleared when that connect fires or is cancelled.
        /// </summary>
        protected bool useDelayConnect
        {
            get { return _useDelayConnect; }
            set{
                _useDelayConnect = value; 
                if (!_useDelayConnect)
                {
                    KDebug.Log("~~~~ DEBUG HERE userdelayConnect false ");
                }
            }
        }

		#region network config
		/// <summary>
		/// Setting host or port re-runs KSEndPoint.Set with the other value kept, so validity is
		/// recomputed.
		/// </summary>
		public string host
        {
            get { return curEP.server; }
            set { curEP.Set(value, curEP.port); }
        }

        public int port
        {
            get { return curEP.port; }
            set { curEP.Set(curEP.server, value); }
        }
		#endregion

		#region handle package 
		public KPackMgr<T> packMgr
            {
                get { return _packMgr; }
                set { _packMgr = value; }
            }
		#endregion

        public bool IsConnected
        {
            get { return status == KSocketStatus.Connected; }
        }
        
        public void CancelDelayConnect()
        {
            KDebug.Log("~~~~~~~  Cancel Delay Connect");
            useDelayConnect = false;
		}
		
		/// <summary>
		/// delayTime == -1 may cancel reconnect.
		/// if call delaty Send.then does not 
		/// receive any return with 900s async.
		/// the delayTime mush be less than 900..
		/// </summary>
		public void Connect(float delayTime = -1){
            if (host == null || port <= 0) { KDebug.LogError(" host ,port invalid!"); return; }

            // A countdown still above 0.5 s keeps the smaller of the old and new delays, e.g. 5 s
            // left and a new 3 s gives 3 s; otherwise the new delay replaces it.
            if (delayConnectTime>0.5f){
                delayConnectTime = Mathf.Min(delayConnectTime, delayTime);
            }else{
                delayConnectTime = delayTime;
            }
			// A negative delay connects at once; otherwise the WaitingConnect status hooks the
			// socket into KSocketBehaviour, and LoopHalfSecond connects when the countdown ends.
			if(delayTime < 0){
				_ConnectToServer();
			}else{
                useDelayConnect = true;
                status = KSocketStatus.WaitingConnect;
                
			}
            KDebug.Log("~~~~ Connect .... delay :{0}  time:{1}",useDelayConnect,delayConnectTime);
        }

        public KSocketStatus LastCloseReason { get; protected set; }
        
        
        public KSocketStatus status
        {
            get { return _status; }
			protected set{
				
				// Only real changes act. WaitingConnect and Connecting register the socket with
				// KSocketBehaviour so its loops run, and the forwarding flags advance. Every
				// change is queued under _lock_status for the main thread, because this setter
				// also runs on the receive thread.
				if(_status != value){
					_status = value;
                    switch (_status)
                    {
                        case KSocketStatus.WaitingConnect:
                            //hook KSocketBehaviour
                            HookBehaviour(true);
                            break;
                        case KSocketStatus.Connecting://just flag forwarding
                            HookBehaviour(true);
                            if (IsForwarding)
                            {
                                ForWardStatus = KForWardStatus.BeginForward;
                            }
                            break;
                        case KSocketStatus.Disconnected:
                            break;
                        case KSocketStatus.Connected:
                            if (IsForwarding)
                            {
                                ForWardStatus = KForWardStatus.EndForward;
                                IsForwarding = false;
                            }
                            break;
                        default:
                            break;
                    }
                    KDebug.Log("KSocket Push Status:{0}", value);
                    lock (_lock_status)
                    {
                        statusQueue.Enqueue(_status);
                    }
				}
            }
        }
		
		//Forward {BeginForward,Forwarding,EntForWord}
		public KForWardStatus ForWardStatus{
			get {return _fstatus;}
			protected set {_fstatus = value;}
		}
		
		public bool IsForwarding{
			get { return _isForwarding;}
			protected set {_isForwarding = value;}
		}
		
		/// <summary>
		/// Forwarding is bool.
		/// if true we should connect to the same host and port.
		/// and forward the oldpackage to another itplace;
		/// </summary>
		/// <param name="host">Host.</param>
		/// <param name="port">Port.</param>
		public void Connect(string host, int port,float delay = -1,bool forward = false)
		{
			// With forward set, reaching Connecting marks BeginForward, and reaching Connected
			// marks EndForward and clears IsForwarding.
			if(forward){
				_fstatus = KForWardStatus.WillForward;
			}else{
				_fstatus = KForWardStatus.None;
			}
			
			// An open connection is closed first, so the new host and port apply to a fresh
			// client.
			if (IsConnected)
            {
                Close();
			}
			
			IsForwarding = forward;
			
            this.host = host;
            this.port = port;
			Connect(delay);
        }

        /// <summary>
        /// OutSide Call for Close Connected
        /// </summary>
        public void Close()
        {
            Close(false);
        }

        /// <summary>
        /// if clear , clear queue of pack/status/exception
        /// </summary>
        /// <param name="clear"></param>
        public void Close(bool clear)
        {
            // Returns early when no client exists, so repeated Close calls do nothing.
            if (client == null) return;

            // Drops statuses, exceptions and packets not yet handled on the main thread; packMgr
            // must be set when clear is true.
            if (clear)
            {
                statusQueue.Clear();
                exceptions.Clear();
                packMgr.ClearPack();
            }

            try
            {
                client.Close();
                if (thread != null) // not || because one is  null!
                {
                    //Thread.CurrentThread() current is the Net thread
                    thread.Abort();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                netStream = null;
                client = null;

                // Runs even when closing throws, so status becomes Disconnected, and the change is
                // queued if it was not already.
                status = KSocketStatus.Disconnected;
            }

            SocketClosed();
        }

        #region Dummy Method by subclazz

        /// <summary>
        /// SocketClosed runs after every Close that had a client; SocketConnectted runs on the main
        /// thread when the Connected status is dequeued.
        /// </summary>
        protected virtual void SocketClosed()
        {
        }

        protected virtual void SocketConnectted()
        {
        }
        #endregion
        

        #region Func Send
        /// <summary>
        /// CRLF is appended before UTF-8 encoding.
        /// </summary>
        public void Send(string data)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data + EOM);
            Send(bytes);
        }
        
		public void Send(IKCommand cmd)
		{
			// The pack manager gets the first chance to encode; a null result falls back to the
			// command's own EncodeToSend.
			byte[] data = packMgr.EncodeToSend(cmd);
			if(data == null){
				data = cmd.EncodeToSend();
			}
			Send(data);
		}

		public virtual void Send(byte[] data)
        {
			
            try
            {
            	#region old netstream send 
            	// Sending is skipped without notice unless the socket is connected and the data is
            	// non-empty; any exception is reported to the handler and closes the socket.
            	if(IsConnected && data != null && data.Length > 0)
            	{
					if(this.UseSyncSend){
            			SyncSend(data);
            		}else{
            			AsyncSend(data);
            		}
            	}
				#endregion
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Close();
            }
        }
        
        virtual protected string DebugLogSend(byte[] data){
        	string str = KUtil.Hex2Str(data);
        	return str;
        }

        virtual protected string DebugLogRecv(byte[] data,int index,int length)
        {
            return KUtil.Hex2Str(data, index, length);
        }

        /// <summary>
        /// Writes and flushes on the calling thread, blocking up to SendTimeOut; on the async path
        /// this runs on the send thread.
        /// </summary>
        protected void SyncSend(byte[] data)
        {
            if (netStream.CanWrite)
            {
                if (DEBUG)
                {
                    string str = DebugLogSend(data);
                    KDebug.Log("~~~~~~~Socket Send to {0}:{1} data:{2}", host, port, str);
                }

                //Send
                netStream.Write(data, 0, data.Length);

                netStream.Flush();

            }
            else
            {
                KDebug.Log("~~~~~Socket Send : failed");
                Close();
            }
        }

        #endregion *****

        #region thread Callback Loop
        /// <summary>
        /// time to do reconnect
        /// </summary>
        virtual public void LoopHalfSecond(){
			// The countdown keeps falling until it drops below -0.1 and then stops. The connect
			// fires only when it reaches 0 while useDelayConnect holds and the socket is
			// Disconnected or WaitingConnect; e.g. a delay of 1.0 fires on the second tick.
			if(delayConnectTime >= -0.1f){
				delayConnectTime -= 0.5f;
				if(useDelayConnect && delayConnectTime <= 0){
					if(status == KSocketStatus.Disconnected||status == KSocketStatus.WaitingConnect){
						KDebug.Log("Reconnectiong ..."+useDelayConnect);
						useDelayConnect = false;
						_ConnectToServer();
                    }else {
                    }
				}
			}
            
		}
        
        virtual public void LoopUpdate()
        {
            HandlePack();
        }

        protected void HandlePack()
        {
            // Order per frame: exceptions, then status changes, then at most PackCountPerFrame
            // packets, then any pending close from a worker thread, then the keep-alive check.
            while (exceptions.Count > 0)
            {
                HandleException(exceptions.Dequeue());
            }

            lock (_lock_status)
            {
                while (statusQueue.Count > 0)
                {
                    KSocketStatus st = statusQueue.Dequeue();
                    switch (st)
                    {
                        // Connecting and Connected stamp the start time; Disconnected stores how
                        // long the link lasted since that stamp, readable through LastKeptTime.
                        case KSocketStatus.Connecting:
                            _connectTime = UnityEngine.Time.realtimeSinceStartup;
                            break;
                        case KSocketStatus.Disconnected:
                            _lastKeepTime = UnityEngine.Time.realtimeSinceStartup - _connectTime;
                            break;
                        case KSocketStatus.Connected:
                            _connectTime = UnityEngine.Time.realtimeSinceStartup;
                            SocketConnectted();
                            break;
                        default:
                            break;
                    }
                    KDebug.Log("KSocket Pop Statues:{0}", st);
                    SendActionToHander(KNetConst.AC_SOCKET_STATUS_CHANGED, st);
                }
            }
			
			
			try {
				int count = 0;
				while(count < PackCountPerFrame){
					T pack = packMgr.PopPack();
					
					// A null from PopPack means the queue is empty and ends the batch.
					if(pack != null){
	                    ProcessPack(pack);
	                }else{
                        break;
					}
					
					//avg pack deal time 5ms
					count ++;
				}
			}catch(Exception e){
				HandleException(e);
			}
			
            // Close runs here on the main thread, because NoMainClose on a worker thread only sets
            // this flag.
            if (flagThreadClose)
            {
                flagThreadClose = false;
                Close();
            }

            if (!IsConnected) return;

            
            CheckPeer();
        }

        /// <summary>
        /// PEER
        /// </summary>
        protected void T_ResetPeer()
        {
            flagResetPeer = true;
        }
        /// <summary>
        /// If data arrived since the last frame, restarts the idle timer; otherwise calls SendPeer
        /// once idle time passes 80% of ReceiveTimeOut, e.g. 720 s of 900, before the receive
        /// timeout would end the read.
        /// </summary>
        protected void CheckPeer()
        {
            if (flagResetPeer)
            {
                lastActiveTime = UnityEngine.Time.realtimeSinceStartup;
                flagResetPeer = false;
                return;
            }

            if ((UnityEngine.Time.realtimeSinceStartup - lastActiveTime) > ((float)ReceiveTimeOut * 0.8f))
            {
                lastActiveTime = UnityEngine.Time.realtimeSinceStartup;
                SendPeer();
            }
        }

        /// <summary>
        /// Keep-alive hook called by CheckPeer; empty here.
        /// </summary>
        protected virtual void SendPeer()
        {
        }

        /// <summary>
        /// Called from worker threads: sets Disconnecting and leaves the actual Close to the next
        /// LoopUpdate.
        /// </summary>
        protected void NoMainClose()
        {
            flagThreadClose = true;
            status = KSocketStatus.Disconnecting;
        }
        #endregion

        // invoke this when you recv a decoded package
        protected virtual void ProcessPack(T pack)
        {
            SendActionToHander(KNetConst.AC_SOCKET_PACKAGE_RECEIVED, pack);
        }

        protected void _ConnectToServer()
        {
            //Prepare before any thread
			KSocketBehaviour.InitBehaviour();
			
            // Only starts from Disconnected or WaitingConnect, so a connect already under way is
            // not started twice.
            if (status != KSocketStatus.Disconnected && status != KSocketStatus.WaitingConnect)
            {
            	KDebug.Log("~~ isConnect or Waiting Connect ");
            	return;
            }

            try
            {
				KDebug.Log("Connect to {0}:{1}  forward:{2}",host,port,IsForwarding);
                status = KSocketStatus.Connecting;
                client = new TcpClient();
               	
               	// TcpClient timeouts are in milliseconds, while these fields are in seconds.
               	client.ReceiveTimeout = (ReceiveTimeOut*1000);
                client.SendTimeout = (SendTimeOut*1000);
               	if(buffer == null){
               		buffer = new byte[BufferSize];
               	}
                // The blocking connect happens on the new thread, not here.
                thread = new Thread(T_ThreadRun);
                thread.Start();
            }
            catch (Exception e)
            {
                HandleException(e);
                Close();
            }
        }

        protected void T_ThreadRun()
        {
            try
            {
                // ServerDown remains the close reason if Connect throws; it becomes None once the
                // connection is up.
                LastCloseReason = KSocketStatus.ServerDown;
                client.Connect(host, port);
                netStream = client.GetStream();

                status = KSocketStatus.Connected;
                LastCloseReason = KSocketStatus.None;	
                int bytesRead = 0;

                do
                {
                	System.Array.Clear(buffer,0,BufferSize);//Reset before read
                	
                    // Blocks until data arrives, the receive timeout throws, or the peer closes; a
                    // return of 0 ends the loop.
                    bytesRead = netStream.Read(buffer,0,BufferSize);

                    if (DEBUG)
                    {
                        KDebug.Log("Socket Rec:" + bytesRead + "Bytes : " + DebugLogRecv(buffer,0,bytesRead));
                    }
					
					#region alert read 0 bytes
					//The stream is a blocking interface, 
					//the only thing that causes the Read method to return without any data is a closed connection.
					#endregion
					
                    if (bytesRead > 0)
                    {
                        // Parsing runs on this thread, and KPackMgr queues finished packets under
                        // its lock for the main thread.
                        packMgr.PackBuffer(buffer, 0, bytesRead);
                    }
                    // Marks activity after every read, including the final 0-byte one.
                    T_ResetPeer();
                } while (bytesRead > 0 && netStream != null);// could use a flag for thread closed

            }catch(Exception e){
                exceptions.Enqueue(e);
			}
            // Reached after both a normal end and an exception; it hands the close to the main
            // thread.
            NoMainClose();
            thread = null;
        }
        
        protected void HandleException(Exception ex)
        {
            SendActionToHander(KNetConst.AC_SOCKET_EXCEPTION, ex);
        }
        
        /// <summary>
        /// Creates the behaviour on first use, then adds this socket to its update list or removes
        /// it.
        /// </summary>
        protected void HookBehaviour(bool hook)
		{
            KDebug.Log("HookBehaviour :{0}",hook);
			KSocketBehaviour.InitBehaviour();
			KSocketBehaviour.getInstance().ManageISocket(this,hook);
        }

        #region Test Async Send
        //just Test if we can make SendMethod  async
        protected void AsyncSend(byte[] data)
        {
            // Starts the send thread if none is running, then queues the data for a later pass of
            // that thread.
            CheckSendThread();
            lock (_lock_)
            {
                sendQueue.Enqueue(new SendQueueData(data));
            }
        }

        protected void CheckSendThread()
        {
            if (t_send == null || t_send.IsAlive == false)
            {
                t_send = new Thread(T_ThreadSend);
                t_send.Start();
            }
        }

        protected long t_send_begin;
        protected long t_send_sleep;
        protected SendQueueData sd;
        /// <summary>
        /// Loops without end, taking at most one queued item per pass and sending it; any
        /// exception, including one from SyncSend, leaves the loop and hands the close to the main
        /// thread.
        /// </summary>
        protected void T_ThreadSend()
        {
            try
            {
                while (true)
                {
                    t_send_begin = System.DateTime.Now.Ticks;

                    lock (_lock_)
                    {
                        if (sendQueue.Count == 0)
                        {
                            sd = null;
                        }
                        else
                        {
                            sd = sendQueue.Dequeue();
                        }
                    }
                    if (sd != null)
                        SyncSend(sd.data);


                    // The sleep is the slice minus the time this pass took, and it is skipped when
                    // the pass ran longer.
                    t_send_sleep = SEND_TIME_SLICE - System.DateTime.Now.Ticks + t_send_begin;
                    if (t_send_sleep > 0)
                    {
                        Thread.Sleep((int)t_send_sleep);
                    }
                }
            }
            catch (Exception)
            {
				NoMainClose();
            }
            t_send = null;
        }
        #endregion ***

        /// <summary>
        /// Time of the last Connecting or Connected status as seen by the main loop.
        /// </summary>
        float _connectTime;
        float _lastKeepTime; //最后一次连接服务器的持续时间,表明网络状态

        public float LastKeptTime
        {
            get { return _lastKeepTime; }
        }
    }

    #region Helper class for KSocketBehavior to hand Cycle
    /// <summary>
    /// KSocketBehavior:
    /// Manage SocketHandler at Update per frame,
    /// Will manage all KSocket Listener in single thread.
    /// </summary>
    class KSocketBehaviour : MonoBehaviour
    {
        const string NAME = "ValnoVia_SOCKET_BEHAVIOUR";

        /// <summary>
        /// Single shared instance, created by InitBehaviour on a new GameObject.
        /// </summary>
        static KSocketBehaviour _instance = null;

        //init
        public static void InitBehaviour()
        {
            // Unity objects must be created on the main thread, and _ConnectToServer calls this
            // before its thread starts.
            if (_instance == null)
            {
                GameObject go = new GameObject(NAME);
                _instance = go.AddComponent<KSocketBehaviour>();
            }
        }

        public static KSocketBehaviour getInstance()
        {
            return _instance;
        }

		// Use this for initialization
        void Start()
        {
			// Survives scene loads, and calls DoInvoke every 0.5 s after a 0.5 s start delay.
			DontDestroyOnLoad(this);
			InvokeRepeating("DoInvoke",0.5f,0.5f);
        }

        void OnEanble()
        {
        }

        void OnDisable()
        {
        }

        void OnDestory()
        {
        }
		
        // Update is called once per frame
        void Update()
        {
            DoLoop();
        }

        /// <summary>
        /// Handlers driven by the loops; every access locks the list, so ManageISocket from another
        /// thread cannot change it during a loop.
        /// </summary>
        protected List<ISocketHandler> list = new List<ISocketHandler>();
        int lidx;
        int hidx;
        protected void AddISocket(ISocketHandler socket)
        {
            if (!list.Contains(socket))
            {
                list.Add(socket);
            }
        }

        protected void RemoveISocket(ISocketHandler socket)
        {
            if (list.Contains(socket))
            {
                list.Remove(socket);
            }
        }

        /// <summary>
        /// Calls LoopUpdate on each registered handler in order while holding the list lock; C#
        /// locks are re-entrant, so a handler may hook or unhook on this same thread.
        /// </summary>
        protected void DoLoop()
        {
            //we must lock , for handle exception need remove a at etc
            lock (list)
            {
                for (lidx = 0; lidx < list.Count; )
                {
                    list[lidx].LoopUpdate();
                    lidx ++;
                }
            }
        }
        protected void DoInvoke()
        {
            lock (list)
            {
                for (lidx = 0; lidx < list.Count; )
                {
                    list[lidx].LoopHalfSecond();
					lidx ++;
                }
            }
        }

        /// <summary>
        /// Adding an already registered socket is ignored, and removing an absent one does nothing.
        /// </summary>
        public void ManageISocket(ISocketHandler socket,bool hook)
        {
            lock (list)
            {
                if (hook)
                {
                    AddISocket(socket);
                }
                else
                {
                    RemoveISocket(socket);
                }
            }
        }
    }
    #endregion

    #region Helper class to AsyncSend
    /// <summary>
    /// Wraps one outgoing buffer for the send queue; the array reference is stored, not copied.
    /// </summary>
    public class SendQueueData
    {
        public byte[] data;
        public SendQueueData(byte[] data)
        {
            this.data = data;
        }
    }
    #endregion
}
