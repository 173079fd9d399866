/*
 * Owns the UI camera and the stacks of open screens, kept in 32 groups with one stack each. A
 * screen's layer comes from its group number and its depth in that group's stack. Screens are
 * defined by the config loaded in Initialize. CreateScreen loads a screen or takes a pooled
 * instance, and PushScreen attaches it to the camera and activates it. Popping or removing a
 * screen hands it to DestroyScreen, which pools or destroys it according to useCache. Initialize
 * must run before any of this, since it fills the stacks and the config.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using System.Collections.Generic;
    using System;
    using System.Xml.Serialization;
    using ZENLANIX;    
    using Debug = UnityEngine.Debug;

    public class UIManager : Manager
    {
        /// <summary>
        /// Group indices into screens_; valid values run from 0 to ScreenGroup_Count − 1.
        /// </summary>
        public const int ScreenGroup_Background = 0;
        public const int ScreenGroup_GamePlay = 10;
        public const int ScreenGroup_Chat = 11;
        public const int ScreenGroup_Menu = 15;
        public const int ScreenGroup_UICursor = 16;
        public const int ScreenGroup_Popup = 17;
        public const int ScreenGroup_FTE = 20;
        public const int ScreenGroup_Loading = 21;
        public const int ScreenGroup_Confirm = 22;
        public const int ScreenGroup_Connecting = 31;
        public const int ScreenGroup_Count = 32;

        /// <summary>
        /// Layer spacing: layer = group × 1000 + 100 × the stack depth after the push.
        /// </summary>
        public const int LayersPerScreen = 100;
        public const int LayersPerScreenGroup = 1000;
        
        private UICamera camera_ = null;
        
        /// <summary>
        /// Set to the size of the most recently pushed screen, in any group.
        /// </summary>
        public static Vector2 ScreenSize{get;protected set;}
        public UICamera camera {
            get { return camera_; }
        }

        public Dictionary<string, List<UIScreen>> cache_ = new Dictionary<string, List<UIScreen>>();

        private Dictionary<string, UIScreenInfo> config_ = new Dictionary<string, UIScreenInfo>();

        private List<Stack<UIScreen>> screens_ = new List<Stack<UIScreen>>(ScreenGroup_Count);

        public UIManager()
        {
        }        
                
        public override void Initialize(Facade facade, FacadeConfig config) {
            base.Initialize(facade, config);

            for (int i = 0; i < ScreenGroup_Count; ++i) {
                screens_.Add(new Stack<UIScreen>());
            }

            if (config.uiConfig != null) {
                foreach (var info in config.uiConfig.screens) {
                    // Dictionary.Add throws on a duplicate screen id.
                    config_.Add(info.id, info);
                }
            }

            CreateCamera();
        }

        public UIScreenInfo GetScreenInfo(string id) {
            UIScreenInfo info;
            if (config_.TryGetValue(id, out info)) {
                return info;
            }

            return null;
        }

        private void CreateCamera() {
            if (camera_ != null) {
                return;
            }
            
            GameObject cameraObject = new GameObject("UICamera");
            Camera cam = cameraObject.AddComponent<Camera>();
            // int.MinValue sets only bit 31, so the camera draws only layer 31,
            // UITools.UIGameObjectLayer.
            cam.cullingMask = int.MinValue;
            cam.orthographic = true;
            // The screen height is clamped to 640–720 pixels before conversion, so a 1080-pixel
            // screen uses 720; the result is halved because orthographicSize is half the view
            // height.
            cam.orthographicSize = UIMath.PixelToUnit(Mathf.Clamp(Screen.height, 640, 720)) / 2;

            cam.nearClipPlane = -500f;
            cam.farClipPlane = 100f;
            cam.depth = 10f;
            // Clears only depth, so this camera draws over whatever cameras with a lower depth
            // rendered before it.
            cam.clearFlags = CameraClearFlags.Depth;
            cam.backgroundColor = Color.black;

            camera_ = cameraObject.AddComponent<UICamera>();
            camera_.eventType = UICamera.EventType.UI;
        }

        /// <summary>
        /// Unknown ids and failed loads give null. A pooled screen is taken first and returned
        /// already active; a freshly instantiated one gets the id and stays inactive until
        /// PushScreen activates it.
        /// </summary>
        public UIScreen CreateScreen(string id) {
            UIScreenInfo info = GetScreenInfo(id);
            if (info == null) {
                return null;
            }

            UIScreen screen = null;
            if (info.useCache) {
                List<UIScreen> screenCache = null;
                if (cache_.TryGetValue(info.id, out screenCache) && screenCache.Count > 0) {
                    screen = screenCache[0];
                    screenCache.RemoveAt(0);

                    screen.gameObject.SetActive(true);
                    return screen;
                }
            }

            UIScreen screenRes = Assets.Load<UIScreen>(info.path);
            if (screenRes == null) {
                return null;
            }

            screen = UnityEngine.Object.Instantiate(screenRes) as UIScreen;
            screen.id = id;

            screen.gameObject.SetActive(false);

            return screen;
        }

        /// <summary>
        /// A screen whose id has no config entry is destroyed outright. With useCache it is
        /// deactivated and kept in cache_ for CreateScreen; otherwise it is destroyed and its asset
        /// path is unloaded.
        /// </summary>
        private void DestroyScreen(UIScreen screen) {
            string screenID = screen.id;
            UIScreenInfo info = GetScreenInfo(screenID);
            if (info == null) {
                UnityEngine.Object.Destroy(screen.gameObject);
                return;
            }

            if (info.useCache) {
                if (!cache_.ContainsKey(info.id)) {
                    cache_.Add(info.id, new List<UIScreen>());
                }

                cache_[info.id].Add(screen);

                screen.gameObject.SetActive(false);

            } else {
                UnityEngine.Object.Destroy(screen.gameObject);
                Assets.UnLoad(info.path);
            }
        }

        /// <summary>
        /// A null screen is ignored. The screen is parented to the camera, centred at the origin
        /// and given the camera. Example: the first screen in ScreenGroup_GamePlay (10) gets layer
        /// 10 × 1000 + 100 × 1 = 10100, and the second gets 10200.
        /// </summary>
        public void PushScreen(UIScreen screen, int sceenGroup = ScreenGroup_GamePlay) {
            if (screen == null) {
                return;
            }

            // The push comes before the layer calculation, so Count includes this screen.
            screens_[sceenGroup].Push(screen);

            screen.transform.parent = camera_.transform;
            screen.transform.localPosition = Vector3.zero;
            screen.position = Vector2.zero;
            screen.unifiedPosition = screen.position;
            screen.alignment = SpriteAlignment.Center;
            screen.cam = camera_.camera;
            ScreenSize = screen.size;
            screen.layer = sceenGroup * LayersPerScreenGroup + LayersPerScreen * screens_[sceenGroup].Count;

            screen.gameObject.SetActive(true);

            Debug.Log("-----Push Screen---- " + screen.id + " layer: " + sceenGroup);
            // A stack enumerates from top to bottom, so the log lists the newest screen first.
            foreach (var s in screens_[sceenGroup])
            {
                Debug.Log("......." + s.id);
            }
        }

        /// <summary>
        /// Returns the created screen even when it is null; in that case nothing is pushed.
        /// </summary>
        public UIScreen PushScreen(string id, int sceenGroup = ScreenGroup_GamePlay) {
            UIScreen screen = CreateScreen(id);
            PushScreen(screen, sceenGroup);
            return screen;
        }

        public void PopScreen(int sceenGroup = ScreenGroup_GamePlay) {
            if (screens_[sceenGroup].Count > 0) {
                Debug.Log("-----Pop Screen---- " + screens_[sceenGroup].Peek().id + " layer: " + sceenGroup);
                DestroyScreen(screens_[sceenGroup].Pop());
            }
        }

        /// <summary>
        /// Removes the topmost screen with this id in the group. ToArray lists the top first, and
        /// the screens above the match are held in tempScreens. Example: with stack A (top), B, C,
        /// removing B puts A in tempScreens, pops A and B, and pushes A back, leaving A, C. Only
        /// the first match is removed.
        /// </summary>
        public void RemoveScreen(string id, int sceenGroup = ScreenGroup_GamePlay) {
            if (screens_[sceenGroup].Count > 0) {
                var curScreen = screens_[sceenGroup];
                var screens = curScreen.ToArray();
                var tempScreens = new Stack<UIScreen>();
                for (int i = 0; i < screens.Length; ++i) {
                    if (screens[i].id == id) {
                        DestroyScreen(screens[i]);

                        for (int j = 0; j <= i; ++j) {
                            curScreen.Pop();
                        }

                        while (tempScreens.Count > 0) {
                            curScreen.Push(tempScreens.Pop());
                        }

                        Debug.Log("-----Remove Screen---- " + id + " layer: " + sceenGroup);
                        break;
                    } 

                    tempScreens.Push(screens[i]);
                }
            }
        }

        /// <summary>
        /// Uses the same top-down search as the id overload, but across every group and comparing
        /// by reference; it removes at most one entry per group.
        /// </summary>
        public void RemoveScreen(UIScreen screen) {
            foreach (var screenGroup in screens_) {
                var screens = screenGroup.ToArray();
                var tempScreens = new Stack<UIScreen>();
                for (int i = 0; i < screens.Length; ++i) {
                    if (screens[i] == screen) {
                        Debug.Log("-----Remove Screen---- " + screen.id);
                        DestroyScreen(screens[i]);
                        
                        for (int j = 0; j <= i; ++j) {
                            screenGroup.Pop();
                        }
                        
                        while (tempScreens.Count > 0) {
                            screenGroup.Push(tempScreens.Pop());
                        }

                        break;
                    }
                    
                    tempScreens.Push(screens[i]);
                }
            }
        }

        /// <summary>
        /// Empties the group from the top, pooling or destroying each screen.
        /// </summary>
        public void ClearScreenGroup(int sceenGroup) {
            while (screens_[sceenGroup].Count > 0) {
                DestroyScreen(screens_[sceenGroup].Pop());
            }
        }

        public void ClearAllScreens() {
            for (int i = 0; i < ScreenGroup_Count; ++i) {
                ClearScreenGroup(i);
            }
        }

        /// <summary>
        /// Searches the groups in ascending order and each stack from the top, returning the first
        /// match.
        /// </summary>
        public UINode GetUINode(string id) {
            foreach (Stack<UIScreen> s in screens_) {
                foreach (var screen in s) {
                    UINode n = screen.GetUINode(id);
                    if (n != null) {
                        return n;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetUINode(id), but only within screens whose id matches; if several screens share
        /// the id, the first one holding the node wins.
        /// </summary>
        public UINode GetUINode(string screenID, string nodeID) {
            foreach (Stack<UIScreen> s in screens_) {
                foreach (var screen in s) {
                    if (screen.id != screenID) {
                        continue;
                    }
                    UINode n = screen.GetUINode(nodeID);
                    if (n != null) {
                        return n;
                    }
                }
            }
            
            return null;
        }
    }
}
