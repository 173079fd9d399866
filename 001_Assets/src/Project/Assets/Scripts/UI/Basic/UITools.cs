/*
 * Static helpers for the UI layer: cached materials for the sprite and font shaders, bounding
 * rectangles for node trees, layer and hide-flag assignment over a whole subtree, and
 * pixel-to-texture-coordinate conversion. The material caches are static, so every caller shares
 * the same Material instances. A cache entry whose Material has been destroyed is dropped and
 * rebuilt on the next request. The size methods recurse through CaculateNodeSize, and each level
 * shifts its children's rectangles by their framePosition.
 */
namespace ZENLANIX.UI {
    using System.Reflection;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using ZENLANIX;
    using Debug = UnityEngine.Debug;

    public static class UITools
    {
        /// <summary>
        /// Layer 31 is the only bit set in int.MinValue, which UIManager.CreateCamera uses as the
        /// UI camera's culling mask.
        /// </summary>
        public const int UIGameObjectLayer = 31;

        /// <summary>
        /// One scratch property block shared by all callers; whatever one caller leaves in it stays
        /// until the next caller overwrites it.
        /// </summary>
        public static MaterialPropertyBlock tmpPB = new MaterialPropertyBlock(); 

        private static Dictionary<string, Material> materialCache_ = new Dictionary<string, Material>();
        public static Material GetMaterial(string name) {
            Material mat = null;
            // Unity's overloaded null check makes a destroyed Material compare equal to null, so a
            // stale entry is logged, removed and then rebuilt below.
            if (materialCache_.TryGetValue(name, out mat)) {
                if (mat != null) {
                    return mat;
                } else {
                    Debug.LogWarning("Missing Material");
                    materialCache_.Remove(name);
                }
            }

            // When the shader is not found, nothing is cached and null is returned, so the next
            // call searches again.
            Shader shader = Shader.Find(name);
            if (shader != null) {
                mat = new Material(shader);

				// not delete when scene load
				UnityEngine.Object.DontDestroyOnLoad(mat);
                materialCache_.Add(name, mat);
            }

            return mat;
        }

        /// <summary>
        /// Maps an effect number to a shader: 0 gives the plain sprite shader and 1 the grey one,
        /// each with a clipping variant when clip is true; any other value returns null.
        /// </summary>
        public static Material GetMaterial(int effect,bool clip = false) {
            switch (effect) {
            case 0:
                return clip ? GetMaterial("FCUI/SpriteClip") : GetMaterial("FCUI/Sprite");                    
            case 1:
                return clip ? GetMaterial("FCUI/SpriteGreyClip") : GetMaterial("FCUI/SpriteGrey");                    
            }

            return null;
        }

        /// <summary>
        /// Cache entry keyed by the triple of font, clip flag and pool.
        /// </summary>
        private class FontMaterialInfo
        {
            public Font font;
            public bool clip;
            public int pool;
            public Material material;
        }

        private static List<FontMaterialInfo> fontMaterialCache_ = new List<FontMaterialInfo>();
        /// <summary>
        /// All three key parts must match, so one font gets a separate material for each clip mode
        /// and each pool; a new material copies the font material's properties onto the FCUI font
        /// shader.
        /// </summary>
        public static Material GetFontMaterial(Font font, bool clip, int pool = 0) {
            FontMaterialInfo info = fontMaterialCache_.Find(x => x.font == font && x.clip == clip && x.pool == pool);
            // A destroyed material makes the entry unusable, so every entry with the same key is
            // dropped and a fresh one is built.
            if (info != null && info.material == null) {
                fontMaterialCache_.RemoveAll(x => x.font == font && x.clip == clip && x.pool == pool);
                info = null;
                Debug.LogWarning("Missing Material");
            }

            if (info == null) {
                info = new FontMaterialInfo();
                info.font = font;
                info.clip = clip;
                info.pool = pool;

                Shader shader = null;
                if (clip) {
                    shader = Shader.Find("FCUI/FontClip");
                } else {
                    shader = Shader.Find("FCUI/Font");
                }

                // Returns null without adding an entry, so a missing shader is looked up again on
                // every call.
                if (shader == null) {
                    return null;
                }

                info.material = new Material(shader);
                info.material.CopyPropertiesFromMaterial(font.material);
                fontMaterialCache_.Add(info);
            }

            return info.material;
        }

        /// <summary>
        /// Drops every cache entry for the pool, whatever its font or clip flag; only the list
        /// entries are removed here.
        /// </summary>
        public static void RemoveFontMaterial(int pool) {
            fontMaterialCache_.RemoveAll(x => x.pool == pool);
        }
        /// <summary>
        /// Checks only the direct parent transform; a null parent or a parent without a T component
        /// gives null.
        /// </summary>
        public static T GetParent<T>(GameObject obj) where T : UINode
        {
            if (obj.transform.parent == null)
                return null;
            T node = obj.transform.parent.GetComponent<T>();
            if (node != null)
                return node;
            return null;
        }

