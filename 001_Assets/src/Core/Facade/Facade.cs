/*
 * Holds the app-wide singleton that owns the emitter, the managers and the API endpoint, and
 * drives the managers each frame through "OnUpdate". Initialize must run before the managers or
 * the network are used. It replaces the emitter, sets up NetEventsFactory, creates each manager
 * against the new emitter, and builds the endpoint.
 */
using UnityEngine;
using ZENLANIX.DS;
using ZENLANIX.Net;
using ZENLANIX.State;
using ZENLANIX.UI;

namespace ZENLANIX
{
    public class Facade : MonoBehaviour
    {
        private static Facade instance_;

        /// <summary>
        /// Created lazily on a GameObject that survives scene loads; a Facade placed any other way
        /// is not returned here.
        /// </summary>
        public static Facade Instance
        {
            get
            {
                if (instance_ == null)
                {
                    GameObject go = new GameObject("Facade");
                    DontDestroyOnLoad(go);
                    instance_ = go.AddComponent<Facade>();
                }
                return instance_;
            }
        }

        public EventEmitter emitter = new EventEmitter();
        public DataStoreManager dataStoreManager;
        public GameStateManager stateManager;
        public UIManager screensManager;
        public Scene.SceneManager sceneManager;
        public HttpEndPoint apiEndPoint;
        /// <summary>
        /// When true, PreFetch adds the data store versions to each request as "dsVersion".
        /// </summary>
        public bool SendDSVersion;

        public void Initialize(FacadeConfig config)
        {
            // Handlers registered on the earlier emitter are no longer reached after this; the
            // managers created below attach to the new one.
            emitter = new EventEmitter();
            NetEventsFactory.Initialize(config.netConfig);

            dataStoreManager = new DataStoreManager();
            dataStoreManager.Initialize(this, config);
            stateManager = new GameStateManager();
            stateManager.Initialize(this, config);
            screensManager = new UIManager();
            screensManager.Initialize(this, config);
            sceneManager = new Scene.SceneManager();
            sceneManager.Initialize(this, config);

            // The endpoint created here is always the WWW one.
            CreateNet(config.serverUrl, true);
        }

        public void CreateNet(string url, bool useWWW)
        {
            if (useWWW)
                apiEndPoint = new WWWEndPoint(url, new EndPointOptions());
            else
                apiEndPoint = new SocketEndPoint(url, new EndPointOptions());
        }

        public Request GetRequest(string id)
        {
            return NetEventsFactory.CreateRequest(id);
        }

        public void SendRequest(Request req, Action<Response> callback = null)
        {
            // A null request is ignored; otherwise apiEndPoint must already exist from Initialize
            // or CreateNet.
            if (req != null)
                apiEndPoint.Service(req, callback);
        }

        void Update()
        {
            // This per-frame event is what runs every Manager.Update.
            emitter.Emit("OnUpdate");
        }
    }
}
