/*
 * Tracks asset bundles by id, mounts them through the "bundle" file manager, and maps each asset
 * path inside a mounted bundle to that bundle so assets can be loaded by path. SetConfig, or its
 * built-in fallback, fills the bundle table first. Mount or MountList then downloads a bundle,
 * opens it from disk and reads its index to register paths. LoadAsset and LoadAssetAll look paths
 * up in that registry, and UnMount unloads a bundle and drops its paths; all of this state lives
 * in static dictionaries shared by these methods.
 */
using System;
using System.Collections.Generic;
using ValnoVia.Util;
using RENNOTO;
using UnityEngine;
using KCache = System.Collections.Generic.Dictionary<string, string>;

namespace ZENLANIX {

internal class DefaultBundleIdGetter : IBundleIdGetter {
  public string GetBundleID(string path) {
    // Returns the second slash-separated segment, so "Assets/ui/icon.png" gives "ui"; a path with
    // no slash has no second element and the index throws.
    string[] strs = path.Split('/');
    return strs[1];
  }
}

public static class Bundles
{
  private const string INDEX_NAME = "index";
  private const int Max_WWW_Count = 5;

  private class BundleInfo : KFile {
    public string parent;
    public string[] paths;
    /// <summary>
    /// Null until the bundle is opened; Mount treats non-null as already mounted and calls back
    /// with success without downloading.
    /// </summary>
    public UnityEngine.AssetBundle bundle_ = null;
  }
  private class BundlesConfig
  {
    public string cdn_url;
    public int default_bundle_version;
    public BundleInfo[] bundles;
  }
  private static BundlesConfig config_;
  private static Dictionary<string, BundleInfo> bundles_ = new Dictionary<string, BundleInfo>();

  private class WWWInfo
  {
    public WWW www_;
    public List<System.Action<string, bool>> cbs_;
    public WWWInfo()
    {
      www_ = null;
      cbs_ = new List<System.Action<string, bool>>();
    }
    public void CallBack(string id, bool succ)
    {
      foreach (var cb in cbs_)
      {
        if (cb != null)
        {
          cb(id, succ);
        }
      }
    }
  }

  private static Dictionary<string, WWWInfo> wwwInfos_ = new Dictionary<string, WWWInfo>();

  private class AssetInfo
  {
    public string path;
    public BundleInfo bundleInfo_;
  }
  /// <summary>
  /// Maps each asset path to the bundle whose index listed it; filled on mount and pruned on
  /// unmount.
  /// </summary>
  private static Dictionary<string, AssetInfo> assets_ = new Dictionary<string, AssetInfo>();

  public static void MountList(string[] list, Action<List<string>> cb)
  {
    var fList = new List<string>();
    InnerMountAtList(list as string[], 0, fList, cb);
  }
  // list -> fList:failed
  private static void InnerMountAtList(string[] list, int idx, List<string> fList, Action<List<string> > cb)
  {
    // Mounts run one after another because each mount's callback starts the next index, so with
    // three ids the failed ids arrive only after the third finishes; an empty list calls back at
    // once with an empty list, and the file index is saved once at the end.
    if (idx >= list.Length) {
      KFileMgr.GetInstance("bundle").SaveFileIndex();
      if (cb != null) {
        cb(fList);
      }
    }
    else
    {
      KDebug.Log("InnerMountAtList:{0}", idx);
      Mount(list[idx], (mid, success) => {
        if(success == false)
        {
          fList.Add(mid);
        }
        InnerMountAtList(list, idx+1, fList, cb);
        return;
      });
    }
  }

  private static void MountWithBundleInfo(BundleInfo info, System.Action<string, bool> cb = null)
  {

    KFileMgr.GetInstance("bundle").DownLoadFile(info.id, (name, result) => {
      if (result == true) {
          // The downloaded file is opened from the manager's local path, and a null bundle turns
          // the download success into a failure for the callback.
          info.bundle_ = UnityEngine.AssetBundle.CreateFromFile(KFileMgr.GetInstance("bundle").GetFullFileName(info.id));

          if (info.bundle_ == null) {
            result = false;
          } else {
            OnBundlePostMount(info);
          }
          if (cb != null) {
            cb(info.id, result);
          }
      }
      else {
        if (cb != null) {
          cb(info.id, result);
        }
      }
      return;
    });

  }

  private static void OnBundlePostMount(BundleInfo info) {
    UnityEngine.Object.DontDestroyOnLoad(info.bundle_);
    Debug.Log("main Asset:" + info.bundle_.mainAsset);
    // The bundle's "index" text asset holds a JSON list of the asset paths it contains; without it
    // the bundle stays mounted but registers no paths.
    TextAsset mainAsset = info.bundle_.Load(INDEX_NAME, typeof(TextAsset)) as TextAsset;
    if (mainAsset == null)
      return;
    
    Debug.Log("OnBundlePost Mount mainAsset:" + mainAsset);
    List<string> allAssetPath = JSON.ParseObject<List<string>>(mainAsset.text);
    info.paths = allAssetPath.ToArray();

    foreach (string path in info.paths) {
      AssetInfo assetInfo = null;
      // When two bundles list the same path, the later-mounted one wins: the existing entry is
      // repointed to this bundle after the warning.
      if (assets_.TryGetValue(path, out assetInfo))
      {
        Debug.LogWarning("Find repeat asset path:" + path);
      } else {
        assetInfo = new AssetInfo();
        assets_.Add(path, assetInfo);
      }

      assetInfo.bundleInfo_ = info;
      assetInfo.path = path;
    }
  }

