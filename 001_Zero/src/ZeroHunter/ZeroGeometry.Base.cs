/*
 * Builds materials and simple meshes at runtime for the hunter's props. Mat makes materials, Root
 * makes child transforms, and Mesh turns vertex and triangle arrays into a rendered child object.
 * Box, Beam and Loft compute vertices and feed them to Mesh. The five palette materials are made
 * on first access and cached in static fields. Template should therefore be set before any of them
 * is read, because cached materials keep whatever they were first built from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZeroHunter {
    public static partial class ZeroGeometry {
        /// <summary>
        /// When assigned, Mat clones this material instead of looking up a shader by name.
        /// </summary>
        public static Material Template;

        /// <summary>
        /// These stay null until their property is first read, then hold that one instance for
        /// every later caller.
        /// </summary>
        private static Material cloth, dark, steel, trim, glow;
        public static Material Cloth { get { return cloth ?? (cloth = Mat("ZeroBurgundy", new Color(0.43f, 0.205f, 0.215f), false, 0.05f)); } }
        public static Material Dark => dark ?? (dark = Mat("ZeroLeather", new Color(0.045f, 0.043f, 0.052f), false, 0.05f));
        public static Material Steel => steel ?? (steel = Mat("ZeroSteel", new Color(0.57f, 0.61f, 0.65f), false, 0.8f));
        public static Material Trim => trim ?? (trim = Mat("ZeroAntiqueSilver", new Color(0.33f, 0.28f, 0.24f), false, 0.7f));
        public static Material Glow => glow ?? (glow = Mat("ZeroCrimsonGlow", new Color(0.9f, 0.12f, 0.16f), true, 0.05f));

        public static Material Mat(string name, Color color, bool emissive = false, float spec = 0.05f) {
            // Shader.Find returns null for an unknown name, so the ?? falls back to Unity's
            // built-in Standard shader.
            Material m = Template ? new Material(Template) : new Material(Shader.Find("Hopoo Games/Deferred/Standard") ?? Shader.Find("Standard"));
            m.name = name;
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", Texture2D.whiteTexture);
            if (m.HasProperty("_Color")) m.SetColor("_Color", color);
            if (m.HasProperty("_NormalTex")) m.SetTexture("_NormalTex", null);
            // EmTex alone multiplies emission by zero; point it at white and drive emission by _EmColor.
            if (m.HasProperty("_EmTex")) m.SetTexture("_EmTex", emissive ? Texture2D.whiteTexture : Texture2D.blackTexture);
            if (m.HasProperty("_EmColor")) m.SetColor("_EmColor", color);
            // Only emissive materials get a nonzero power, so non-glowing ones show no emission
            // even though _EmColor is set.
            if (m.HasProperty("_EmPower")) m.SetFloat("_EmPower", emissive ? 1.8f : 0f);
            if (m.HasProperty("_SpecularStrength")) m.SetFloat("_SpecularStrength", spec);
            // For example, Steel (0.8) and Trim (0.7) get exponent 15, while Cloth, Dark and Glow
            // (0.05) get 2.
            if (m.HasProperty("_SpecularExponent")) m.SetFloat("_SpecularExponent", spec > 0.1f ? 15 : 2);
            return m;
        }

        public static Transform Root(Transform parent, string name, Vector3 position, Quaternion rotation) {
            GameObject g = new GameObject(name);
            // Passing false for worldPositionStays makes the position and rotation below relative
            // to the parent.
            g.transform.SetParent(parent, false); g.transform.localPosition = position; g.transform.localRotation = rotation;
            return g.transform;
        }

        public static MeshRenderer Mesh(Transform parent, string name, Vector3[] vertices, int[] triangles, Material material) {
            Mesh m = new Mesh(); m.name = name;
            m.vertices = vertices; m.triangles = triangles;
            Vector2[] uv = new Vector2[vertices.Length];
            // UVs are taken straight from each vertex's x and y, so a face lying edge-on to the XY
            // plane gets a stretched mapping.
            for (int i = 0; i < uv.Length; i++) uv[i] = new Vector2(vertices[i].x, vertices[i].y);
            // Normals are averaged over shared vertices, which is why Box gives every face its own
            // corners to stay flat-shaded.
            m.uv = uv; m.RecalculateNormals(); m.RecalculateBounds();
            Transform t = Root(parent, name, Vector3.zero, Quaternion.identity);
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer r = t.gameObject.AddComponent<MeshRenderer>();
            r.sharedMaterial = material; r.shadowCastingMode = ShadowCastingMode.On;
            return r;
        }

        public static Transform Box(Transform parent, string name, Vector3 center, Vector3 size, Material material, Quaternion rotation) {
            Transform t = Root(parent, name, center, rotation);
            List<Vector3> verts = new List<Vector3>(); List<int> tris = new List<int>();
            // Each row lists the four corners of one face in winding order. Corner indices use bit
            // 0 for x, bit 1 for y and bit 2 for z.
            int[,] faces = { { 0, 2, 3, 1 }, { 4, 5, 7, 6 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 4, 6, 2 }, { 1, 3, 7, 5 } };
            Vector3[] unit = new Vector3[8];
            // For example, i = 5 (binary 101) gives the corner (0.5, -0.5, 0.5).
            for (int i = 0; i < 8; i++) unit[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            for (int f = 0; f < 6; f++) {
                // Each face adds four fresh vertices, 24 in all, and the indices for a face start
                // at the current count.
                int baseIndex = verts.Count;
                for (int v = 0; v < 4; v++) verts.Add(Vector3.Scale(unit[faces[f, v]], size));
                // The quad is split into triangles (0,1,2) and (0,2,3).
                tris.AddRange(new int[] { baseIndex, baseIndex + 1, baseIndex + 2, baseIndex, baseIndex + 2, baseIndex + 3 });
            }
            Mesh(t, name + "Geometry", verts.ToArray(), tris.ToArray(), material);
            return t;
        }

        public static void Beam(Transform parent, string name, Vector3 a, Vector3 b, float width, float thickness, Material material) {
            // The box's local z axis runs from a to b: it is centred at the midpoint, its depth is
            // the distance, and LookRotation turns z along b − a.
            Box(parent, name, (a + b) * 0.5f, new Vector3(width, thickness, Vector3.Distance(a, b)), material, Quaternion.LookRotation(b - a));
        }

        /// <summary>
        /// Builds one ring per center in the XZ plane, with x and z radii from the matching radii
        /// entry, so radii must be at least as long as centers. Ring s, step i is vertex s *
        /// segments + i. Without diamond every angle is shifted 22.5°. Ring vertices are shared by
        /// the sides and caps, so normals come out smoothed.
        /// </summary>
        public static MeshRenderer Loft(Transform parent, string name, Vector3[] centers, Vector2[] radii, int segments, Material material, bool diamond = false) {
            List<Vector3> verts = new List<Vector3>(); List<int> tris = new List<int>();
            for (int s = 0; s < centers.Length; s++)
                for (int i = 0; i < segments; i++) {
                    float a = (i * 360f / segments + (diamond ? 0f : 22.5f)) * Mathf.Deg2Rad;
                    verts.Add(centers[s] + new Vector3(Mathf.Cos(a) * radii[s].x, 0f, Mathf.Sin(a) * radii[s].y));
                }
            for (int s = 0; s < centers.Length - 1; s++)
                for (int i = 0; i < segments; i++) {
                    // a and b are neighbours on ring s, and c and d are the same positions on ring
                    // s + 1. The modulo joins the last step back to the first.
                    int a = s * segments + i, b = s * segments + (i + 1) % segments, c = a + segments, d = b + segments;
                    tris.AddRange(new int[] { a, c, d, a, d, b });
                }
            // Both ends are fanned with segments − 2 triangles, 10 each for 12 segments. The first
            // fan starts at vertex 0, and the last uses the reversed order so it faces the other
            // way.
            for (int i = 1; i < segments - 1; i++) {
                tris.AddRange(new int[] { 0, i, i + 1 });
                int last = (centers.Length - 1) * segments;
                tris.AddRange(new int[] { last, last + i + 1, last + i });
            }
            return Mesh(parent, name, verts.ToArray(), tris.ToArray(), material);
        }
    }
}
