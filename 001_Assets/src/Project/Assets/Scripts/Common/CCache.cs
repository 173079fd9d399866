/*
 * Provides a bounded key-to-value cache with three eviction orders behind one interface.
 * KCache.Init picks an implementation and wires an optional dropAction, which is called for each
 * evicted entry. All three keep entries in a list, find keys by linear scan, and evict from the
 * front once the count exceeds the cap after a Push. FIFO appends, PQ inserts by an accumulated
 * priority so the lowest goes first, and LRU appends and moves each hit to the end.
 */
using System;
using System.Collections.Generic;

namespace RENNOTO {
public enum CacheType
{
  FIFO,
  PQ,
  LRU,
}

public interface ICache<T>
{
  void SetMaxCap(int cap);

  T GetCache(string key);

  void Push(string key, T data, params int[] args);

  void Clear();

  void TestEveryItem(Action<string, T> cb);
}

public class KCache<T> : ICache<T>
{
  private ICache<T> innerCache;

  public KCache()
  {
  }

  public void Init(int size, CacheType type, Action<string, T> dropAction = null)
  {
    switch(type)
    {
      // Any type other than PQ or LRU, including FIFO, gets the FIFO cache.
      default:
        this.innerCache = new KC_FIFO<BaseNode<T>, T>();
        break;
      case CacheType.PQ:
        this.innerCache = new KC_PQ<T>();
        break;
      case CacheType.LRU:
        this.innerCache = new KC_LRU<T>();
        break;
    }
    var b_cache = this.innerCache as BaseCache<T>;
    if(b_cache != null)
    {
      b_cache.dropAction = dropAction;
    }

    // Lowering the cap does not evict at once; the excess goes on the next Push.
    this.SetMaxCap(size);
  }

  public void SetMaxCap(int cap)
  {
    this.innerCache.SetMaxCap(cap);
  }

  public T GetCache(string key)
  {
    return this.innerCache.GetCache(key);
  }
  public void Push(string key, T data, params int[] args)
  {
    this.innerCache.Push(key, data, args);
  }

  public void Clear()
  {
    this.innerCache.Clear();
  }

  public void TestEveryItem(Action<string, T> cb)
  {
    this.innerCache.TestEveryItem(cb);
  }
}


class BaseNode<T>
{
  public string key;
  public T data;
}

class BaseCache<T> : ICache<T>
{
  protected int cap;
  protected int count;
  protected T _dropData;
  protected string dropKey;
  protected bool droped;
  /// <summary>
  /// Setting dropData also raises droped, which CleanOne uses to know that an evicted entry is
  /// waiting for dropAction.
  /// </summary>
  protected T dropData
  {
    get
    {
      return this._dropData;
    }
    set
    {
      this._dropData = value;
      this.droped = true;
    }
  }

  public Action<string, T> dropAction;

  public virtual void SetMaxCap(int cap)
  {
    this.cap = cap;
  }

  public virtual T GetCache(string key)
  {
    return default(T);
  }

  public virtual void Push(string key, T data, params int[] args)
  {
    this.CleanOverCap();
  }

  public void Clear()
  {
    // Each CleanOne removes the front node and decrements count, so the loop ends when the list is
    // empty.
    while(this.count > 0)
    {
      this.CleanOne();
    }
  }

  protected virtual void CleanOverCap()
  {
    while(this.count > this.cap)
    {
      this.CleanOne();
    }
  }

  protected virtual void CleanOne()
  {
    if(this.count > 0)
    {
      --this.count;
    }
    if(this.dropAction != null && this.droped)
    {
      this.dropAction(this.dropKey, this.dropData);
      // Resetting the data goes through the setter, which raises droped again, so droped must be
      // cleared after it.
      this.dropData = default(T);
      this.droped = false;
    }
  }

  public virtual void TestEveryItem(Action<string, T> cb)
  {
  }
}

class KC_FIFO<NODE, T> : BaseCache<T> where NODE : BaseNode<T>
{
  protected List<NODE> cache = new List<NODE>();

  /// <summary>
  /// Index of the node found by the last GetCache, or -1; Push reuses and moves that node rather
  /// than adding a duplicate key.
  /// </summary>
  protected int lastIndex;

  protected override void CleanOne()
  {
    if(this.cache.Count > 0)
    {
      this.dropData = this.cache[0].data;
      this.dropKey = this.cache[0].key;
      this.cache.RemoveAt(0);
    }
    base.CleanOne();
  }

  /** return insert index */
  protected virtual int CalcInsertIndex(NODE node, int[] args)
  {
    return this.count;
  }

  public override void Push(string key, T data, params int[] args)
  {
    // Looking the key up first sets lastIndex, so pushing an existing key replaces its node
    // instead of adding a second one.
    this.GetCache(key);

    NODE node = null;

    if (this.lastIndex >= 0)
    {
      node = this.cache[this.lastIndex];
      this.cache.RemoveAt(this.lastIndex);
    }
    this.lastIndex = -1;

    if (node == null)
    {
      node = Activator.CreateInstance(typeof(NODE)) as NODE;
    }

    node.key = key;
    node.data = data;
    // count is refreshed after the removal, so CalcInsertIndex sees the list size without the node
    // being inserted.
    this.count = this.cache.Count;
    this.cache.Insert(this.CalcInsertIndex(node, args), node);
    this.count = this.cache.Count;

    // The base Push then evicts from the front until count is back within cap.
    base.Push(key, data, args);
  }

  public override T GetCache(string key)
  {
    this.count = this.cache.Count;
    this.lastIndex = -1;
    for(int i = 0; i < this.count; ++i)
    {
      if(this.cache[i].key == key)
      {
        this.lastIndex = i;
        return this.cache[i].data;
      }
    }
    return base.GetCache(key);
  }
}
class PQ_NODE<T> : BaseNode<T>
{
  public int p;
}

class KC_PQ<T> : KC_FIFO<PQ_NODE<T>, T>
{
  protected override int CalcInsertIndex(PQ_NODE<T> node, int[] args)
  {
    int p = 0;

    if (args != null && args.Length > 0)
    {
      p = args[0];
    }
    // A reused node keeps its old priority, so repeated pushes of a key add up: pushing "a" with 2
    // and then 3 leaves p at 5.
    node.p += p;
    p = 0;
    for (; p < this.count; ++p)
    {
      PQ_NODE<T> cNode = this.cache[p];
      // The node goes before the first strictly greater priority, so ties land after existing
      // nodes: with priorities [1, 3], a node of 3 goes to index 2 and one of 2 to index 1.
      if (node.p < cNode.p)
      {
        break;
      }
    }

    return p;
  }
}

class KC_LRU<T> : KC_PQ<T>
{
  public override void Push(string key, T data, params int[] args)
  {
    // Priority is forced to grow by one per push, but the override below appends, so position
    // alone encodes recency.
    base.Push(key, data, new int[]{1});
  }

  protected override int CalcInsertIndex(PQ_NODE<T> node, int[] args)
  {
    return this.count;
  }

  public override T GetCache(string key)
  {
    T data = base.GetCache(key);
    if (this.lastIndex >= 0)
    {
      PQ_NODE<T> node = this.cache[this.lastIndex];
      this.cache.RemoveAt(this.lastIndex);
      // A hit moves to the end, leaving the least recently used entry at the front: with [a, b, c]
      // and cap 3, GetCache("a") gives [b, c, a], and pushing d then evicts b.
      this.cache.Add(node);
      // lastIndex follows the moved node, so a Push straight after this lookup removes the node
      // from its new place.
      this.lastIndex = this.cache.Count - 1;
    }
    return data;
  }
}

}
