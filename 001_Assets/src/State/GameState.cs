/*
 * Base class for game states, giving each one a lifecycle and helpers that reach the shared
 * managers through Facade.Instance. The state manager calls Enter, Leave, Pause and Continue,
 * which update the shown flag and call the virtual hooks that subclasses override. Screens made
 * with CreateScreen and scenes loaded with LoadScene are recorded, so the manager can hide and
 * show them as other states cover and uncover this one. Event handles collected in handles_ are
 * cleared on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using ZENLANIX.UI;
using ZENLANIX.Net;
using FC.DS;
using ZENLANIX.Scene;

namespace ZENLANIX.State
{
    public abstract class GameState : IDisposable
    {
        /// <summary>
        /// True after Enter, Continue or ShowScreensCreated, and false after Leave or
        /// HideScreensCreated.
        /// </summary>
        private bool misShow;
        /// <summary>
        /// Event subscriptions owned by the state; Dispose clears each one.
        /// </summary>
        protected List<EventEmitter.Handle> handles_ = new List<EventEmitter.Handle>();
        /// <summary>
        /// Screens recorded by CreateScreen; Leave empties this list without removing the screens
        /// themselves.
        /// </summary>
        private List<UIScreen> screensCreated_ = new List<UIScreen>();
        /// <summary>
        /// Scene ids recorded by LoadScene and dropped by UnloadScene; unlike screens, they survive
        /// Leave.
        /// </summary>
        private List<string> scenesCreated_ = new List<string>();

    	/// <summary>
    	/// Static states cannot be pushed or gone to; they are entered and left only through
    	/// ActiveState and DisableState.
    	/// </summary>
    	public virtual bool IsStatic { get { return false; } }
        /// <summary>
        /// When true, pushing this state hides every state below it, and the resume walk in
        /// PopState stops after this state.
        /// </summary>
        public virtual bool HidePrevious { get { return true; } }

        public bool isShow { get { return misShow; } }
        public abstract string id { get; }

        public virtual void Initialize() { }

        /// <summary>
        /// isShow is already true while OnEnter runs, and OnShow follows OnEnter.
        /// </summary>
        public void Enter(object data = null)
        {
            Debug.Log("Enter State: " + id);
            misShow = true;
            OnEnter(data);
            OnShow();
        }

        public void Leave()
        {
            Debug.Log("Leave State: " + id);
            misShow = false;
            // Screens are only forgotten here, not removed. To remove them as well,
            // ClearScreensCreated must run before Leave, since it walks this list.
            OnLeave();
            screensCreated_.Clear();
        }

        public void Pause()
        {
            Debug.Log("Pause State: " + id);
            OnPaused();
        }

        /// <summary>
        /// Screens and scenes are shown again before OnContinued runs with the id of the popped
        /// state, and OnShow runs last.
        /// </summary>
        public void Continue(string prevID)
        {
            Debug.Log("Continue State: " + id);
            ShowScreensCreated();
            misShow = true;
            OnContinued(prevID);
            OnShow();
        }

        protected virtual void OnEnter(object data = null) { }
        protected virtual void OnLeave() { }
        protected virtual void OnPaused() { }
        protected virtual void OnContinued(string prevID) { }
        protected virtual void OnShow() { }
        public virtual void OnUpdate() { }

        /// <summary>
        /// The version is dropped and the two-argument overload decides; the state manager calls
        /// that overload directly.
        /// </summary>
        public virtual bool OnNetEvent(string id, int version, JToken data)
        {
            return OnNetEvent(id, data);
        }

        /// <summary>
        /// Returning true marks the event handled, and the manager stops offering it to other
        /// states.
        /// </summary>
        public virtual bool OnNetEvent(string id, JToken data)
        {
            return false;
        }

        #region Dispose
        /// <summary>
        /// Overrides should call this base method so that event handles are cleared.
        /// </summary>
        public virtual void Dispose()
        {
            foreach(var h in handles_)
            {
                h.Clear();
            }
            handles_.Clear();
        }
        #endregion

        #region Network
        static protected Request GetRequest(string id)
        {
            return NetEventsFactory.CreateRequest(id);
        }
        /// <summary>
        /// A null request is ignored; otherwise the request and callback go to the API end point.
        /// </summary>
        static protected void SendRequest(Request req, Action<Response> callback = null)
        {
            if (req != null)
                Facade.Instance.apiEndPoint.Service(req, callback);
        }
        #endregion

        #region NavigationFunctions
        static protected void GotoState(string id, object data = null, bool bClear = false)
        { 
            Facade.Instance.stateManager.GotoState(id, data, bClear); 
        }
        static protected void PushState(string id, object data = null) 
        { 
            Facade.Instance.stateManager.PushState(id, data); 
        }
        protected void PopState() 
        { 
            Facade.Instance.stateManager.PopState(); 
        }
        protected GameState GetState(string id) { return Facade.Instance.stateManager.GetState(id); }
        public static void ActiveState(string id, object data) { Facade.Instance.stateManager.ActiveState(id, data); }
        public static void DisableState(string id) { Facade.Instance.stateManager.DisableState(id); }
        #endregion
        #region Screen
        public void ShowScreensCreated()
        {
            foreach (var s in screensCreated_)
            {
                // Entries are null-checked because a recorded screen may have been destroyed since
                // it was created.
                if(s != null)
                    s.gameObject.SetActive(true);
            }
            foreach(var id in scenesCreated_)
            {
                ShowScene(id, true);
            }
            misShow = true;
        }
        public void HideScreensCreated()
        {
            foreach (var s in screensCreated_)
                if (s != null)
                    s.gameObject.SetActive(false);
            foreach (var id in scenesCreated_)
            {
                ShowScene(id, false);
            }
            misShow = false;
        }

        /// <summary>
        /// Removes each recorded screen through the screens manager, then forgets them.
        /// </summary>
        public void ClearScreensCreated()
        {
            foreach (var s in screensCreated_)
                Facade.Instance.screensManager.RemoveScreen(s);
            screensCreated_.Clear();
        }

        /// <summary>
        /// Recording the screen ties its visibility to this state's hide and show calls.
        /// </summary>
        protected UIScreen CreateScreen(string id)
        {
            var scr = Facade.Instance.screensManager.CreateScreen(id);
            screensCreated_.Add(scr);
            return scr;
        }
        protected void PushScreen(UIScreen s, int group = 10)
        {
            Facade.Instance.screensManager.PushScreen(s, group);
        }
        protected void PopScreen(int sceenGroup = 10) 
        { 
            Facade.Instance.screensManager.PopScreen(sceenGroup); 
        }

        protected void RemoveScreen(string id, int sceenGroup = 10)
        {
            Facade.Instance.screensManager.RemoveScreen(id, sceenGroup);
        }

        protected void ClearScreens() { this.ClearScreensCreated(); }
        protected void ClearScreenGroup(int group) { Facade.Instance.screensManager.ClearScreenGroup(group); }
        protected UINode GetUINode(string nodeID) { return Facade.Instance.screensManager.GetUINode(nodeID); }
        protected UINode GetUINode(string screenID, string nodeID) { return Facade.Instance.screensManager.GetUINode(screenID, nodeID); }
        #endregion

        #region DataStore
        protected DataStoreJson CreateDataStoreJson(string id)
        {
            // A JSON store starts with null data; the class store below starts with a new T.
            var ds = new DataStoreJson(id, null);
            Facade.Instance.dataStoreManager.Register(ds);
            return ds;
        }

        protected DataStoreClass<T> CreateDataStoreClass<T>(string id) where T : new()
        {
            var ds = new DataStoreClass<T>(id, new T());
            Facade.Instance.dataStoreManager.Register(ds);
            return ds;
        }

        static protected DataStore GetDataStore(string id)
        {
            return Facade.Instance.dataStoreManager.GetDataStore(id);
        }

        protected void DeleteDataStore(string id)
        {
            var ds = GetDataStore(id);
            if (ds != null) Facade.Instance.dataStoreManager.UnRegister(ds);
        }
        #endregion

        #region Scene
        /// <summary>
        /// The id is recorded before the load starts, even if the scene manager then drops the
        /// load. The returned enumerator does nothing until it is run as a coroutine.
        /// </summary>
        protected IEnumerator LoadScene(string id, Action<SceneController> cb = null)
        {
            scenesCreated_.Add(id);
            return Facade.Instance.sceneManager.LoadScene(id, cb);
        }

        protected void UnloadScene(string id)
        {
            // RemoveAll drops every copy of the id, since loading the same scene twice records it
            // twice.
            scenesCreated_.RemoveAll(x => x == id);
            Facade.Instance.sceneManager.UnloadScene(id);
        }

        protected void ShowScene(string id, bool show)
        {
            Facade.Instance.sceneManager.ShowScene(id, show);
        }
        #endregion

        public string GetTopStateName ()
		{
			return Facade.Instance.stateManager.GetTopStateName();
		}

		/// <summary>
		/// True when this state's id matches the state on top of the stack.
		/// </summary>
		public bool isMyInTop()
		{
			return GetTopStateName() == id;
		}

		#region Event
		public void SendEvent(string eName, object data)
		{
			Facade.Instance.emitter.Emit(eName, data);
		}

		#endregion

        /// <summary>
        /// Sends a 'custom' request only once a login token exists. The type and each param entry
        /// are added as data, and no callback is given.
        /// </summary>
        static public void SendCommonBILog(string type, Dictionary<string, string> param = null)
        {
            string token = Facade.Instance.apiEndPoint.GetData("loginToken");

            if (string.IsNullOrEmpty(token))
                return;

            var req = GetRequest("custom");
            if (req == null) return;
            req.AddData("type", type);

            if (param != null && param.Count > 0)
            {
                foreach (var p in param)
                {
                    req.AddData(p.Key, p.Value);
                }
            }

            GameState.SendRequest(req);
        }
    }
}
