/*
 * Screen definitions that UIManager indexes by id, loads from path, and keeps pooled between uses
 * when useCache is true.
 */
namespace ZENLANIX.UI {
    using UnityEngine;
    using ZENLANIX;

    public class UIScreenInfo
    {
        public string id;
        public string path;
        public string bundleId;
        public bool useCache;
    }

    public class UIConfig
    {
        public UIScreenInfo[] screens;
    }
}
