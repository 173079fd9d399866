/*
 * Caches loaded Unity objects by path with a reference count, so repeated loads share one object.
 * Load checks the cache, then mounted bundles through Bundles.LoadAsset, then Resources, and
 * records which source produced a fresh object. Each load adds one reference and each UnLoad
 * removes one, dropping the entry at zero. LoadAll does the same for each child, keyed as folder
 * plus "/" plus object name. AsyncLoad first mounts the bundle chosen by bundleIdGetter, then
 * loads synchronously through the same chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ZENLANIX {
public class Assets {
  /// <summary>
  /// One cache entry: refCount_ counts loads not yet matched by UnLoad, and source_ records whether
  /// Resources or a bundle produced the asset.
  /// </summary>
  public class Info {
    public string path_;
    public UnityEngine.Object asset_;
    public int refCount_;
    public AssetSource source_;
  }

  public enum AssetSource {
    Resources,
    Bundle
  }

  /// <summary>
  /// Keyed by the exact path given to Load, or by folder/name for entries added by LoadAll.
  /// </summary>
  private static Dictionary<string, Info> loaded_ = new Dictionary<string, Info>();

  private static void AddCache(string path, UnityEngine.Object asset, AssetSource source)
  {
    Info info = null;
    // A repeated path keeps the first asset and only logs, but the count below still rises for the
    // existing entry.
    if (loaded_.TryGetValue(path, out info) == true)
    {
      Debug.LogError("Error: loaded asset more than once for path " + path);
    }
    else
    {
      info = new Info();
      info.path_ = path;
      info.asset_ = asset;
      info.source_ = source;
      loaded_.Add(path, info);

      FixupEditorMaterials(asset);
    }
    // A new entry starts at one reference.
    ++info.refCount_;
  }
  private static UnityEngine.Object LoadFromCache(string path, Type type)
  {
    Info info = null;
    if (loaded_.TryGetValue(path, out info) == true)
    {
      // A cached object of an incompatible type is refused with null, so Load goes on to the
      // bundle and Resources lookups.
      if (type.IsInstanceOfType(info.asset_) == true) {
        ++info.refCount_;
        return info.asset_;
      }
      else
      {
        Debug.LogError("Load asset whose type is different from asset in cache");
        return null;
      }
    }
    return null;
  }

  private static bool IsInCache(string path, Type type)
  {
    Info info = null;
    if (loaded_.TryGetValue(path, out info) == true)
    {
      if (type.IsInstanceOfType(info.asset_))
      {
        return true;
      }
      else
      {
        Debug.LogWarning("Try get asset whose type is different from asset in cache");
        return false;
      }
    }
    return false;
  }

  public static UnityEngine.Object Load(string path)
  {
    return Load(path, typeof(UnityEngine.Object));
  }

  public static T Load<T>(string path) where T: UnityEngine.Object
  {
    var result = Load(path, typeof(T)) as T;
    return result;
  }

  public static UnityEngine.Object Load(string path, Type type)
  {
    UnityEngine.Object obj = null;
    obj = LoadFromCache(path, type);
    if (obj != null) {
      return obj;
    }

    obj = Bundles.LoadAsset(path, type);
    if(obj != null) {
      AddCache(path, obj, AssetSource.Bundle);
      return obj;
    }

    // Resources is consulted only when no mounted bundle lists the path, so a bundled copy shadows
    // a Resources copy with the same path.
    obj = Resources.Load(path, type);
    if (obj != null)
    {
      AddCache(path, obj, AssetSource.Resources);
      return obj;
    }
    // Null here means neither source had the path, and nothing is cached.
    return obj;
  }

  public static UnityEngine.Object[] LoadAll(string path, Type type)
  {
    List<UnityEngine.Object> rst = new List<UnityEngine.Object>();

    // Resources results come first in the returned array, followed by bundle results found by
    // prefix match in Bundles.LoadAssetAll.
    UnityEngine.Object[] objs = Resources.LoadAll(path, type);

    foreach (UnityEngine.Object obj in objs)
    {
      // Example: path "fx" and an object named "spark" are cached as "fx/spark", so a later
      // Load("fx/spark") hits the same entry.
      string subPath = path + "/" + obj.name;
      UnityEngine.Object subObj = LoadFromCache(subPath, type);
      if (subObj != null)
      {
        rst.Add(subObj);
      }
      else
      {
        rst.Add(obj);
        AddCache(subPath, obj, AssetSource.Resources);
      }
    }

	objs = Bundles.LoadAssetAll(path, type);

    foreach (var obj in objs)
    {
      string subPath = path + "/" + obj.name;
      UnityEngine.Object subObj = LoadFromCache(subPath, type);
      if (subObj != null)
      {
        rst.Add(subObj);
      }
      else
      {
        rst.Add(obj);
        AddCache(subPath, obj, AssetSource.Bundle);
      }
    }

    return rst.ToArray();
  }
  private static void UnLoad_(Info info) {
    if (info == null) {
      return;
    }
    switch (info.source_)
    {
      case AssetSource.Bundle:
        break;
      case AssetSource.Resources:
        break;
    }
    // Only the dictionary entry is removed; the Unity object itself is not released here.
    loaded_.Remove(info.path_);
  }
  public static void UnLoad(string path) {
    Info info = null;
    if (loaded_.TryGetValue(path, out info) == true)
    {
      --info.refCount_;
      // At zero the entry goes away, and the next Load fetches the object again from a bundle or
      // Resources.
      if (info.refCount_ <= 0)
      {
        UnLoad_(info);
      }
    }
  }

  public static void UnLoad(object obj) {
    Info info = null;
    var keys = new List<string>();

    foreach (KeyValuePair<string, Info> kvp in loaded_) {
      // Matches by reference, so one object cached under several paths loses one reference under
      // each.
      if ((object)kvp.Value.asset_ != obj) {
      } else {
        keys.Add(kvp.Key);
      }
    }

    // Keys are gathered first because removing from a Dictionary while enumerating it throws
    // InvalidOperationException.
    foreach (var k in keys) {
      info = loaded_[k];
      --info.refCount_;
      if (info.refCount_ <= 0) {
        UnLoad_(info);
      }
    }
  }

  public static void UnLoadAll() {
    // The values are copied to a list because UnLoad_ removes from loaded_; reference counts are
    // ignored and every entry is dropped.
    foreach (Info info in new List<Info>(loaded_.Values)) {
      UnLoad_(info);
    }
  }

  public static void FixupEditorMaterials(UnityEngine.Object obj) {
  }

  public static void FixupEditorMaterials() {
  }

  public static void AsyncLoad<T>(string bundleId, string path, Action<T> callback)
    where T: UnityEngine.Object
  {
    // The callback runs when Bundles.Mount reports, which happens immediately if the bundle is
    // already open; on failure it receives null.
    Bundles.Mount(bundleId, (id, success) => {
      T obj = null;
      if (success != false) {
        obj = Load<T>(path);
      }
      if (callback != null) {
        callback(obj);
      }
      return;
    });
  }

  public static IBundleIdGetter bundleIdGetter = new DefaultBundleIdGetter();

  public static void AsyncLoad<T>(string path, Action<T> callback) where T: UnityEngine.Object{
    // bundleIdGetter is public and may be replaced or set to null, in which case this throws.
    if (bundleIdGetter == null) {
      throw new Exception("Please set bundleIdGetter  first.");
    }
    var id = bundleIdGetter.GetBundleID(path);
    AsyncLoad(id, path, callback);
  }
}
}
