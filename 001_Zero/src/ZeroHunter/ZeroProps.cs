/*
 * Builds small prop meshes from embedded resources in a tagged binary layout and colours them
 * through a four-pixel palette texture, not per-vertex colours. The meshes and the shared material
 * are created on first use and cached in static fields. Bolt and Hook spawn a new unshadowed child
 * object that shares them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZeroHunter
{
    // Small palette-coloured props: bolt and grapple hook.
    public static class ZeroProps
    {
        /// <summary>
        /// Each entry becomes one pixel of the palette texture, and triangle group n takes colour
        /// n.
        /// </summary>
        private static readonly Color[] palette = {
            new Color(0.80f, 0.82f, 0.86f), new Color(0.085f, 0.085f, 0.10f),
            new Color(0.66f, 0.05f, 0.08f), new Color(0.62f, 0.64f, 0.68f)
        };
        private static Mesh bolt, hook;
        private static Material material;

        private static Mesh Load(string resource)
        {
            // Throws if the resource is absent or its tag does not match.
            using (Stream stream = typeof(ZeroProps).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) throw new System.Exception("Missing " + resource);
                using (BinaryReader r = new BinaryReader(stream))
                {
                    if (new string(r.ReadChars(4)) != "ZPRP") throw new System.Exception("Bad prop " + resource);
                    // After the tag come the vertex count and group count, then six floats per
                    // vertex for position and normal. Each group follows with a triangle count and
                    // three indices per triangle.
                    int vertices = r.ReadInt32(), groups = r.ReadInt32();
                    Vector3[] points = new Vector3[vertices], normals = new Vector3[vertices];
                    for (int i = 0; i < vertices; i++)
                    {
                        points[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    }
                    Vector2[] uvs = new Vector2[vertices];
                    List<int> triangles = new List<int>();
                    for (int group = 0; group < groups; group++)
                    {
                        int count = r.ReadInt32();
                        for (int i = 0; i < count * 3; i++)
                        {
                            int index = r.ReadInt32();
                            triangles.Add(index);
                            // For group 2 of 4, u is 0.625, the centre of the third pixel. A
                            // vertex shared by two groups keeps the later group's colour. An
                            // unreferenced vertex keeps u = 0, which is the first colour. Groups
                            // past the last colour clamp to the final pixel.
                            uvs[index] = new Vector2((group + 0.5f) / palette.Length, 0.5f);
                        }
                    }
                    Mesh mesh = new Mesh { name = resource, vertices = points, normals = normals, uv = uvs, triangles = triangles.ToArray() };
                    mesh.RecalculateBounds();
                    mesh.RecalculateTangents();
                    // Passing false keeps the mesh data readable on the CPU.
                    mesh.UploadMeshData(false);
                    return mesh;
                }
            }
        }

        private static Material Material()
        {
            // If the cached material has been destroyed, this test fails and a new material and
            // texture are built.
            if (material) return material;
            Texture2D palette2D = new Texture2D(palette.Length, 1, TextureFormat.RGBA32, false)
                { name = "ZeroPropPalette", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            palette2D.SetPixels(palette);
            // Passing true for the second argument makes the texture non-readable after upload.
            palette2D.Apply(false, true);
            material = ZeroGeometry.Mat("ZeroPropPalette", Color.white, false, 0.35f);
            // The palette is only applied when the material's shader exposes _MainTex.
            if (material.HasProperty("_MainTex")) material.SetTexture("_MainTex", palette2D);
            return material;
        }

        private static Transform Place(Transform parent, string name, Mesh mesh, float scale)
        {
            GameObject model = new GameObject(name);
            model.layer = parent.gameObject.layer;
            // worldPositionStays false puts the model at the parent's origin, with the parent's
            // orientation and its layer.
            model.transform.SetParent(parent, false);
            model.transform.localScale = Vector3.one * scale;
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = model.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Material();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return model.transform;
        }

        public static Transform Bolt(Transform parent, bool heavy)
        {
            if (!bolt) bolt = Load("Zero.Bolt.zprop");
            // A heavy bolt reuses the same mesh, scaled by 1.35.
            return Place(parent, "ZeroBoltModel", bolt, heavy ? 1.35f : 1f);
        }

        public static Transform Hook(Transform parent)
        {
            if (!hook) hook = Load("Zero.Hook.zprop");
            return Place(parent, "ZeroHookModel", hook, 1.25f);
        }
    }
}
