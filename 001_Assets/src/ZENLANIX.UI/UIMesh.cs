/*
 * A widget fills the three parallel vertex, uv and colour lists through AddQuad, and Clear empties
 * them. The material and sortingOrder properties go straight to the Renderer on the same object,
 * which RenderPool adds as a MeshRenderer.
 */
using UnityEngine;

namespace ZENLANIX.UI
{
    // A free-standing mesh object that a widget fills with quads (labels, sliced sprites, textures).
    public class UIMesh : MonoBehaviour
    {
        public BetterList<Vector3> verts = new BetterList<Vector3>();
        public BetterList<Vector2> uvs = new BetterList<Vector2>();
        public BetterList<Color32> cols = new BetterList<Color32>();

        private Material material_;

        public Material material
        {
            get { return material_; }
            set
            {
                material_ = value;
                // Sets the renderer's sharedMaterial as well, and so needs a Renderer on this
                // object.
                renderer.sharedMaterial = value;
            }
        }

        public int sortingOrder
        {
            get { return renderer.sortingOrder; }
            set { renderer.sortingOrder = value; }
        }

        public void Clear()
        {
            verts.Clear();
            uvs.Clear();
            cols.Clear();
        }

        public void AddQuad(Rect rect, Rect uv, Color color)
        {
            // The corners go top-left, top-right, bottom-right, bottom-left with y up, and the uvs
            // follow the same order. Each quad adds four entries to every list, so the lists stay
            // the same length.
            verts.Add(new Vector3(rect.xMin, rect.yMax, 0f));
            verts.Add(new Vector3(rect.xMax, rect.yMax, 0f));
            verts.Add(new Vector3(rect.xMax, rect.yMin, 0f));
            verts.Add(new Vector3(rect.xMin, rect.yMin, 0f));
            uvs.Add(new Vector2(uv.xMin, uv.yMax));
            uvs.Add(new Vector2(uv.xMax, uv.yMax));
            uvs.Add(new Vector2(uv.xMax, uv.yMin));
            uvs.Add(new Vector2(uv.xMin, uv.yMin));
            for (int i = 0; i < 4; ++i) cols.Add(color);
        }

        public void ChangeColor(Color color)
        {
            // Recolours every vertex added so far in place, up to cols.size, without touching
            // positions or uvs.
            for (int i = 0; i < cols.size; ++i) cols.buffer[i] = color;
        }

        // The stand-in draws nothing: the vertex data is the mesh.
        public void UpdateMesh()
        {
        }
    }
}
