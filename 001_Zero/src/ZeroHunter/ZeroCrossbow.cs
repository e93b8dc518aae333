/*
 * Builds a small crossbow model as a hierarchy of procedural mesh pieces under a new root and
 * returns that root. Build lays out every part in the root's local space using shared ZeroGeometry
 * helpers plus two local generators: Prism for tapered octagonal bodies and Ribbon for flat strips
 * along a path. Parts that appear on both sides come from one loop over side = -1 and 1. The three
 * materials are created on first use and cached in static fields, so every built crossbow shares
 * them.
 */
using UnityEngine;
using static ZeroHunter.ZeroGeometry;

namespace ZeroHunter
{
    public static class ZeroCrossbow
    {
        private static Material bodyMaterial;
        private static Material metalMaterial;
        private static Material accentMaterial;

        /// <summary>
        /// ?? returns the cached material when one exists; otherwise the assignment creates it once
        /// and returns it.
        /// </summary>
        private static Material Body() => bodyMaterial ??
            (bodyMaterial = Mat("ZeroCompoundBody", new Color(0.10f, 0.115f, 0.125f), false, 0.55f));
        private static Material Metal() => metalMaterial ??
            (metalMaterial = Mat("ZeroIconSilver", new Color(0.760f, 0.790f, 0.810f), false, 0.85f));
        private static Material Accent() => accentMaterial ??
            (accentMaterial = Mat("ZeroIconBurgundy", new Color(0.380f, 0.055f, 0.085f), false, 0.40f));

        public static Transform Build(Transform parent, string name)
        {
            Transform root = Root(parent, name, Vector3.zero, Quaternion.identity);
            Material body = Body(), metal = Metal(), accent = Accent();

            // The grip is lofted through three points from bottom to top, with one size pair per
            // point.
            Loft(root, "LeatherGrip", new[] {
                new Vector3(0,-0.145f,0.005f), new Vector3(0,-0.085f,0.025f), new Vector3(0,-0.015f,0.045f)},
                new[] { new Vector2(0.025f,0.025f), new Vector2(0.023f,0.022f), new Vector2(0.028f,0.027f)}, 10, accent, false);
            // Five thin rings each step up 0.021 and forward 0.005; for example, ring 4 runs from
            // y -0.048 to -0.043.
            for (int i = 0; i < 5; i++)
                Loft(root, "GripWrap" + i, new[] {
                    new Vector3(0,-0.132f + i*0.021f,0.010f+i*0.005f), new Vector3(0,-0.127f + i*0.021f,0.010f+i*0.005f)},
                    new[] { new Vector2(0.026f,0.024f), new Vector2(0.026f,0.024f)}, 10, body, false);

            // Four points give three consecutive guard beams: 0 to 1, 1 to 2 and 2 to 3.
            Vector3[] guard = {
                new Vector3(0,-0.018f,0.041f), new Vector3(0,-0.082f,0.063f),
                new Vector3(0,-0.080f,0.142f), new Vector3(0, 0.025f,0.142f)};
            for (int i = 0; i < 3; i++) Beam(root, "TriggerGuard" + i, guard[i], guard[i+1], 0.012f, 0.009f, metal);
            Beam(root, "Trigger", new Vector3(0,0.010f,0.094f), new Vector3(0,-0.037f,0.079f), 0.012f, 0.007f, metal);

            // The arrays give each cross-section's z position and X/Y half-extents; for example,
            // the receiver is 0.041 wide at z -0.07 and narrows to 0.022 at z 0.235.
            Prism(root, "ShortReceiver", new[]{-0.11f,-0.07f,0.120f,0.235f}, new[]{.031f,.041f,.037f,.022f}, new[]{.029f,.037f,.029f,.022f}, 0.051f, body);
            Prism(root, "CompactRail", new[]{-0.09f,0.10f,0.295f,0.350f}, new[]{.018f,.021f,.014f,.008f}, new[]{.010f,.009f,.008f,.004f}, 0.094f, metal);
            // side flips the X sign so each part is placed once on the left and once on the right.
            foreach (int side in new[] { -1, 1 })
            {
                Ribbon(root, "SilverLimb" + side, new[] {
                    new Vector3(side*0.024f,0.060f,0.170f), new Vector3(side*0.095f,0.070f,0.230f),
                    new Vector3(side*0.145f,0.071f,0.255f), new Vector3(side*0.185f,0.066f,0.205f)},
                    new[]{.026f,.024f,.020f,.012f}, .022f, metal);
                Ribbon(root, "LimbInset" + side, new[] {
                    new Vector3(side*0.045f,0.076f,0.183f), new Vector3(side*0.097f,0.085f,0.226f),
                    new Vector3(side*0.142f,0.085f,0.247f)}, new[]{.009f,.009f,.007f}, .004f, body);
                Beam(root, "Brace" + side, new Vector3(side*.034f,.047f,.100f), new Vector3(side*.180f,.055f,.205f), .009f,.009f,body);
                // The rotations also use side, so angled pieces mirror instead of turning the same
                // way on both sides.
                Box(root, "SilverReceiverPlate" + side, new Vector3(side*.035f,.062f,.025f), new Vector3(.014f,.048f,.110f), metal, Quaternion.Euler(0,side*8f,0));
                Box(root, "BurgundyLatch" + side, new Vector3(side*.044f,.064f,.040f), new Vector3(.005f,.018f,.031f), accent, Quaternion.identity);
                Box(root, "LimbCollar" + side, new Vector3(side*.032f,.063f,.175f), new Vector3(.022f,.035f,.030f), accent, Quaternion.Euler(0,side*28f,0));
            }
            Prism(root, "SilverRearHousing", new[]{-.108f,-.065f,.005f}, new[]{.024f,.034f,.028f}, new[]{.026f,.030f,.026f}, .051f, metal);
            Box(root, "ReceiverSpine", new Vector3(0,.088f,.075f), new Vector3(.014f,.012f,.260f), body, Quaternion.identity);
            Box(root, "GripPommel", new Vector3(0,-.146f,.005f), new Vector3(.050f,.025f,.047f), metal, Quaternion.Euler(-8,0,0));
            // Width 0.185 and z 0.205 match the outer point of each SilverLimb, so the string's
            // ends sit at the limb tips.
            String(root, .185f, .205f);
            Box(root, "RearSight", new Vector3(0,.108f,-.055f), new Vector3(.039f,.011f,.013f), metal, Quaternion.identity);
            // The bolt is built under its own root and then scaled to three quarters of its size.
            Transform bolt = Root(root, "LoadedBolt", new Vector3(0,.115f,.246f), Quaternion.identity);
            ZeroProps.Bolt(bolt, false);
            bolt.localScale = Vector3.one * .75f;
            return root;
        }

