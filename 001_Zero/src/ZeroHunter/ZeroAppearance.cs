/*
 * Generates the character's outfit geometry at run time from the positions of the humanoid bones
 * under the model. Build drives a Tailor. The Tailor resolves bones by name, measures their
 * model-space positions, and collects triangles with per-corner bone weights, grouped by material.
 * Finish then bakes one skinned mesh per material. The hood is added while the Tailor's scale is
 * set, and the scale is reset before baking. The two coat tails are built afterwards as separate
 * meshes outside the Tailor and are stored on the ZeroModel as TailLeft and TailRight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZeroHunter
{
    /// <summary>
    /// Builds the tailored outfit: a skinned body layer with vest, armor, straps, boots and hood,
    /// plus two separate coat tails hanging from the hips.
    /// </summary>
    public static class ZeroAppearance
    {
        /// <summary>
        /// Material caches, filled on first use by the properties below; being static, each is
        /// shared by every outfit built afterwards.
        /// </summary>
        static Material armor, edge;
        static Material vest, leather;
        static Material hoodShadow, lining;
        /// <summary>
        /// Each property creates its material through ZeroGeometry.Mat on first read and returns
        /// the cached instance after that, so the Tailor's per-material grouping, which looks
        /// materials up by instance, gets one entry per material.
        /// </summary>
        public static Material Armor { get { return armor ?? (armor = ZeroGeometry.Mat("ZeroWeatheredArmor", new Color(.49f, .455f, .395f), false, .32f)); } }
        static Material Edge { get { return edge ?? (edge = ZeroGeometry.Mat("ZeroArmorEdges", new Color(.48f, .44f, .38f), false, .35f)); } }
        static Material Vest { get { return vest ?? (vest = ZeroGeometry.Mat("ZeroCharcoal", new Color(.11f, .105f, .115f), false, .05f)); } }
        static Material Leather { get { return leather ?? (leather = ZeroGeometry.Mat("ZeroHarnessLeather", new Color(.26f, .215f, .18f), false, .12f)); } }
        static Material Shadow { get { return hoodShadow ?? (hoodShadow = ZeroGeometry.Mat("ZeroMaskShadow", new Color(.025f, .025f, .029f), false, .05f)); } }
        static Material Lining { get { return lining ?? (lining = ZeroGeometry.Mat("ZeroCoatLining", new Color(.16f, .055f, .065f), false, .05f)); } }

        /// <summary>
        /// Needs bones named pelvis, chest and head, plus the .l and .r arm and leg bones; Bone
        /// throws InvalidOperationException at the first missing one, before anything is baked. All
        /// positions below are in model space.
        /// </summary>
        public static void Build(Transform model, ZeroModel visual)
        {
            var s = new Tailor(model);
            // These are indices into the Tailor's own bone list, which becomes the renderer's
            // bones array, so they double as skin weight indices.
            int pelvis = s.Bone("pelvis"), chest = s.Bone("chest"), head = s.Bone("head");
            Vector3 hip = s.Point(pelvis), shoulder = s.Point(chest), headPoint = s.Point(head);
            // Shoulder height is the mean of the two upper arm bones, e.g. arms at 1.40 and 1.44
            // give 1.42, so the torso rings stay level between them.
            float shoulderY = (s.Point(s.Bone("upper_arm.r")).y + s.Point(s.Bone("upper_arm.l")).y) * .5f;
            // Small offsets above and in front of the pelvis point, reused as the reference for
            // every torso piece below.
            float waist = hip.y + .025f, front = hip.z + .025f;
            // Vest torso: five horizontal elliptical rings, 10 segments each, from below the waist
            // to under the head. The second ring blends pelvis and chest half and half, and the
            // upper three follow the chest alone. The last ring narrows to .085 by .073 to form
            // the collar.
            s.Loft(new[]
            {
                new Vector3(hip.x, waist - .07f, front), new Vector3(hip.x, waist + .10f, front),
                new Vector3(shoulder.x, shoulderY - .13f, front), new Vector3(shoulder.x, shoulderY - .025f, front),
                new Vector3(shoulder.x, headPoint.y - .16f, front),
            }, new[] { new Vector2(.157f, .112f), new Vector2(.168f, .115f), new Vector2(.211f, .124f), new Vector2(.222f, .106f), new Vector2(.085f, .073f) },
                new[] { s.W(pelvis), s.W(pelvis, chest, .5f), s.W(chest), s.W(chest), s.W(chest) }, 10, Vest);
            // Short ring around the pelvis, from .13 below to .035 above the hip point, skinned
            // wholly to the pelvis.
            s.Loft(new[] { hip + Vector3.down * .13f, hip + Vector3.up * .035f }, new[] { new Vector2(.160f, .100f), new Vector2(.165f, .113f) },
                new[] { s.W(pelvis), s.W(pelvis) }, 8, Vest);
            // sign -1 builds the left side and 1 the right; every x offset below is multiplied by
            // sign so the two sides mirror.
            foreach (int sign in new[] { -1, 1 })
            {
                string side = sign == 1 ? ".r" : ".l";
                int thigh = s.Bone("thigh" + side), calf = s.Bone("calf" + side), foot = s.Bone("foot" + side);
                int upper = s.Bone("upper_arm" + side), lower = s.Bone("lower_arm" + side), hand = s.Bone("hand" + side);
                Vector3 tp = s.Point(thigh), cp = s.Point(calf), fp = s.Point(foot);
                Vector3 up = s.Point(upper), lp = s.Point(lower), hp = s.Point(hand);
                // Limb tubes run between two joint points and blend from the first bone to the
                // second along their length; radii taper towards the lower joint.
                s.Tube(tp, cp, new Vector2(.118f, .105f), new Vector2(.086f, .079f), thigh, calf, Vest, 8);
                s.Tube(cp, fp, new Vector2(.085f, .078f), new Vector2(.057f, .055f), calf, foot, ZeroGeometry.Dark, 8);
                s.Tube(up, lp, new Vector2(.107f, .098f), new Vector2(.074f, .071f), upper, lower, ZeroGeometry.Cloth, 8);
                s.Tube(lp, hp, new Vector2(.060f, .058f), new Vector2(.036f, .035f), lower, hand, Vest, 8);
                // Each forearm carries an armored sleeve with a rim and three bands.
                s.Tube(Vector3.Lerp(lp, hp, .12f), Vector3.Lerp(lp, hp, .86f), new Vector2(.072f, .068f), new Vector2(.047f, .046f), lower, hand, Armor, 6);
                // Rim ring near the elbow end, weighted to the lower arm alone so it does not
                // stretch towards the wrist.
                s.Tube(Vector3.Lerp(lp, hp, .10f), Vector3.Lerp(lp, hp, .19f), new Vector2(.075f, .071f), new Vector2(.073f, .070f), lower, lower, Edge, 6);
                for (int stitch = 0; stitch < 3; stitch++)
                {
                    // Bands sit at t = .25, .47 and .69, each .065 long. The radius follows the
                    // sleeve taper, e.g. t = .25 gives wr = .069 + (.048 − .069)·.25 ≈ .0638, and
                    // the start is .003 to .004 wider. The middle band is leather and the other
                    // two edge material.
                    float t = .25f + stitch * .22f;
                    Vector3 west = Vector3.Lerp(lp, hp, t), band = Vector3.Lerp(lp, hp, t + .065f);
                    float wr = Mathf.Lerp(.069f, .048f, t);
                    s.Tube(west, band, new Vector2(wr + .004f, wr + .003f), new Vector2(wr, wr), lower, lower, stitch == 1 ? Leather : Edge, 6);
                }
                // Shoulder plate centre sits .224 out from the chest point and just under shoulder
                // height. Its six rim points are mirrored in x by sign, so the two plates are
                // mirror images.
                Vector3 torso = new Vector3(shoulder.x + sign * .224f, shoulderY - .015f, front);
                Vector3[] plate = { torso + new Vector3(-sign * .065f, .035f, -.090f), torso + new Vector3(sign * .060f, .014f, -.110f),
                    torso + new Vector3(sign * .104f, -.075f, -.075f), torso + new Vector3(sign * .108f, -.093f, .055f),
                    torso + new Vector3(sign * .058f, -.055f, .11f), torso + new Vector3(-sign * .065f, .018f, .09f) };
                // The fan centre is raised .048 so the plate domes; Plate paints triangles 0 and 3
                // with the edge material.
                s.Plate(plate, torso + new Vector3(sign * .015f, .048f, 0), s.W(chest), Armor, Edge);
                // Straps trace the rim of the shoulder plate.
                for (int i = 0; i < plate.Length; i++)
                {
                    // Lifting both ends .003 keeps the strap just off the plate surface; the
                    // modulo closes the loop from the last rim point back to the first.
                    Vector3 a = plate[i] + Vector3.up * .003f;
                    Vector3 b = plate[(i + 1) % plate.Length] + Vector3.up * .003f;
                    s.Strap(a, b, .009f, s.W(chest), s.W(chest), Edge);
                }
                // The loop value is used as a z offset, putting one leather stud behind the plate
                // and one in front.
                foreach (float x in new[] { -.06f, .065f })
                    s.Box(torso + new Vector3(-sign * .035f, .038f, x), new Vector3(.012f, .009f, .012f), s.W(chest), Leather);
                // Knee plate, calf strap and boot.
                Vector3 thighFace = cp + Vector3.forward * .067f;
                // Knee plate: a five-point shield .067 in front of the knee joint, lower points
                // pushed forward, skinned to the calf bone.
                s.Plate(new[]
                {
                    thighFace + new Vector3(-.070f, .050f, 0), thighFace + new Vector3(.070f, .050f, 0),
                    thighFace + new Vector3(.064f, -.050f, .015f), thighFace + new Vector3(0, -.090f, .032f),
                    thighFace + new Vector3(-.064f, -.050f, .015f)
                }, thighFace + new Vector3(0, -.005f, .037f), s.W(calf), Armor, Edge);
                // Calf strap as a flat leather box just under the knee, then the boot at the ankle
                // with a cuff box and a side buckle above it.
                s.Box(cp + new Vector3(0, -.025f, -.006f), new Vector3(.160f, .032f, .150f), s.W(calf), Leather);
                s.Boot(fp, s.W(foot), ZeroGeometry.Dark, Armor);
                s.Box(fp + new Vector3(0, .070f, .005f), new Vector3(.118f, .036f, .115f), s.W(foot), Leather);
                s.Box(fp + new Vector3(sign * .058f, .070f, .010f), new Vector3(.018f, .045f, .045f), s.W(foot), Edge);
                // Coat split line and a protected sleeve arc.
                s.Quad(new Vector3(shoulder.x + sign * .105f, shoulderY - .012f, front + .085f), new Vector3(shoulder.x + sign * .205f, shoulderY - .045f, front + .100f),
                    new Vector3(hip.x + sign * .163f, waist - .025f, front + .13f), new Vector3(hip.x + sign * .102f, waist + .030f, front + .132f), s.W(chest), s.W(pelvis), ZeroGeometry.Cloth, true);
                // Double-sided quad arching over and behind the shoulder, skinned wholly to the
                // chest.
                s.Quad(new Vector3(shoulder.x + sign * .055f, shoulderY + .040f, front - .055f), new Vector3(shoulder.x + sign * .260f, shoulderY - .015f, front - .070f),
                    new Vector3(shoulder.x + sign * .235f, shoulderY - .190f, front - .145f), new Vector3(shoulder.x, shoulderY - .235f, front - .165f), s.W(chest), s.W(chest), ZeroGeometry.Cloth, true);
                // A holster hangs at each hip.
                Vector3 hilt = hip + new Vector3(sign * .180f, -.025f, -.025f);
                // Holster body, a dark cap .052 above its centre, and a small clasp pushed outward
                // by sign.
                s.Box(hilt, new Vector3(.085f, .120f, .085f), s.W(pelvis), Leather);
                s.Box(hilt + new Vector3(0, .052f, .012f), new Vector3(.094f, .024f, .094f), s.W(pelvis), ZeroGeometry.Dark);
                s.Box(hilt + new Vector3(sign * .090f, .012f, .015f), new Vector3(.012f, .028f, .025f), s.W(pelvis), Edge);
            }
            // Lined lapels with stitching down the front.
            foreach (int sign in new[] { -1, 1 })
            {
                // Lapel from the upper chest to the waist. Its top corners take the chest weight
                // and its bottom corners the pelvis weight, so it stretches as the torso bends.
                s.Strap(new Vector3(shoulder.x + sign * .153f, shoulderY - .090f, front + .140f), new Vector3(hip.x + sign * .125f, waist + .050f, front + .144f), .010f, s.W(chest), s.W(pelvis), Lining);
                for (int stitch = 0; stitch < 6; stitch++)
                {
                    // Six stitches at t = 0, .2, .4, .6, .8 and 1, just in front of the lapel.
                    // Each stitch's weight blends chest to pelvis by the same t, e.g. the third
                    // stitch (t = .4) is .6 chest and .4 pelvis.
                    float t = stitch / 5f;
                    Vector3 point = Vector3.Lerp(new Vector3(shoulder.x + sign * .162f, shoulderY - .120f, front + .151f), new Vector3(hip.x + sign * .142f, waist + .070f, front + .150f), t);
                    s.Box(point, new Vector3(.013f, .003f, .003f), s.W(chest, pelvis, t), Leather);
                }
            }
            // Crossed harness straps on the front and the back.
            foreach (int sign in new[] { -1, 1 })
            {
                // Each strap runs from the opposite shoulder (-sign) to this side's hip (+sign),
                // so the two iterations cross; the second line repeats the cross on the back at
                // negative z.
                s.Strap(new Vector3(shoulder.x - sign * .170f, shoulderY - .065f, front + .145f), new Vector3(hip.x + sign * .140f, waist + .055f, front + .135f), .045f, s.W(chest), s.W(pelvis), Leather);
                s.Strap(new Vector3(shoulder.x - sign * .180f, shoulderY - .070f, front - .140f), new Vector3(hip.x + sign * .140f, waist + .055f, front - .125f), .043f, s.W(chest), s.W(pelvis), Leather);
            }
            // Small armor plate on the chest front, offset .02 in negative x.
            s.Box(new Vector3(shoulder.x - .020f, shoulderY - .200f, front + .167f), new Vector3(.058f, .045f, .014f), s.W(chest), Armor);
            // Belt with a square buckle frame.
            s.Loft(new[] { hip + Vector3.up * .015f, hip + Vector3.down * .047f }, new[] { new Vector2(.180f, .130f), new Vector2(.180f, .130f) },
                new[] { s.W(pelvis), s.W(pelvis) }, 10, Leather);
            // The buckle frame is four thin boxes .034 to either side of its centre and .027 above
            // and below it, leaving the middle open.
            Vector3 buckle = hip + new Vector3(-.015f, -.013f, .142f);
            s.Box(buckle + Vector3.left * .034f, new Vector3(.012f, .065f, .012f), s.W(pelvis), Edge);
            s.Box(buckle + Vector3.right * .034f, new Vector3(.012f, .065f, .012f), s.W(pelvis), Edge);
            s.Box(buckle + Vector3.up * .027f, new Vector3(.068f, .012f, .012f), s.W(pelvis), Edge);
            s.Box(buckle + Vector3.down * .027f, new Vector3(.068f, .012f, .012f), s.W(pelvis), Edge);
            // Back panel between the shoulders.
            s.Quad(new Vector3(shoulder.x - .085f, shoulderY + .040f, front - .080f), new Vector3(shoulder.x + .085f, shoulderY + .040f, front - .080f),
                new Vector3(shoulder.x + .130f, shoulderY - .220f, front - .175f), new Vector3(shoulder.x - .130f, shoulderY - .220f, front - .175f), s.W(chest), s.W(chest), ZeroGeometry.Cloth, true);
            // Tri applies the scale, so it must be set before Hood adds triangles and reset to 1
            // before anything else is added. The hood shrinks to .82 of its size about the head
            // point, which stays fixed.
            s.ScaleOrigin = headPoint;
            s.Scale = .82f;
            Hood(s, headPoint, head);
            s.Scale = 1f;
            // Bakes everything gathered so far, so all Tailor calls must come before this.
            s.Finish("ZeroTailoredBody");
            // Each tail is its own transform chain under the pelvis rather than part of the
            // skinned body; side -1 mirrors the left tail's x coordinates.
            visual.TailLeft = Coat(model, "ZeroCoatLeft", hip, -1);
            visual.TailRight = Coat(model, "ZeroCoatRight", hip, 1);
        }

        /// <summary>
        /// Builds a cowl from four stacked elliptical rings around the head point, capped at the
        /// top. Its open front is bridged to a brim point. Mask and lower-face plates are then
        /// placed inside it. Every piece is double-sided and skinned wholly to the head bone.
        /// </summary>
        static void Hood(Tailor s, Vector3 center, int bone)
        {
            BoneWeight w = s.W(bone);
            const int segments = 12;
            // Ring centres run from below the chin (-.19) to the crown (.245); the radii peak at
            // ring 1 and shrink almost to nothing at ring 3, rounding the top.
            Vector3[] centres = { new Vector3(0, -.19f, -.005f), new Vector3(0, .035f, -.005f), new Vector3(0, .175f, -.035f), new Vector3(0, .245f, -.045f) };
            float[] xr = { .173f, .188f, .120f, .012f }, yr = { .140f, .177f, .135f, .018f };
            Vector3[,] rim = new Vector3[centres.Length, segments + 1];
            for (int r = 0; r < centres.Length; r++)
            for (int i = 0; i <= segments; i++)
            {
                // Angles span 57° to 303° in 13 points 20.5° apart, skipping the 114° around angle
                // 0. Since z = cos(angle), that gap is the face opening at +z. The sin(3·angle)
                // term adds a .009 wave in height along each ring.
                float angle = Mathf.Lerp(57f, 303f, i / (float)segments) * Mathf.Deg2Rad;
                rim[r, i] = center + centres[r] + new Vector3(Mathf.Sin(angle) * xr[r], Mathf.Sin(angle * 3f) * .009f, Mathf.Cos(angle) * yr[r]);
            }
            // Joins each ring to the next with quads; both corners share one weight, so the top
            // and bottom slots only set the order.
            for (int r = 0; r < 3; r++) for (int i = 0; i < segments; i++) s.Quad(rim[r, i], rim[r + 1, i], rim[r + 1, i + 1], rim[r, i + 1], w, w, ZeroGeometry.Cloth, true);
            // Closes the top ring with a fan to an apex just above it.
            for (int i = 0; i < segments; i++) s.Triangle(rim[3, i], rim[3, i + 1], center + new Vector3(0, .250f, -.045f), w, ZeroGeometry.Cloth, true);
            // The brim point sits .205 in front of and .115 above the head point; these triangles
            // bridge the two free ends of the top rings to it.
            Vector3 brim = center + new Vector3(0, .115f, .205f);
            s.Triangle(rim[3, 0], rim[3, segments], brim, w, ZeroGeometry.Cloth, true);
            s.Triangle(rim[2, 0], rim[3, 0], brim, w, ZeroGeometry.Cloth, true);
            s.Triangle(rim[3, segments], rim[2, segments], brim, w, ZeroGeometry.Cloth, true);
            // side takes only 0 and segments, the two free ends of each ring, so the lower rings'
            // ends are bridged to the brim as well.
            for (int side = 0; side <= segments; side += segments)
            {
                s.Triangle(rim[1, side], rim[2, side], brim, w, ZeroGeometry.Cloth, true);
                s.Triangle(rim[0, side], rim[1, side], brim, w, ZeroGeometry.Cloth, true);
            }
            // Mask plate and lower face plate sit inside the cowl.
            Vector3[] mask = { center + new Vector3(-.100f, -.130f, .115f), center + new Vector3(.100f, -.130f, .115f),
                center + new Vector3(.110f, .075f, .120f), center + new Vector3(0, .115f, .140f), center + new Vector3(-.110f, .075f, .120f) };
            // The mask's fan centre bulges forward to .175, making a shallow cone with triangles 0
            // and 3 in the vest material; the beak plate below swaps the two materials.
            s.Plate(mask, center + new Vector3(0, -.012f, .175f), w, Shadow, Vest);
            Vector3[] beak = { center + new Vector3(-.145f, -.110f, .140f), center + new Vector3(.145f, -.110f, .140f),
                center + new Vector3(.120f, -.270f, .130f), center + new Vector3(0, -.340f, .160f), center + new Vector3(-.130f, -.250f, .130f) };
            s.Plate(beak, center + new Vector3(0, -.190f, .19f), w, Vest, Shadow);
            for (int i = 0; i < 3; i++)
            {
                // Three overlapping bands down the beak, each .052 lower and .014 narrower at the
                // top edge than the last; the middle band is dark.
                float y = -.125f - i * .052f, x = .137f - i * .014f;
                s.Quad(center + new Vector3(-x, y, .154f), center + new Vector3(x, y - .023f, .155f), center + new Vector3(x * .82f, y - .058f, .17f), center + new Vector3(-x * .84f, y - .039f, .177f), w, w, i == 1 ? ZeroGeometry.Dark : Vest, true);
            }
        }

        /// <summary>
        /// Builds one coat tail as a mesh of a front sheet and a back sheet hanging below the hip,
        /// adds patch and stitch boxes to both faces, and returns the tail's transform. side -1 or
        /// 1 mirrors all x coordinates.
        /// </summary>
        static Transform Coat(Transform model, string name, Vector3 hip, int side)
        {
            var torso = ZeroModel.Find(model, "pelvis");
            // The frame is made under the pelvis transform, then moved to the hip's world position
            // (hip is model space, hence TransformPoint) with the model's rotation, so the tail
            // follows the pelvis.
            Transform anchor = ZeroGeometry.Root(torso, name + "Frame", Vector3.zero, Quaternion.identity);
            anchor.position = model.TransformPoint(hip);
            anchor.rotation = model.rotation;
            Transform coat = ZeroGeometry.Root(anchor, name, Vector3.zero, Quaternion.identity);
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // A front sheet and a back sheet.
            foreach (bool back in new[] { false, true })
            {
                // Offset of this sheet's first vertex, so the second sheet's triangle indices land
                // on its own vertices.
                int start = vertices.Count;
                // Thirteen hem heights, one per column, give the hem an uneven line; the back
                // values average about -.73 against -.71 in front, so the back hangs slightly
                // lower.
                float[] controls = back
                    ? new[] { -.66f, -.73f, -.78f, -.76f, -.64f, -.77f, -.81f, -.80f, -.78f, -.68f, -.75f, -.72f, -.62f }
                    : new[] { -.64f, -.72f, -.76f, -.75f, -.68f, -.76f, -.79f, -.77f, -.66f, -.74f, -.71f, -.67f, -.58f };
                // Six rows (t from 0 at the waist to 1 at the hem) by thirteen columns (ang from 0
                // at the inner edge to 1 at the outer edge).
                for (int r = 0; r < 6; r++) for (int i = 0; i < 13; i++)
                {
                    float t = r / 5f, ang = i / 12f;
                    // Each panel widens from its inner edge towards the hem.
                    float inner = back ? Mathf.Lerp(.012f, .045f, t) : Mathf.Lerp(.105f, .17f, t), outer = Mathf.Lerp(.18f, back ? .40f : .345f, t);
                    // The second component falls from -.025 at the waist row to the control height
                    // at the hem. The left tail is mirrored by side alone, so both tails read the
                    // controls at i and are mirror images.
                    float z0 = Mathf.Lerp(-.025f, controls[i], t);
                    // Small asymmetric rolls give the cloth some body.
                    float roll = Mathf.Sin(ang * Mathf.PI * 3f + .3f) * .027f + Mathf.Sin(ang * Mathf.PI) * .018f;
                    // x spreads from inner to outer by ang and is mirrored by side. The third
                    // component is .115 to .180 by t, plus the roll scaled from .30× at the waist
                    // to 1.30× at the hem, negated for the back sheet. E.g. the front hem's outer
                    // corner is at x = side·.345 and height -.58.
                    vertices.Add(new Vector3(side * Mathf.Lerp(inner, outer, ang), z0, (back ? -1 : 1) * (Mathf.Lerp(.115f, .180f, t) + roll * (.30f + t))));
                }
                for (int row = 0; row < 5; row++) for (int i = 0; i < 12; i++)
                {
                    // Cell corners: a and b on this row, c and d on the next, 13 being the row
                    // stride.
                    int a = start + row * 13 + i, b = a + 1, c = a + 13, d = c + 1;
                    // Each cell is emitted in both windings (a,c,d and a,d,b, then d,c,a and
                    // b,d,a) so the sheet shows from both sides; 5 rows × 12 cells × 12 indices
                    // gives 720 indices per sheet.
                    triangles.AddRange(new[] { a, c, d, a, d, b, d, c, a, b, d, a });
                }
            }
            var singlePanel = new List<Vector3>();
            var singleTriangles = new List<int>();
            // Every index gets its own vertex copy, so no corner is shared, not even between the
            // two windings of one face; the result has 1440 vertices indexed 0 to 1439 in order.
            foreach (int index in triangles)
            {
                singleTriangles.Add(singlePanel.Count);
                singlePanel.Add(vertices[index]);
            }
            ZeroGeometry.Mesh(coat, "LongSplitCoat", singlePanel.ToArray(), singleTriangles.ToArray(), ZeroGeometry.Cloth);
            foreach (int face in new[] { -1, 1 })
            {
                // Patch and stitches go on both faces at ±.174, the stitches .006 further out,
                // tilted 12° and 18° about z and mirrored by side.
                float depth = face * .174f;
                ZeroGeometry.Box(coat, "RepairedHemPatch", new Vector3(side * .267f, -.610f, depth), new Vector3(.031f, .075f, .007f), Lining, Quaternion.Euler(0, 0, side * 12));
                for (int stitch = 0; stitch < 5; stitch++)
                    ZeroGeometry.Box(coat, "HemStitch", new Vector3(side * (.252f + stitch * .007f), -.590f, depth + face * .006f), new Vector3(.003f, .013f, .003f), Leather, Quaternion.Euler(0, 0, side * 18));
            }
            return coat;
        }

        // Collects vertices in model space and bakes one skinned mesh per material.
        sealed class Tailor
        {
            readonly Transform model;
            /// <summary>
            /// Bones in first-request order; a position here is what Bone returns, what a
            /// BoneWeight refers to, and the slot of its bindpose in Finish.
            /// </summary>
            readonly List<Transform> bones = new List<Transform>();
            /// <summary>
            /// Vertices and weights grow together, three per triangle, with no corner shared
            /// between triangles.
            /// </summary>
            readonly List<Vector3> vertices = new List<Vector3>();
            readonly List<BoneWeight> weights = new List<BoneWeight>();
            readonly List<Material> materials = new List<Material>();
            /// <summary>
            /// One index list per entry in materials, at the same position; MaterialIndex adds both
            /// together.
            /// </summary>
            readonly List<List<int>> triangles = new List<List<int>>();
            /// <summary>
            /// While Scale is not 1, Tri scales every incoming corner about ScaleOrigin; both are
            /// in model space.
            /// </summary>
            public Vector3 ScaleOrigin;
            public float Scale = 1f;

            public Tailor(Transform root) { model = root; }
            public int Bone(string name)
            {
                // Looks the bone up by name under the model and throws if it is missing; asking
                // again for the same transform returns its existing index instead of adding a
                // duplicate.
                Transform bone = ZeroModel.Find(model, name);
                if (!bone) throw new InvalidOperationException("Zero outfit needs humanoid bone " + name);
                int index = bones.IndexOf(bone);
                if (index < 0) { index = bones.Count; bones.Add(bone); }
                return index;
            }
            /// <summary>
            /// The bone's current world position in model space, the frame every vertex is stored
            /// in.
            /// </summary>
            public Vector3 Point(int bone) { return model.InverseTransformPoint(bones[bone].position); }
            public BoneWeight W(int bone) { return new BoneWeight { boneIndex0 = bone, weight0 = 1f }; }
            /// <summary>
            /// Linear blend: t = 0 is all a, t = 1 all b, and t = .5 half each; the two weights sum
            /// to 1.
            /// </summary>
            public BoneWeight W(int a, int b, float t) { return new BoneWeight { boneIndex0 = a, weight0 = 1f - t, boneIndex1 = b, weight1 = t }; }
            int MaterialIndex(Material mat)
            {
                int index = materials.IndexOf(mat);
                if (index < 0) { index = materials.Count; materials.Add(mat); triangles.Add(new List<int>()); }
                return index;
            }

            /// <summary>
            /// With both set, a reversed-winding copy is added so the face renders from either
            /// side.
            /// </summary>
            public void Triangle(Vector3 a, Vector3 b, Vector3 c, BoneWeight weight, Material mat, bool both = false)
            {
                Tri(a, b, c, weight, weight, weight, mat);
                if (both) Tri(c, b, a, weight, weight, weight, mat);
            }

            void Tri(Vector3 a, Vector3 b, Vector3 c, BoneWeight wa, BoneWeight wb, BoneWeight wc, Material mat)
            {
                if (Scale != 1f)
                {
                    // Scale relative to the supplied origin so the scaled part stays anchored there.
                    a = ScaleOrigin + (a - ScaleOrigin) * Scale;
                    b = ScaleOrigin + (b - ScaleOrigin) * Scale;
                    c = ScaleOrigin + (c - ScaleOrigin) * Scale;
                }
                // Corners are appended as three new vertices, never reused.
                int start = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c);
                weights.Add(wa); weights.Add(wb); weights.Add(wc);
                triangles[MaterialIndex(mat)].AddRange(new[] { start, start + 1, start + 2 });
            }
            /// <summary>
            /// a and b take the top weight and c and d the bottom; the reversed pair keeps each
            /// corner's weight.
            /// </summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, BoneWeight top, BoneWeight bottom, Material mat, bool both = false)
            {
                Tri(a, b, c, top, top, bottom, mat); Tri(a, c, d, top, bottom, bottom, mat);
                if (both) { Tri(c, b, a, bottom, top, top, mat); Tri(d, c, a, bottom, bottom, top, mat); }
            }
            public void Plate(Vector3[] rim, Vector3 centre, BoneWeight weight, Material mat, Material alt)
            {
                // Fans from centre to each rim edge, the modulo closing the loop; triangles at a
                // multiple of three use alt, e.g. 0 and 3 for five or six rim points.
                for (int i = 0; i < rim.Length; i++) Triangle(rim[i], rim[(i + 1) % rim.Length], centre, weight, i % 3 == 0 ? alt : mat, true);
            }
            public void PyramidPlate(Vector3[] p, BoneWeight weight, Material mat, Material alt)
            {
                // Expects at least five points: p[0..3] as the base loop and p[4] as the apex;
                // only the first face uses alt.
                for (int i = 0; i < 4; i++) Triangle(p[i], p[(i + 1) % 4], p[4], weight, i == 0 ? alt : mat, true);
            }
            // Elliptical rings around vertical centres, joined into one tube.
            public void Loft(Vector3[] centres, Vector2[] radii, BoneWeight[] boneWeights, int count, Material mat)
            {
                // Each ring is horizontal through its centre, with radii.x along x and radii.y
                // along z; angles start half a step in. Rings are joined one-sided with open ends,
                // and radii and boneWeights need one entry per centre.
                var ring = new Vector3[centres.Length, count];
                for (int r = 0; r < centres.Length; r++) for (int i = 0; i < count; i++)
                { float angle = (i + .5f) * Mathf.PI * 2f / count; ring[r, i] = centres[r] + new Vector3(Mathf.Cos(angle) * radii[r].x, 0, Mathf.Sin(angle) * radii[r].y); }
                for (int r = 0; r < centres.Length - 1; r++) for (int i = 0; i < count; i++)
                        RingQuad(ring[r, i], ring[r + 1, i], ring[r + 1, (i + 1) % count], ring[r, (i + 1) % count], boneWeights[r], boneWeights[r + 1], mat);
            }
            public void Tube(Vector3 a, Vector3 b, Vector2 top, Vector2 bottom, int first, int last, Material mat, int count = 8)
            {
                // The ring frame comes from the axis and the forward direction; when the axis lies
                // along forward, the cross product is near zero and right is used instead.
                Vector3 axis = (b - a).normalized, side = Vector3.Cross(axis, Vector3.forward).normalized;
                if (side.sqrMagnitude < .01f) side = Vector3.right;
                Vector3 up = Vector3.Cross(side, axis).normalized;
                var rings = new Vector3[3, count];
                // Three rings at t = 0, .5 and 1, with radii lerped from top to bottom; the middle
                // ring is half first and half last bone, so the tube bends across the joint.
                for (int l = 0; l < 3; l++)
                {
                    float t = l * .5f; Vector2 r = Vector2.Lerp(top, bottom, t);
                    for (int i = 0; i < count; i++)
                    { float angle = (i + .5f) * Mathf.PI * 2f / count; rings[l, i] = Vector3.Lerp(a, b, t) + side * Mathf.Cos(angle) * r.x + up * Mathf.Sin(angle) * r.y; }
                }
                for (int l = 0; l < 2; l++)
                    for (int i = 0; i < count; i++)
                        RingQuad(rings[l, i], rings[l + 1, i], rings[l + 1, (i + 1) % count], rings[l, (i + 1) % count], W(first, last, l * .5f), W(first, last, (l + 1) * .5f), mat);
            }
            /// <summary>
            /// Here a and d lie on the upper ring and b and c on the lower, which is why the
            /// weights differ from Quad's.
            /// </summary>
            void RingQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, BoneWeight top, BoneWeight bottom, Material mat)
            { Tri(a, b, c, top, bottom, bottom, mat); Tri(a, c, d, top, bottom, top, mat); }

            public void Strap(Vector3 a, Vector3 b, float width, BoneWeight top, BoneWeight bottom, Material mat)
            {
                // The strap is widened across the line from a to b, perpendicular to it and to the forward axis.
                Vector3 side = Vector3.Cross(b - a, Vector3.forward).normalized * width * .5f;
                // Double-sided; when b − a runs along forward the side vector is zero and the
                // strap has no width.
                Quad(a - side, a + side, b + side, b - side, top, bottom, mat, true);
            }

            public void Box(Vector3 center, Vector3 size, BoneWeight weight, Material mat)
            {
                // Corner i uses bit 0 for x, bit 1 for y and bit 2 for z (clear is −half, set is
                // +half), e.g. corner 5 is (+x, −y, +z). Faces are single-sided.
                Vector3[] corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    corners[i] = center + Vector3.Scale(size, new Vector3((i & 1) == 0 ? -.5f : .5f, (i & 2) == 0 ? -.5f : .5f, (i & 4) == 0 ? -.5f : .5f));
                int[,] faces = { { 0, 2, 3, 1 }, { 4, 5, 7, 6 }, { 0, 1, 5, 4 }, { 2, 6, 7, 3 }, { 0, 4, 6, 2 }, { 1, 3, 7, 5 } };
                for (int f = 0; f < 6; f++) Quad(corners[faces[f, 0]], corners[faces[f, 1]], corners[faces[f, 2]], corners[faces[f, 3]], weight, weight, mat);
            }
            public void Boot(Vector3 origin, BoneWeight weight, Material leather, Material cap)
            {
                // Boot outline in the xz plane around the foot point, from the heel at z = −.09 to
                // the toe at .2.
                Vector2[] plan = { new Vector2(-.040f, -.090f), new Vector2(.040f, -.090f), new Vector2(.065f, -.060f), new Vector2(.065f, .160f),
                    new Vector2(.040f, .200f), new Vector2(-.040f, .200f), new Vector2(-.065f, .160f), new Vector2(-.065f, -.060f) };
                Vector3[] sole = new Vector3[8], top = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    sole[i] = origin + new Vector3(plan[i].x, -.06f, plan[i].y);
                    // Points beyond z = .1 (indices 3 to 6) form a low toe at .018, and the rest
                    // rise to the .110 shaft height.
                    top[i] = origin + new Vector3(plan[i].x, plan[i].y > .1f ? .018f : .110f, plan[i].y);
                }
                for (int i = 0; i < 8; i++)
                {
                    int next = (i + 1) % 8;
                    Quad(sole[i], top[i], top[next], sole[next], weight, weight, leather, false);
                    // The top is a fan to a point at shaft height, and fan triangles starting at a
                    // toe point use the cap material; walls and top are single-sided, and the sole
                    // is left open.
                    Triangle(top[i], origin + new Vector3(0f, .110f, .015f), top[next], weight, plan[i].y > .1f ? cap : leather, false);
                }
            }

            public void Finish(string name)
            {
                // One child per material is made under a root transform from ZeroGeometry.Root on
                // the model.
                Transform root = ZeroGeometry.Root(model, name, Vector3.zero, Quaternion.identity);
                for (int n = 0; n < materials.Count; n++)
                {
                    Transform part = ZeroGeometry.Root(root, "ZeroTailored_" + materials[n].name, Vector3.zero, Quaternion.identity);
                    Mesh mesh = new Mesh { name = part.name };
                    var sliced = new List<Vector3>();
                    var slicedWeights = new List<BoneWeight>();
                    var slicedTriangles = new List<int>();
                    // Copies only this material's corners, in triangle order, so each mesh gets
                    // its own compact vertex list.
                    foreach (int i in triangles[n])
                    {
                        slicedTriangles.Add(sliced.Count);
                        sliced.Add(vertices[i]);
                        slicedWeights.Add(weights[i]);
                    }
                    mesh.vertices = sliced.ToArray(); mesh.boneWeights = slicedWeights.ToArray();
                    mesh.SetTriangles(slicedTriangles, 0);
                    Matrix4x4[] pose = new Matrix4x4[bones.Count];
                    // The bind pose is the rig's pose at this moment: the part's local-to-world
                    // followed by each bone's world-to-local. Every mesh holds a pose for every
                    // bone because weights index the shared bone list.
                    for (int b = 0; b < pose.Length; b++) pose[b] = bones[b].worldToLocalMatrix * part.localToWorldMatrix;
                    mesh.bindposes = pose; mesh.RecalculateNormals(); mesh.RecalculateBounds();
                    SkinnedMeshRenderer renderer = part.gameObject.AddComponent<SkinnedMeshRenderer>();
                    renderer.sharedMesh = mesh; renderer.sharedMaterial = materials[n]; renderer.bones = bones.ToArray();
                    // Fixed local bounds centred one unit up, with the pelvis as root bone.
                    renderer.rootBone = ZeroModel.Find(model, "pelvis"); renderer.localBounds = new Bounds(new Vector3(0, 1, 0), new Vector3(2.5f, 3, 2));
                    // Keep every material part rendered even when its bounds leave the view.
                    renderer.updateWhenOffscreen = true;
                    renderer.shadowCastingMode = ShadowCastingMode.On;
                }
            }
        }
    }
}
