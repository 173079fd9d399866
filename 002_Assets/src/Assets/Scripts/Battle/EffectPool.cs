/*
 * Keeps reusable effect objects grouped by name, using each object's active flag to mean in use.
 * GetEffect hands out an inactive instance, AddEffect registers new ones, Update hides active ones
 * when their life runs out, and ReleaseEffect hides active ones early by tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectPool
{
    class EffectInfo
    {
        public float life_;
        public GameObject effect_;
        public string tag_;

        public EffectInfo(GameObject effect, float life, string tag)
        {
            effect_ = effect;
            life_ = life;
            tag_ = tag;
        }

    }

    private Dictionary<string, List<EffectInfo>> objects_ = new Dictionary<string, List<EffectInfo>>();

    /// <summary>
    /// Returns the first inactive instance of the name with its life reset, or null when none; it
    /// does not activate it, so until the caller does, repeated calls return the same object.
    /// </summary>
    public GameObject GetEffect(string name, float life = 1.0f)
    {
        List<EffectInfo> infos = null;
        if(objects_.TryGetValue(name, out infos))
        {
            foreach (var info in infos)
            {
                if(!info.effect_.activeSelf)
                {
                    info.life_ = life;
                    return info.effect_;
                }
            }
        }

        return null;
    }

    public void AddEffect(string name, GameObject effect, float life = 1.0f, string tag = "")
    {
        List<EffectInfo> infos = null;
        if (objects_.TryGetValue(name, out infos))
        {
            infos.Add(new EffectInfo(effect, life, tag));
        }
        else
        {
            infos = new List<EffectInfo>();
            infos.Add(new EffectInfo(effect, life, tag));

            objects_.Add(name, infos);
        }
    }

    /// <summary>
    /// Searches every name and hides only active entries whose tag matches exactly.
    /// </summary>
    public void ReleaseEffect(string tag)
    {
        foreach(var info in objects_)
        {
            var effects = info.Value;
            foreach(var effect in effects)
            {
                if(effect.effect_.activeSelf && effect.tag_ == tag)
                {
                    effect.effect_.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Counts down active entries and hides one when life drops below zero: life 1.0 with ticks of
    /// 0.6 and 0.5 reaches -0.1 and hides on the second tick; exactly 0 waits one more tick.
    /// </summary>
    public void Update(float delta)
    {
        foreach (var info in objects_)
        {
            var effects = info.Value;
            foreach (var effect in effects)
            {
                if (effect.effect_.activeSelf)
                {
                    effect.life_ -= delta;

                    if (effect.life_ < 0.0f)
                    {
                        effect.effect_.SetActive(false);
                    }
                }
            }
        }
    }
}
