/*
 * All instances share the single default KFileMgr, so the timeout and server settings apply to
 * every instance, while each instance keeps its own mounted bundles. MountScene downloads the
 * path, waits each frame for the callback, saves the file index, loads the bundle from the local
 * file, and reports a failure through loadFaildAction. Clear unloads every mounted bundle while
 * leaving objects already loaded from them in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTO
{
	// over-the-air content: named instances mounting scene bundles that the "default" KFileMgr keeps up to date from the CDN
	public class CoreOTA
	{
		public const string FILE_MGR_NAME = "default";

		static Dictionary<string, CoreOTA> instances = new Dictionary<string, CoreOTA>();

		public static KFileMgr fileMgr { get { return KFileMgr.GetInstance(FILE_MGR_NAME); } }

		public System.Action<string> loadFaildAction;

		protected Dictionary<string, AssetBundle> mounted = new Dictionary<string, AssetBundle>();

		public static CoreOTA GetInstance(string name)
		{
			CoreOTA ota;
			if (!instances.TryGetValue(name, out ota)) {
				ota = new CoreOTA();
				instances[name] = ota;
			}
			return ota;
		}

		public void Init(int downloadTimeout)
		{
			fileMgr.DOWNLOAD_TIMEOUT = downloadTimeout;
		}

		// the CDN base url: setting it loads the remote file index
		public string OTAServer {
			get { return fileMgr.RemoteDataPath; }
			set {
				fileMgr.RemoteDataPath = value;
				fileMgr.LoadRemoteFileIndexFromCDN();
			}
		}

		public IEnumerator MountScene(string path, string parent)
		{
			// An already mounted path returns at once without a callback.
			if (mounted.ContainsKey(path)) yield break;
			bool done = false;
			bool ok = false;
			fileMgr.DownLoadFile(path, (id, result) => { ok = result; done = true; });
			while (!done) yield return null;
			if (ok) {
				fileMgr.SaveFileIndex();
				AssetBundle bundle = AssetBundle.CreateFromFile(fileMgr.GetFullFileName(path));
				// CreateFromFile yields null when the file cannot be loaded as a bundle, which
				// counts as a failure.
				ok = bundle != null;
				if (ok) mounted[path] = bundle;
			}
			if (!ok && loadFaildAction != null) loadFaildAction(path);
		}

		public void Clear()
		{
			foreach (AssetBundle bundle in mounted.Values) {
				bundle.Unload(false);
			}
			mounted.Clear();
		}
	}
}