        /// <summary>
        /// Draws the string as a three-point LineRenderer in local space, with its ends at plus or
        /// minus width and z and its middle drawn back to z -0.06, so it moves with the crossbow
        /// root.
        /// </summary>
        private static void String(Transform root, float width, float z)
        {
            Transform holder = Root(root, "CrossbowString", Vector3.zero, Quaternion.identity);
            LineRenderer line = holder.gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = false; line.positionCount = 3;
            line.SetPositions(new[] { new Vector3(-width,.07f,z), new Vector3(0,.07f,-.06f), new Vector3(width,.07f,z) });
            line.startWidth = line.endWidth = .003f;
            line.sharedMaterial = Dark;
        }

        private static void Prism(Transform root, string name, float[] z, float[] x, float[] y, float centre, Material material)
        {
            System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
            // The octagon has corners cut at 0.7 and is scaled per section by the X and Y
            // half-extents, so z, x and y must be the same length.
            Vector2[] profile = { new Vector2(-.7f,-1), new Vector2(.7f,-1), new Vector2(1,-.7f), new Vector2(1,.7f),
                                  new Vector2(.7f,1), new Vector2(-.7f,1), new Vector2(-1,.7f), new Vector2(-1,-.7f) };
            for (int section = 0; section < z.Length; section++)
                foreach (Vector2 point in profile)
                    vertices.Add(new Vector3(point.x*x[section], centre + point.y*y[section], z[section]));
            for (int section = 0; section < z.Length - 1; section++)
                for (int i = 0; i < 8; i++)
                {
                    // a and bLeft are neighbouring profile points on one ring, c and d are the
                    // same points on the next ring, and the two triangles fill that quad; for
                    // example, section 0, i 7 gives a 7, bLeft 0, c 15 and d 8.
                    int a = section*8 + i, bLeft = section*8 + ((i+1)%8), c = a + 8, d = bLeft + 8;
                    triangles.AddRange(new[] {a,d,c,a,bLeft,d});
                }
            // Each end cap is a fan from its ring's first vertex, six triangles covering the
            // octagon, with the end cap's order reversed so the caps face opposite ways; four
            // sections give 32 vertices, 48 side triangles and 12 cap triangles.
            for (int i = 1; i < 7; i++)
            {
                triangles.AddRange(new[] {0,i+1,i});
                int start = (z.Length-1)*8;
                triangles.AddRange(new[] {start,start+i,start+i+1});
            }
            ZeroGeometry.Mesh(root, name, vertices.ToArray(), triangles.ToArray(), material);
        }

        private static void Ribbon(Transform root, string name, Vector3[] points, float[] widths, float thickness, Material material)
        {
            System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
            for (int i = 0; i < points.Length; i++)
            {
                // The direction at each point spans its neighbours on both sides, clamped at the
                // ends, so the strip turns smoothly along the path.
                Vector3 direction = (points[Mathf.Min(points.Length-1,i+1)] - points[Mathf.Max(0,i-1)]).normalized;
                // The width lies across the path in the horizontal plane and the thickness runs
                // along local up, giving each point a four-vertex rectangular cross-section.
                Vector3 width = Vector3.Cross(Vector3.up, direction).normalized * widths[i];
                Vector3 normal = Vector3.up * thickness * .5f;
                vertices.Add(points[i]-width-normal); vertices.Add(points[i]+width-normal);
                vertices.Add(points[i]+width+normal); vertices.Add(points[i]-width+normal);
            }
            for (int section = 0; section < points.Length - 1; section++)
                for (int i = 0; i < 4; i++)
                {
                    int a = section*4+i, bLeft = section*4+((i+1)%4), c=a+4, d=bLeft+4;
                    triangles.AddRange(new[] {a,d,c,a,bLeft,d});
                }
            // Two triangles close each end of the strip.
            triangles.AddRange(new[] {0,2,1,0,3,2});
            int end = (points.Length-1)*4; triangles.AddRange(new[] {end,end+1,end+2,end,end+2,end+3});
            ZeroGeometry.Mesh(root, name, vertices.ToArray(), triangles.ToArray(), material);
        }
    }
}