        /// <summary>
        /// Returns the node's bounds in its own local space. A leaf or a clipping node uses its own
        /// frame, offset by the pivot: pivot (0.5, 0.5) and frameSize (200, 100) give x -100, y
        /// -50, width 200, height 100. Otherwise the result is the union of every active child's
        /// bounds, each shifted by that child's framePosition.
        /// </summary>
        public static Rect CaculateNodeSize(UINode node) {
            // Inverted start rectangle: xMin is 100000 and xMax is -100000, and the same for y, so
            // the first child's edges replace it; if no child is active, this rectangle is
            // returned unchanged.
            Rect rt = new Rect(100000f, 100000f, -200000f, -200000f);
            List<UINode> childs = node.GetChilds();
            if (childs.Count == 0 || node.clip) {
                Vector2 pivot = node.pivot;
                pivot.Scale(node.frameSize);
                rt.x = -pivot.x;
                rt.y = -pivot.y;
                rt.width = node.frameSize.x;
                rt.height = node.frameSize.y;
            } else {
                foreach (var child in childs) {
                    if (!child.gameObject.activeInHierarchy) {
                        continue;
                    }

                    Rect rc = CaculateNodeSize(child);
                    rc.x += child.framePosition.x;
                    rc.y += child.framePosition.y;

                    if (rc.xMin < rt.xMin) {
                        rt.xMin = rc.xMin;
                    }
                    if (rc.yMin < rt.yMin) {
                        rt.yMin = rc.yMin;
                    }
                    if (rc.xMax > rt.xMax) {
                        rt.xMax = rc.xMax;
                    }
                    if (rc.yMax > rt.yMax) {
                        rt.yMax = rc.yMax;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Union of the active children's bounds only, ignoring the node's own frame and clip flag;
        /// with no active children the inverted start rectangle is returned.
        /// </summary>
        public static Rect CaculateChildrenSize(UINode node) {
            Rect rt = new Rect(100000f, 100000f, -200000f, -200000f);
            
            
            List<UINode> childs = node.GetChilds();
            foreach (var child in childs) {
                if (!child.gameObject.activeInHierarchy) {
                    continue;
                }

                Rect rc = CaculateNodeSize(child);
                rc.x += child.framePosition.x;
                rc.y += child.framePosition.y;

                if (rc.xMin < rt.xMin) {
                    rt.xMin = rc.xMin;
                }
                if (rc.yMin < rt.yMin) {
                    rt.yMin = rc.yMin;
                }
                if (rc.xMax > rt.xMax) {
                    rt.xMax = rc.xMax;
                }
                if (rc.yMax > rt.yMax) {
                    rt.yMax = rc.yMax;
                }
            }
            
            return rt;
        }

        /// <summary>
        /// Same union as CaculateChildrenSize, but inactive children are included too.
        /// </summary>
        public static Rect CaculateChildrenSize2(UINode node) {
            Rect rt = new Rect(100000f, 100000f, -200000f, -200000f);
            
            
            List<UINode> childs = node.GetChilds();
            foreach (var child in childs) {
                Rect rc = CaculateNodeSize(child);
                rc.x += child.framePosition.x;
                rc.y += child.framePosition.y;
                
                if (rc.xMin < rt.xMin) {
                    rt.xMin = rc.xMin;
                }
                if (rc.yMin < rt.yMin) {
                    rt.yMin = rc.yMin;
                }
                if (rc.xMax > rt.xMax) {
                    rt.xMax = rc.xMax;
                }
                if (rc.yMax > rt.yMax) {
                    rt.yMax = rc.yMax;
                }
            }
            
            return rt;
        }

        /// <summary>
        /// GetComponentsInChildren with true includes the object itself and its inactive
        /// descendants, so the whole subtree gets the flags.
        /// </summary>
        public static void SetHideFlag(GameObject obj, HideFlags hf) {
            obj.hideFlags = hf;
            Transform[] transforms = obj.GetComponentsInChildren<Transform>(true);
            if (transforms != null) {
                foreach (var t in transforms) {
                    t.gameObject.hideFlags = hf;
                }
            }
        }

        /// <summary>
        /// Covers the whole subtree, inactive objects included, in the same way as SetHideFlag.
        /// </summary>
        public static void SetLayer(GameObject obj, int layer) {
            obj.layer = layer;
            Transform[] transforms = obj.GetComponentsInChildren<Transform>(true);
            if (transforms != null) {
                foreach (var t in transforms) {
                    t.gameObject.layer = layer;
                }
            }
        }

        /// <summary>
        /// Turns a pixel rectangle into normalized texture coordinates with y flipped. For example,
        /// x 0–64 and y 0–32 in a 128×128 texture give xMin 0, xMax 0.5, yMin 1 − 32/128 = 0.75 and
        /// yMax 1. A zero width or height returns the rectangle unchanged.
        /// </summary>
        public static Rect ConvertToTexCoords(Rect rect, int width, int height) {
            Rect final = rect;
            
            if (width != 0f && height != 0f) {
                final.xMin = rect.xMin / width;
                final.xMax = rect.xMax / width;
                final.yMin = 1f - rect.yMax / height;
                final.yMax = 1f - rect.yMin / height;
            }
            
            return final;
        }
    }
}