  private static void LoadLocalAndCache() {
    var f_content = KFileMgr.GetInstance("bundle").BuildInFindexIndexContent;
    if (string.IsNullOrEmpty(f_content)) {
      return;
    }

    List<BundleInfo> bundles = JSON.ParseObject<List<BundleInfo>>(f_content);
    foreach (var info in bundles) {
      UpdateBundleInfo(info.id, info);
    }
  }

  /// <summary>
  /// Replacing an entry carries over the already opened bundle, so reloading the config keeps
  /// mounted bundles mounted.
  /// </summary>
  private static void UpdateBundleInfo(string id, BundleInfo info) {
    BundleInfo oldInfo = null;
    bundles_.TryGetValue(id, out oldInfo);
    bundles_[id] = info;
    if (oldInfo != null) {
      info.bundle_ = oldInfo.bundle_;
    }
  }

  public static void SetConfig(string configJson = null, bool isBundleList = false)
  {
    // With no JSON, entries come from the built-in index content instead, and config_ is left
    // unchanged.
    if(null == configJson)
    {
      LoadLocalAndCache();
      return;
    }
    if (isBundleList)
    {
      config_ = new BundlesConfig();
      config_.bundles = JSON.ParseObject<BundleInfo[]>(configJson);
    }
    else
    {
      config_ = JSON.ParseObject<BundlesConfig>(configJson);
    }
    if (config_ != null && config_.bundles != null)
    {
      foreach (BundleInfo info in config_.bundles)
      {
        UpdateBundleInfo(info.id, info);
        bundles_[info.id] = info;
        // Each entry is also registered with the file manager as a remote file, which is how the
        // later download finds it by id.
        RENNOTO.KFileMgr.GetInstance("bundle").AddAndUpdateKFile((RENNOTO.KFile)info, RENNOTO.FileType.Remote);
      }
    }


  }

  public static void Mount(string id, System.Action<string, bool> cb = null)
  {
    BundleInfo info;
    if(bundles_.TryGetValue(id, out info))
    {
        
      if (info.bundle_ != null)
      {
        if(cb != null)
        {
          cb(id, true);
        }
        return;
      }
      
    }
    else
    {
      Debug.LogError("Try load undefined assetbundle:" + id);
      if (cb != null)
      {
        cb(id, false);
      }
      return;
    }

    // A parent is only logged here; the mount goes ahead regardless.
    if(!string.IsNullOrEmpty(info.parent))
    {
      Debug.LogError("Bundle {0}'s Parent assetbundle {1} must be loaded firtly ", id, info.parent);
    }

    MountWithBundleInfo(info, cb);
  }


  public static void UnMount(string id, bool unloadObj = false)
  {
    BundleInfo bInfo;
    if (bundles_.TryGetValue(id, out bInfo)) {
      if (bInfo.bundle_ != null)
      {
        bInfo.bundle_.Unload(unloadObj);
        bInfo.bundle_ = null;

        // Keys are collected first because removing from a dictionary while enumerating it throws.
        List<string> removeKeys = new List<string>();
        foreach(var kvp in assets_)
        {
          if(kvp.Value.bundleInfo_ == bInfo)
          {
            removeKeys.Add(kvp.Key);
          }
        }
        foreach(var str in removeKeys)
        {
          assets_.Remove(str);
        }

      }
    } 
  }
  public static UnityEngine.Object LoadAsset(string path)
  {
    return LoadAsset(path, typeof(UnityEngine.Object));
  }

  public static UnityEngine.Object LoadAsset(string path, Type type)
  {
    AssetInfo aInfo = null;
    if (assets_.TryGetValue(path, out aInfo)) {
      // Returns null for unknown paths and for paths whose bundle has been unmounted.
      if (aInfo.bundleInfo_ != null && aInfo.bundleInfo_.bundle_ != null) {
        return aInfo.bundleInfo_.bundle_.Load(path, type);
      }
    }
    return null;
  }

  // NOTICE: O(A), not O(1)
  public static UnityEngine.Object[] LoadAssetAll(string path, Type type)
  {
    List<UnityEngine.Object> rst = new List<UnityEngine.Object>();
    foreach(var kvp in assets_)
    {
      // Prefix match over every registered path, so "ui/" also matches "ui/icons/a"; each match
      // goes through LoadAsset and nulls are skipped.
      if (kvp.Key.StartsWith(path))
      {
        UnityEngine.Object obj = LoadAsset(kvp.Key, type);
        if (obj != null)
        {
          rst.Add(obj);
        }
      }
    }
    return rst.ToArray();
  }
}
}
