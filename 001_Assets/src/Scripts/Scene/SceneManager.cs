/*
 * Loads scenes additively by id, caches each scene's root object and hands callers its
 * SceneController. Scene entries come from the facade configuration, and GetSceneInfo adds a
 * default entry for any unknown id. Each entry also holds per-scene load state. A non-null
 * callback marks a load in progress, and the unload and show flags let UnloadScene and ShowScene
 * affect a load that has not finished yet.
 */
using System;
using RENNOTO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.Scene
{
    public class SceneInfo
    {
        public string id;
        public string path;
        /// <summary>
        /// When false, LoadScene first mounts the scene's path through CoreOTA before loading the
        /// level.
        /// </summary>
        public bool isInPack = false;
        /// <summary>
        /// Non-null only while a load runs; LoadScene uses it as the in-progress guard.
        /// </summary>
        public Action<SceneController> callback;
        /// <summary>
        /// Set by UnloadScene. A load still running checks it after mounting and after the level
        /// load, and discards its result if set.
        /// </summary>
        public bool unload = false;
        public bool show = true;
    }
    public class SceneConfig {
        public List<SceneInfo> scenes;
    }
	public class SceneManager : Manager
	{
        private SceneConfig config_ = new SceneConfig();
        /// <summary>
        /// Root objects of finished loads, keyed by id; a scene is added only once its load
        /// completes.
        /// </summary>
        private Dictionary<string, GameObject> loadedScenes_ = new Dictionary<string, GameObject>();
        public SceneManager()
        {
        }

        public override void Initialize(Facade facade, FacadeConfig config)
        {
            config_ = config.sceneConfig;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Returns the configured entry for id. Otherwise it registers and returns a new one with
        /// path 'ArtOTA/Scene/' + id, so repeated lookups of the same unknown id share one entry.
        /// </summary>
        public SceneInfo GetSceneInfo(string id)
        {
            foreach( var s in config_.scenes)
            {
                if(s.id == id)
                {
                    return s;
                }
            }
            var info = new SceneInfo();
            info.id = id;
            info.path = "ArtOTA/Scene/" + id;
            config_.scenes.Add(info);

            return info;
        }

        public IEnumerator LoadScene(string id, Action<SceneController> cb)
        {
            var info = GetSceneInfo(id);
            if (info == null)
            {
                Debug.LogError("trying to load undefined scene");
                yield break;
            }

            // A second LoadScene for the same id while the first is running is dropped, and its
            // callback is never called.
            if(info.callback != null)
            {
                Debug.LogWarning("trying loading scene which is still in loading");
                yield break;
            }
            GameObject scene = null;

            // Already loaded: the cached root's controller goes straight to cb without loading
            // again.
            if (loadedScenes_.TryGetValue(id, out scene))
            {
                var sctrl = scene.GetComponent<SceneController>();
                if (cb != null)
                    cb(sctrl);
                yield break;
            }

            // A no-op placeholder keeps callback non-null even when cb is null, so the in-progress
            // guard still works. Unload is reset so that an earlier UnloadScene does not cancel
            // this load.
            info.callback = cb ?? (s => { });
            info.unload = false;

            if (!info.isInPack)
            {
                yield return Coroutines.Run(CoreOTA.GetInstance("default").MountScene(info.path, string.Empty));
                //unload while loading
                if(info.unload)
                {
                    
                    info.callback = null;
                    yield break;
                }
            }

            // The level is loaded by id. Its root must be a top-level object named after the id
            // for the lookup below to find it.
            yield return Application.LoadLevelAdditiveAsync(id);

            GameObject rootScene = GameObject.Find("/" + info.id);
            if(rootScene == null)
            {
                Debug.LogError("Can not Find root scene node, make sure all the scene node is under a root node whose name is scene name!");
                yield break;
            }

            if (info.unload)
            {
                // UnloadScene ran during the level load, so the freshly loaded root is destroyed
                // instead of cached.
                GameObject.DestroyImmediate(rootScene);
                info.callback = null;
                yield break;
            }

            Assets.FixupEditorMaterials(rootScene);

            loadedScenes_.Add(id, rootScene);

            SceneController sCtrl = rootScene.GetComponent<SceneController>();
            if (sCtrl == null)
            {
                sCtrl = rootScene.AddComponent<SceneController>();
            }
            // A controller without an assigned camera gets a Camera located under the root by
            // Util.FindComponent.
            if(sCtrl.camera == null)
            {
                sCtrl.camera = Util.FindComponent<Camera>(rootScene);
            }
            info.callback(sCtrl);
            info.callback = null;
            // Hiding happens after the callback, so the callback sees the scene active.
            if (!info.show)
                sCtrl.gameObject.SetActive(false);
        }

        public void UnloadScene(string id)
        {
            GameObject scene = null;
            if(loadedScenes_.TryGetValue(id, out scene))
            {
                if (scene != null)
                {
                    GameObject.DestroyImmediate(scene);
                }
                else
                {
                    Debug.LogError("**************************** Scene null with id:{0}", id);
                }
                loadedScenes_.Remove(id);
               
            }
            // Flags the entry even when no load is pending. A pending load sees unload and aborts,
            // and show goes back to true so the next load is visible.
            var info = GetSceneInfo(id);
            if(info != null)
            {
                info.show = true;
                info.unload = true;
            }

            Resources.UnloadUnusedAssets();
        }

        public void ShowScene(string id, bool show)
        {
            var info = GetSceneInfo(id);
            if(info != null)
            {
                // The flag is stored first, so a scene that is still loading is hidden or shown
                // when it finishes.
                info.show = show;
            }
            GameObject scene = null;
            if(loadedScenes_.TryGetValue(id, out scene))
            {
                scene.gameObject.SetActive(show);
            }
        }
	}
}
