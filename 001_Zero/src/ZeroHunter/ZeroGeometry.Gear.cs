/*
 * Assembles character gear under a given parent from ZeroGeometry primitives. Crossbow and Bolt
 * hand off to ZeroCrossbow, ZeroProps and ZeroFx. Hood builds cloth, brow, mask, two eye slits and
 * a scarf, and Tail builds one split coat panel with trimmed edges for a side. Hood and Tail
 * generate their own grids of vertices and emit every quad in both windings, so the cloth is
 * visible from either side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter {
    public static partial class ZeroGeometry {
        public static Transform Crossbow(Transform parent, string name) {
            return ZeroCrossbow.Build(parent, name);
        }

        public static void Bolt(Transform root, bool heavy, bool emitTrail = true, bool fletching = true) {
            Transform body = ZeroProps.Bolt(root, heavy);
            // Enlarges whatever transform ZeroProps.Bolt returns by 1.35 on top of its existing
            // scale.
            body.localScale *= 1.35f;
            // The trail goes on the root object, not on the scaled body.
            if (emitTrail) ZeroFx.Trail(root.gameObject, heavy);
        }

        public static void Hood(Transform parent) {
            Transform r = Root(parent, "ZeroHood", Vector3.zero, Quaternion.identity);
            // Five rings of the hood from bottom to top, each with its own height (y), half-width
            // (xh) and depth (zd).
            float[] y = { -0.18f, -0.06f, 0.11f, 0.25f, 0.31f };
            float[] xh = { 0.19f, 0.235f, 0.255f, 0.19f, 0.085f };
            float[] zd = { 0.15f, 0.22f, 0.235f, 0.19f, 0.085f };
            List<Vector3> vertices = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int ring = 0; ring < y.Length; ring++)
                for (int step = 0; step <= 16; step++) {
                    // The 17 vertices sweep 65° to 295° with x = sin and z = cos, leaving the 130°
                    // around +z open for the face.
                    float a = Mathf.Lerp(65f, 295f, step / 16f) * Mathf.Deg2Rad;
                    vertices.Add(new Vector3(Mathf.Sin(a) * xh[ring], y[ring], Mathf.Cos(a) * zd[ring]));
                }
            for (int ring = 0; ring < y.Length - 1; ring++)
                for (int step = 0; step < 16; step++) {
                    // The ring stride is 17 because step runs from 0 to 16 inclusive and the arc
                    // is not closed. b and d are the next step along.
                    int a = ring * 17 + step, b = a + 1, c = a + 17, d = c + 1;
                    // The last two triangles repeat the quad in reverse winding.
                    tris.AddRange(new int[] { a, c, d, a, d, b, d, c, a, b, d, a });
                }
            Mesh(r, "HoodCloth", vertices.ToArray(), tris.ToArray(), Cloth);

            // Six brow points; the second half of the index list repeats the first four triangles
            // reversed.
            Mesh(r, "Brow", new Vector3[] { new Vector3(-0.19f, 0.16f, 0.16f), new Vector3(0f, 0.215f, 0.29f), new Vector3(0.19f, 0.16f, 0.16f), new Vector3(-0.13f, 0.27f, 0.08f), new Vector3(0f, 0.31f, 0.14f), new Vector3(0.13f, 0.27f, 0.08f) }, new int[] { 0, 3, 4, 0, 4, 1, 1, 4, 5, 1, 5, 2, 4, 3, 0, 1, 4, 0, 5, 4, 1, 2, 5, 1 }, Cloth);
            Loft(r, "Mask", new Vector3[] { new Vector3(0f, -0.16f, 0.02f), new Vector3(0f, -0.08f, 0.025f), new Vector3(0f, 0.1f, 0.015f), new Vector3(0f, 0.16f, 0f) }, new Vector2[] { new Vector2(0.10f, 0.10f), new Vector2(0.145f, 0.13f), new Vector2(0.145f, 0.13f), new Vector2(0.10f, 0.08f) }, 12, Dark);
            // The side value of −1 or 1 mirrors each slit's x offset and its yaw and roll.
            foreach (int side in new int[] { -1, 1 })
                Box(r, "EyeSlit", new Vector3(side * 0.062f, 0.07f, 0.175f), new Vector3(0.064f, 0.012f, 0.009f), Glow, Quaternion.Euler(0f, side * 12f, side * -7f));
            Loft(r, "Scarf", new Vector3[] { new Vector3(0f, -0.20f, 0f), new Vector3(0f, -0.12f, 0f) }, new Vector2[] { new Vector2(0.19f, 0.16f), new Vector2(0.18f, 0.15f) }, 12, Dark);
        }

        public static Transform Tail(Transform parent, string name, int side) {
            Transform r = Root(parent, name, new Vector3(side * 0.17f, -0.02f, -0.11f), Quaternion.identity);
            // Four rows from the shoulder down, each with a left edge, a slightly raised and
            // recessed middle, and a right edge, with half-width xs.
            float[] y = { 0f, -0.25f, -0.52f, -0.82f }, xs = { 0.16f, 0.18f, 0.20f, 0.13f };
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            for (int i = 0; i < 4; i++) {
                // Each lower row drifts sideways by side × 0.025 and back by 0.045, so the panel
                // trails outward and behind.
                float x = xs[i], side2 = side * i * 0.025f, z = -i * 0.045f;
                v.Add(new Vector3(side2 - x, y[i], z)); v.Add(new Vector3(side2, y[i] + 0.015f, z - 0.035f)); v.Add(new Vector3(side2 + x, y[i], z));
            }
            for (int i = 0; i < 3; i++) for (int s = 0; s < 2; s++) {
                // Rows have a stride of 3, and each row pair forms two quads (left and right
                // halves) in both windings.
                int a = i * 3 + s, b = a + 1, c = a + 3, d = c + 1;
                t.AddRange(new int[] { a, c, d, a, d, b, d, c, a, b, d, a });
            }
            Mesh(r, "SplitCoatPanel", v.ToArray(), t.ToArray(), Cloth);
            // v[0] and v[9] are the left edge of the top and bottom rows; v[2] and v[11] are the
            // right edge.
            Beam(r, "CoatEdge", v[0], v[9], 0.012f, 0.006f, Trim);
            Beam(r, "CoatEdge", v[2], v[11], 0.012f, 0.006f, Trim);
            return r;
        }
    }
}
