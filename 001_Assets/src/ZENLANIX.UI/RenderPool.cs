/*
 * Keeps two stacks of parked render objects, one of SpriteRenderers and one of UIMesh objects. A
 * Create call pops a parked one and reactivates it, or builds a new game object when none is left.
 * A Delete call blanks the object, deactivates it and pushes it back for reuse. Callers must
 * delete each object only once, because a second push would hand the same object to two later
 * Create calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZENLANIX.UI
{
    // Reuses the render objects that widgets create and drop while they are enabled and disabled.
    public static class RenderPool
    {
        private static Stack<SpriteRenderer> sprites_ = new Stack<SpriteRenderer>();
        private static Stack<UIMesh> meshes_ = new Stack<UIMesh>();

        public static SpriteRenderer CreateSprite()
        {
            // Unity objects destroyed while parked compare equal to null, so such entries are
            // dropped and the loop keeps popping until it finds a live one.
            while (sprites_.Count > 0)
            {
                SpriteRenderer r = sprites_.Pop();
                if (r != null)
                {
                    r.gameObject.SetActive(true);
                    return r;
                }
            }
            GameObject go = new GameObject("UISprite");
            return go.AddComponent<SpriteRenderer>();
        }

        public static void DeleteSprite(SpriteRenderer render)
        {
            if (render == null) return;
            // Clearing the sprite means a reused renderer starts out showing nothing.
            render.sprite = null;
            render.gameObject.SetActive(false);
            sprites_.Push(render);
        }

        public static UIMesh CreateUIMesh()
        {
            while (meshes_.Count > 0)
            {
                UIMesh m = meshes_.Pop();
                if (m != null)
                {
                    m.gameObject.SetActive(true);
                    return m;
                }
            }
            GameObject go = new GameObject("UIMesh");
            // The MeshRenderer is added before UIMesh so that UIMesh.material and sortingOrder
            // find a renderer on the same object.
            go.AddComponent<MeshRenderer>();
            return go.AddComponent<UIMesh>();
        }

        public static void DeleteUIMesh(UIMesh mesh)
        {
            if (mesh == null) return;
            // Emptying the vertex, uv and colour lists means a reused mesh starts with no quads.
            mesh.Clear();
            mesh.gameObject.SetActive(false);
            meshes_.Push(mesh);
        }
    }
}
