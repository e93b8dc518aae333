/*
 * Poses an upper-arm, forearm and hand chain so the hand holds a weapon at a target grip point and
 * rotation, then curls the finger joints around it. The constructor measures everything from the
 * pose the transforms are in when it runs: rest rotations, bone axes and lengths, and
 * hand-to-weapon offsets. For weapons whose name lacks "Crossbow", it replaces those offsets with
 * ones built from finger positions. Solve turns a grip target into a wrist point, gets an elbow
 * point from Elbow and aims each bone. A Capture taken before Solve and a Blend afterwards fade
 * the solve in, and Relaxed yields a grip and pole that Solve accepts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter
{
    public sealed class ZeroArm
    {
        private readonly Transform upper, lower, hand, model, equipment;
        private readonly Vector3 upperAxis, lowerAxis;
        /// <summary>
        /// upperRest and lowerRest are relative to the model root, handToGrip and normalHandToGrip
        /// map a grip frame to the hand rotation, and handToLower is the forearm relative to the
        /// hand.
        /// </summary>
        private readonly Quaternion upperRest, lowerRest, handToGrip, handToLower, normalHandToGrip;
        private readonly float upperLength, lowerLength;
        private readonly List<Finger> fingers = new List<Finger>();
        private readonly Vector3 fingerForward, fingerUp, gripInHand, normalGripInHand;
        /// <summary>
        /// HandRest is the joint's rotation in hand space, Axis points toward its first child in
        /// its own space, and Segment is its depth below the hand, from 1 to 3.
        /// </summary>
        private sealed class Finger { public Transform Joint; public Quaternion HandRest; public Vector3 Axis; public int Segment; public bool Thumb; }

        /// <summary>
        /// side is appended to every bone name, and ".l" flips the sign of the computed side
        /// vectors so left and right hands get mirrored frames.
        /// </summary>
        public ZeroArm(Transform root, string side, Transform weapon)
        {
            model = root;
            equipment = weapon;
            upper = ZeroModel.Find(root, "upper_arm" + side);
            lower = ZeroModel.Find(root, "lower_arm" + side);
            hand = ZeroModel.Find(root, "hand" + side);
            upperAxis = upper.InverseTransformDirection(lower.position - upper.position).normalized;
            lowerAxis = lower.InverseTransformDirection(hand.position - lower.position).normalized;
            upperLength = Vector3.Distance(upper.position, lower.position);
            lowerLength = Vector3.Distance(lower.position, hand.position);
            upperRest = Quaternion.Inverse(root.rotation) * upper.rotation;
            lowerRest = Quaternion.Inverse(root.rotation) * lower.rotation;
            handToGrip = Quaternion.Inverse(weapon.rotation) * hand.rotation;
            handToLower = Quaternion.Inverse(hand.rotation) * lower.rotation;
            gripInHand = hand.InverseTransformPoint(weapon.position);
            Transform index = ZeroModel.Find(root, "finger1.1" + side);
            Transform ring = ZeroModel.Find(root, "finger4.1" + side);
            Transform middle = ZeroModel.Find(root, "finger2.1" + side);
            normalHandToGrip = handToGrip;
            normalGripInHand = gripInHand;
            if (!weapon.name.Contains("Crossbow"))
            {
                // Gun grip lies against the palm; the crossbow handle stays within the open reach of the fingers.
                Transform thumb = ZeroModel.Find(root, "thumb.1" + side);
                Quaternion gun = ZeroModel.GripFrame(root, side);
                handToGrip = Quaternion.Inverse(gun) * hand.rotation;
                // The default gun grip point lies midway between the thumb and ring-finger bases,
                // pushed 15% of the hand-to-middle-finger span toward the fingers. The relaxed
                // variant below uses index and ring, 12%, and a 0.02 pull against toward.
                gripInHand = hand.InverseTransformPoint((thumb.position + ring.position) * 0.5f + (middle.position - hand.position) * 0.15f);
                Vector3 along = (index.position - ring.position).normalized;
                // toward is perpendicular to both the knuckle line and the finger direction.
                Vector3 toward = Vector3.Cross(along, (middle.position - hand.position).normalized).normalized * (side == ".l" ? -1f : 1f);
                normalHandToGrip = Quaternion.Inverse(Quaternion.LookRotation(toward, along)) * hand.rotation;
                normalGripInHand = hand.InverseTransformPoint((index.position + ring.position) * 0.5f + (middle.position - hand.position) * 0.12f - toward * 0.02f);
            }
            Vector3 forward = (middle.position - hand.position).normalized;
            // fingerForward and fingerUp, stored in hand space, span the plane in which every
            // finger curls.
            Vector3 up = Vector3.Cross(index.position - ring.position, forward).normalized * (side == ".l" ? 1f : -1f);
            fingerForward = hand.InverseTransformDirection(forward);
            fingerUp = hand.InverseTransformDirection(up);
            foreach (var node in hand.GetComponentsInChildren<Transform>(true))
            {
                if ((!node.name.StartsWith("finger") && !node.name.StartsWith("thumb")) || node.name.Contains("ik")) continue;
                Transform child = node.childCount > 0 ? node.GetChild(0) : null;
                int depth = 1;
                // A joint whose parent is the hand gets depth 1 and its child gets 2. Anything
                // deeper is clamped to 3.
                for (Transform p = node.parent; p && p != hand; p = p.parent) depth++;
                fingers.Add(new Finger {
                    Joint = node,
                    HandRest = Quaternion.Inverse(hand.rotation) * node.rotation,
                    Axis = node.InverseTransformDirection(child ? (child.position - node.position).normalized : (node.position - node.parent.position).normalized),
                    Segment = Mathf.Clamp(depth, 1, 3), Thumb = node.name.StartsWith("thumb")
                });
            }
        }

        public Vector3 GripPosition { get { return hand.TransformPoint(gripInHand); } }

        /// <summary>
        /// pole picks the side the elbow bends toward. With normalGrip at 0.5, the grip rotation
        /// and offset sit halfway between the default and relaxed grips.
        /// </summary>
        public void Solve(Vector3 grip, Quaternion gripRotation, Vector3 pole, float normalGrip = 0f)
        {
            // The crossbow keeps its position-first solve; only the handgun blends toward a relaxed palm grip.
            normalGrip = equipment.name.Contains("Crossbow") ? 0f : Mathf.Clamp01(normalGrip);
            Quaternion handToGripRotation = Quaternion.Slerp(handToGrip, normalHandToGrip, normalGrip);
            Vector3 localGrip = Vector3.Lerp(gripInHand, normalGripInHand, normalGrip);
            Quaternion gripFrame = gripRotation * handToGripRotation;
            // The wrist is pulled back from the grip point by the rotated, scaled grip offset, so
            // the hand's grip point lands on the target.
            Vector3 wrist = grip - gripFrame * Vector3.Scale(localGrip, hand.lossyScale);
            Vector3 elbow = Elbow(upper.position, wrist, pole, upperLength, lowerLength);
            Quaternion upperFrame = model.rotation * upperRest;
            // The upper bone is swung from its rest frame so that its axis points at the elbow.
            // Only its direction is set, not its length.
            upper.rotation = Quaternion.FromToRotation(upperFrame * upperAxis, elbow - upper.position) * upperFrame;

            // The forearm's twist is taken from the hand's grip frame, then swung so its axis
            // points at the wrist.
            Quaternion lowerFrame = gripFrame * handToLower;
            lower.rotation = Quaternion.FromToRotation(lowerFrame * lowerAxis, wrist - lower.position) * lowerFrame;
            hand.rotation = gripFrame;
            // The weapon gets the inverse of the hand-to-grip rotation and the grip offset as its
            // local transform.
            equipment.localRotation = Quaternion.Inverse(handToGripRotation);
            equipment.localPosition = localGrip;

            foreach (var finger in fingers)
            {
                // Fingers curl around the weapon grip; the crossbow grip closes further.
                float bend = finger.Thumb ? (finger.Segment == 1 ? 16f : 35f) : (finger.Segment == 1 ? 50f : finger.Segment == 2 ? 105f : 145f);
                if (equipment.name.Contains("Crossbow"))
                {
                    bend = finger.Thumb ? (finger.Segment == 1 ? 35f : 75f) : (finger.Segment == 1 ? 65f : finger.Segment == 2 ? 120f : 160f);
                    // The index finger stays straighter while the others wrap around the handle.
                    if (finger.Joint.name.StartsWith("finger1.")) bend = finger.Segment == 1 ? 12f : 55f;
                }
                float angle = bend * Mathf.Deg2Rad;
                // For 105°, cos ≈ -0.26 and sin ≈ 0.97, so the target points mostly along fingerUp
                // and slightly back toward the wrist.
                Vector3 target = hand.rotation * (fingerForward * Mathf.Cos(angle) + fingerUp * Mathf.Sin(angle));
                Quaternion wanted = hand.rotation * finger.HandRest;
                // Each joint is aimed in world space from its hand-space rest, independently of
                // how its parent segment was bent.
                finger.Joint.rotation = Quaternion.FromToRotation(wanted * finger.Axis, target) * wanted;
            }
        }

        public Quaternion[] Capture()
        {
            // Layout is upper, lower, hand, then the fingers in collection order. Blend expects an
            // array of this length from the same arm.
            var result = new Quaternion[3 + fingers.Count];
            result[0] = upper.rotation; result[1] = lower.rotation; result[2] = hand.rotation;
            for (int i = 0; i < fingers.Count; i++) result[3 + i] = fingers[i].Joint.rotation;
            return result;
        }

        public void Blend(Quaternion[] before, float w)
        {
            // At w = 0, the captured pose is restored. At 0.5, each bone sits halfway between the
            // captured and solved rotations. From 0.999 up, the solved pose stays as it is. The
            // weapon's local transform is never blended.
            if (w >= 0.999f) return;
            upper.rotation = Quaternion.Slerp(before[0], upper.rotation, w);
            lower.rotation = Quaternion.Slerp(before[1], lower.rotation, w);
            hand.rotation = Quaternion.Slerp(before[2], hand.rotation, w);
            for (int i = 0; i < fingers.Count; i++) fingers[i].Joint.rotation = Quaternion.Slerp(before[3 + i], fingers[i].Joint.rotation, w);
        }

        /// <summary>
        /// Lays the bones along the given directions at their measured lengths and returns the grip
        /// point for that wrist. This uses the same default offset that Solve uses at normalGrip 0.
        /// </summary>
        public void Relaxed(Vector3 upperDir, Vector3 lowerDir, Quaternion gripRotation, out Vector3 grip, out Vector3 pole)
        {
            Vector3 elbowDir = upperDir.normalized;
            Vector3 handDir = lowerDir.normalized;
            Vector3 elbow = upper.position + elbowDir * upperLength;
            Vector3 wrist = elbow + handDir * lowerLength;
            Quaternion handToGripRotation = gripRotation * handToGrip;
            grip = wrist + handToGripRotation * Vector3.Scale(gripInHand, hand.lossyScale);
            // The pole is the elbow mirrored away from the shoulder-wrist midpoint, so Solve bends
            // the elbow to the same side.
            pole = elbow + (elbow - Vector3.Lerp(upper.position, wrist, 0.5f));
        }

        /// <summary>
        /// Uses the law of cosines. along is the elbow's distance along the shoulder-to-wrist axis,
        /// and height is its offset toward the pole. A distance floor of 0.001 avoids dividing by
        /// zero.
        /// </summary>
        private static Vector3 Elbow(Vector3 shoulder, Vector3 wrist, Vector3 pole, float upper, float lower)
        {
            Vector3 toWrist = wrist - shoulder;
            float distance = Mathf.Max(0.001f, toWrist.magnitude);
            Vector3 axis = toWrist / distance;
            // For a target beyond reach, upper is stretched so that the lengths overshoot by
            // 0.015. For example, with upper 0.3, lower 0.3 and distance 0.7, upper becomes 0.415,
            // giving along ≈ 0.409 and height ≈ 0.072.
            if (distance > upper + lower - 0.001f) upper = distance - lower + 0.015f;
            float along = (upper * upper - lower * lower + distance * distance) / (2f * distance);
            // When the wrist is too close for a triangle, the clamp yields a height of 0, and the
            // elbow falls on the axis.
            float height = Mathf.Sqrt(Mathf.Max(0f, upper * upper - along * along));
            Vector3 plane = Vector3.ProjectOnPlane(pole - shoulder, axis).normalized;
            return shoulder + axis * along + plane * height;
        }
    }
}
