/*
 * A UI mesh effect that scales each of a quad's four vertex positions per axis, about the
 * graphic's local origin, by a factor blended from the matching from entry to the matching to
 * entry by curValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelviTor
{
    /// <summary>
    /// 四角頂点変更
    /// </summary>
    public class QuadImageMeshEffect : BaseMeshEffect
    {
        public Vector2[] from = new Vector2[]{ new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f)};
        public Vector2[] to = new Vector2[]{ new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f)};

        /// <summary>
        /// Blend weight, clamped by Vector2.Lerp to 0..1; at 0.5 the defaults give a factor of
        /// (0.75, 0.75), so a vertex at (100, 50) moves to (75, 37.5).
        /// </summary>
        public float curValue;

        protected QuadImageMeshEffect()
        {
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            // Only a four-vertex quad is changed; any other mesh passes through unchanged, and
            // from and to need at least four entries.
            if (vh.currentVertCount != 4)
                return;

            UIVertex[] vs = new UIVertex[4];
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vs[i], i);
                
                var pos = vs[i].position;
                var f = Vector2.Lerp(from[i], to[i], curValue);
                
                vs[i].position = new Vector3(pos.x * f.x, pos.y * f.y, pos.z);
                
                vh.SetUIVertex(vs[i], i);
            }
        }
    }
}
