/*
 * Copies a skinned mesh of one of four named renderers and keeps only the triangles whose three
 * vertices are each skinned more than 65% to hand, finger or thumb bones, then swaps the copy into
 * the renderer. Prepare returns false for other renderers and also when no triangle survives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter;

/// <summary>Handgelenksgenaue Unsichtbarkeit, nicht nur knochengenaue.
/// Ältere Modelle skinnen den Hals vollständig auf hand.r; ein reiner Knochenfilter
/// lässt die Halsmuschel im First-Person-Bild hinter dem Helm stehen.</summary>
public static class ZeroArmMesh
{
	public static bool Prepare(Renderer renderer)
	{
        if (renderer is not SkinnedMeshRenderer skin || !skin.sharedMesh)
            return false;
        if (renderer.name is not ("CommandoMesh" or "Bandit2ArmsMesh" or "Bandit2BodyMesh" or "Bandit2CoatMesh"))
            return false;

        // Instantiate copies the mesh, so the shared asset seen by other renderers stays
        // unchanged.
        var sharedMesh = Object.Instantiate(skin.sharedMesh);
        sharedMesh.name = "ZeroFirstPerson_" + renderer.name;
        var weights = sharedMesh.boneWeights;
        var strips = new bool[weights.Length];
        int kept = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            var weight = weights[i];
            float handWeight = HandWeight(skin, weight.boneIndex0, weight.weight0) +
                HandWeight(skin, weight.boneIndex1, weight.weight1) +
                HandWeight(skin, weight.boneIndex2, weight.weight2) +
                HandWeight(skin, weight.boneIndex3, weight.weight3);
            // Example: 0.5 on hand.r, 0.3 on a finger bone and 0.2 elsewhere sums to 0.8, so the
            // vertex is marked; 0.6 alone is not.
            strips[i] = handWeight > 0.65f;
        }

        for (int sub = 0; sub < sharedMesh.subMeshCount; sub++)
        {
            var triangles = sharedMesh.GetTriangles(sub);
            var keep = new List<int>();
            for (int i = 0; i < triangles.Length; i += 3)
            {
                if (strips[triangles[i]] && strips[triangles[i + 1]] && strips[triangles[i + 2]])
                {
                    keep.Add(triangles[i]);
                    keep.Add(triangles[i + 1]);
                    keep.Add(triangles[i + 2]);
                }
            }
            // A triangle is kept only if all three corners are marked.
            sharedMesh.SetTriangles(keep, sub);
            kept += keep.Count;
        }
        skin.sharedMesh = sharedMesh;
        skin.updateWhenOffscreen = true;
        return kept > 0;
    }

    static float HandWeight(SkinnedMeshRenderer skin, int index, float weight)
    {
        // Zero weights, out-of-range indices and missing bone transforms add nothing to the sum.
        if (weight <= 0f || index < 0 || index >= skin.bones.Length || !skin.bones[index])
            return 0f;
        string bone = skin.bones[index].name;
        return bone.StartsWith("hand.") || bone.StartsWith("finger") || bone.StartsWith("thumb") ? weight : 0f;
    }
}
