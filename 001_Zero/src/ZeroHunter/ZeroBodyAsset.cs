/*
 * Builds a replacement body for a character model from embedded resources: a skinned mesh in a
 * custom binary format and a PNG texture. Both are loaded once by Build and cached in static
 * fields, with the mesh's bone names stored alongside. Build then attaches a new
 * SkinnedMeshRenderer, binds each named bone to a transform found in the model or created for
 * missing coat bones, tells the model's ZeroCloth which coat chains and leg bones to use, and
 * gives it a copy of the source material with the texture swapped in.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZeroHunter;

public static class ZeroBodyAsset
{
	static Mesh mesh;
	static Texture2D texture;
	/// <summary>
	/// Bone names read from the mesh file; they are filled in together with the mesh, and index i
	/// matches bindposes[i] and the bone indices in the vertex weights.
	/// </summary>
	static string[] names;

	static Stream Resource(string name)
	{
		var stream = typeof(ZeroBodyAsset).Assembly.GetManifestResourceStream(name);
        if (stream == null)
            throw new Exception("Missing embedded resource " + name);
		return stream;
	}

	/// <summary>
	/// Reads a fixed layout: the magic "ZMSH", then version, vertex, triangle and bone counts as
	/// Int32, then length-prefixed bone names, one 4x4 bind pose per bone, one vertex record per
	/// vertex and three indices per triangle. Any other magic or version throws.
	/// </summary>
	static Mesh LoadMesh(out string[] boneNames)
    {
		using var reader = new BinaryReader(Resource("Zero.Body.zmesh"));
		if (new string(reader.ReadChars(4)) != "ZMSH")
            throw new Exception("Zero body mesh has an unknown format");
		int version = reader.ReadInt32();
		int vertexCount = reader.ReadInt32();
		int triangleCount = reader.ReadInt32();
		int boneCount = reader.ReadInt32();
        if (version != 1)
            throw new Exception("Zero body mesh version " + version);

		boneNames = new string[boneCount];
        for (int i = 0; i < boneCount; i++)
        {
            int length = reader.ReadInt32();
			// The length prefix counts characters read by the reader, not bytes.
			boneNames[i] = new string(reader.ReadChars(length));
        }

        var poses = new Matrix4x4[boneCount];
        for (int i = 0; i < boneCount; i++)
        {
            var pose = new Matrix4x4();
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    pose[row, column] = reader.ReadSingle();
            poses[i] = pose;
        }

		var points = new Vector3[vertexCount];
		var normals = new Vector3[vertexCount];
		var uvs = new Vector2[vertexCount];
		var weights = new BoneWeight[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            points[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            // Each vertex record is position, normal and UV floats, then four bone indices and
            // then their four weights.
            int bone0 = reader.ReadInt32(), bone1 = reader.ReadInt32();
            int bone2 = reader.ReadInt32(), bone3 = reader.ReadInt32();
            weights[i] = new BoneWeight
            {
                boneIndex0 = bone0,
                boneIndex1 = bone1,
                boneIndex2 = bone2,
                boneIndex3 = bone3,
                weight0 = reader.ReadSingle(),
                weight1 = reader.ReadSingle(),
                weight2 = reader.ReadSingle(),
                weight3 = reader.ReadSingle()
            };
        }
		var indices = new int[triangleCount * 3];
        for (int i = 0; i < indices.Length; i++)
			indices[i] = reader.ReadInt32();

        var sharedMesh = new Mesh { name = "ZeroBody" };
        // Above 65000 vertices 16-bit indices no longer reach every vertex; the format is set
        // before triangles are assigned.
        if (vertexCount > 65000)
            sharedMesh.indexFormat = IndexFormat.UInt32;
        sharedMesh.vertices = points;
        sharedMesh.normals = normals;
        sharedMesh.uv = uvs;
        sharedMesh.boneWeights = weights;
        sharedMesh.bindposes = poses;
        sharedMesh.triangles = indices;
        sharedMesh.RecalculateBounds();
        sharedMesh.RecalculateTangents();
        // Passing false keeps the CPU copy of the mesh readable.
        sharedMesh.UploadMeshData(false);
        return sharedMesh;
	}

	public static Texture2D LoadTexture(string resource = "Zero.Body.png")
	{
		// The 2x2 size is a placeholder that LoadImage replaces with the PNG's own size.
		var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
		using (var png = Resource(resource))
		{
			var buffer = new byte[png.Length];
			int length = 0;
			// Stream.Read may return fewer bytes than asked, so reading continues until the buffer
			// is full.
			while (length < buffer.Length)
				length += png.Read(buffer, length, buffer.Length - length);
			ImageConversion.LoadImage(texture, buffer);
		}
		texture.name = "ZeroBody";
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Trilinear;
		texture.anisoLevel = 4;
		// Rebuilds mipmaps and then drops the CPU copy, so the texture can no longer be read or
		// edited from script.
		texture.Apply(true, true);
		return texture;
	}

	public static SkinnedMeshRenderer Build(Transform model)
    {
        if (!mesh)
            mesh = LoadMesh(out names);
		if (!texture)
			texture = LoadTexture();

        // When the model has a CommandoMesh, the new body takes its parent, local transform, root
        // bone and material; otherwise it hangs directly under the model.
        var sourceMesh = ZeroModel.Find(model, "CommandoMesh");
		var source = sourceMesh ? sourceMesh.GetComponent<SkinnedMeshRenderer>() : null;
		var gameObject = new GameObject("ZeroBodyMesh") { layer = model.gameObject.layer };
		gameObject.transform.SetParent(sourceMesh ? sourceMesh.parent : model, false);
        if (sourceMesh)
        {
            gameObject.transform.localPosition = sourceMesh.localPosition;
            gameObject.transform.localRotation = sourceMesh.localRotation;
            gameObject.transform.localScale = sourceMesh.localScale;
        }

        var renderer = gameObject.AddComponent<SkinnedMeshRenderer>();
		var bones = new Transform[names.Length];
        var pelvis = ZeroModel.Find(model, "pelvis");
        for (int i = 0; i < names.Length; i++)
        {
            bones[i] = ZeroModel.Find(model, names[i]);
            if (!bones[i])
            {
                // Coat bones the model lacks are created at their bind position: the body object's
                // world matrix times the inverse bind pose gives the bone's world pose. Segment
                // "0" hangs under pelvis, or under the model if pelvis is not found; any other
                // segment hangs under bones[i - 1], so each chain must be listed in order,
                // starting with its ".0" segment.
                if (names[i].StartsWith("coat."))
                {
                    var attached = new GameObject(names[i]).transform;
                    var pose = gameObject.transform.localToWorldMatrix * mesh.bindposes[i].inverse;
                    string part = names[i].Substring(names[i].LastIndexOf('.') + 1);
                    attached.SetParent(part == "0" ? pelvis ?? model : bones[i - 1], false);
                    attached.position = pose.MultiplyPoint3x4(Vector3.zero);
                    attached.rotation = pose.rotation;
                    bones[i] = attached;
                }
                else
                {
                    Debug.LogWarning("Zero body: bone " + names[i] + " not found");
                    // Vertices weighted to a missing non-coat bone then follow ROOT, or the model
                    // itself.
                    bones[i] = ZeroModel.Find(model, "ROOT") ?? model;
                }
            }
        }

        // The cloth component is reused if present; its roots are the ".0" segment of each coat
        // chain.
        var cloth = model.gameObject.GetComponent<ZeroCloth>() ?? model.gameObject.AddComponent<ZeroCloth>();
        var roots = new System.Collections.Generic.List<string>();
        foreach (var name in names)
            if (name.StartsWith("coat.") && name.EndsWith(".0"))
                roots.Add(name);
        cloth.Roots = roots.ToArray();
        cloth.Colliders = new[] { "thigh.l", "calf.l", "calf.l", "foot.l", "thigh.r", "calf.r", "calf.r", "foot.r" };
		renderer.bones = bones;
        renderer.rootBone = source && source.rootBone ? source.rootBone : ZeroModel.Find(model, "ROOT");
        renderer.sharedMesh = mesh;
        // With updateWhenOffscreen off, culling uses this fixed box, 2.4 by 2.6 by 2.4, raised 1
        // unit.
        renderer.localBounds = new Bounds(new Vector3(0f, 1.0f, 0f), new Vector3(2.4f, 2.6f, 2.4f));
        renderer.updateWhenOffscreen = false;
        renderer.quality = SkinQuality.Bone4;

        var template = source && source.sharedMaterial ? source.sharedMaterial : ZeroGeometry.Template;
        var material = new Material(template) { name = "ZeroBodyMaterial" };
		// Each property is set only if the template's shader has it, so templates with other
		// shaders still work.
		if (material.HasProperty("_MainTex"))
			material.SetTexture("_MainTex", texture);
		if (material.HasProperty("_Color"))
			material.SetColor("_Color", Color.white);
		foreach (string property in new[] { "_NormalTex", "_EmTex", "_FresnelMask", "_FlowHeightmap" })
			if (material.HasProperty(property))
				material.SetTexture(property, null);
		if (material.HasProperty("_EmPower"))
			material.SetFloat("_EmPower", 0f);
		if (material.HasProperty("_NormalStrength"))
			material.SetFloat("_NormalStrength", 0f);
		if (material.HasProperty("_Smoothness"))
			material.SetFloat("_Smoothness", 0.25f);
		if (material.HasProperty("_SpecularStrength"))
			material.SetFloat("_SpecularStrength", 0.15f);

		renderer.sharedMaterial = material;
		renderer.shadowCastingMode = ShadowCastingMode.On;
		return renderer;
	}
}
