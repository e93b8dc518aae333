/*
 * Builds procedural angel wings from generated meshes and keeps them behind the character's
 * shoulders. Build places a wing root at shoulder height taken from the upper-arm bones, adds two
 * bone beams and four rows of feathers per side, and scales each wing to a fifth. Feather makes
 * one double-sided kite mesh. ZeroWingPin repositions that root every frame after animation,
 * turned to the character's horizontal heading.
 */
using UnityEngine;
namespace ZeroHunter
{
    public static class ZeroAngelWings
    {
        /// <summary>
        /// height is returned as a fallback shoulder height. If either upper-arm bone is missing it
        /// stays 1.3; otherwise it is the bones' mean model-space height plus 0.04.
        /// </summary>
        public static Transform Build(Transform model, out float height)
        {
            Transform root = ZeroGeometry.Root(model, "ZeroGlideWings", Vector3.zero, Quaternion.identity);
            height = 1.3f;
            Transform l = ZeroModel.Find(model, "upper_arm.l"), r = ZeroModel.Find(model, "upper_arm.r");
            if (l && r) height = (model.InverseTransformPoint(l.position).y + model.InverseTransformPoint(r.position).y) * .5f + .04f;
            // Sits 0.3 behind the model origin, in model space.
            root.localPosition = new Vector3(0, height, -.3f);
            root.localRotation = Quaternion.identity;
            Material silver = ZeroGeometry.Mat("ZeroAngelSilver", new Color(.82f, .84f, .88f), false, .35f), white = ZeroGeometry.Mat("ZeroAngelWhite", new Color(.96f, .96f, .97f), false, .2f), bone = ZeroGeometry.Mat("ZeroAngelBone", new Color(.9f, .88f, .82f), false, .05f);
            // side -1 builds the left wing and 1 builds the right, mirroring every x offset.
            foreach (int side in new[] { -1, 1 })
            {
                Transform wing = ZeroGeometry.Root(root, side > 0 ? "WingR" : "WingL", new Vector3(side * .06f, 0, 0), Quaternion.identity);
                Vector3 mid = new Vector3(side * .32f, .36f, -.05f), tip = new Vector3(side * .66f, .66f, -.1f);
                ZeroGeometry.Beam(wing, "UpperBone", Vector3.zero, mid, .06f, .06f, bone); ZeroGeometry.Beam(wing, "ForeBone", mid, tip, .05f, .05f, bone);
                // Main feathers fan out from the tip, turning from outward to straight down.
                // Length peaks at 1.05 at f = 0.3 and falls with distance from it: 0.99 at f = 0
                // and 0.91 at f = 1.
                for (int i = 0; i < 8; i++)
                {
                    float f = i / 7f; Vector3 direction = new Vector3(side * Mathf.Lerp(1f, .25f, f), Mathf.Lerp(-.05f, -1, f), -.02f).normalized;
                    Feather(wing, tip, direction, Mathf.Lerp(1.05f, .85f, Mathf.Abs(f - .3f)), .11f, i % 2 == 0 ? silver : white, side);
                }
                // The second row hangs along the bone from the tip back towards mid, and two
                // shorter covert rows follow the arm lower down.
                for (int i = 0; i < 6; i++)
                {
                    float f = i / 5f;
                    Feather(wing, Vector3.Lerp(mid, tip, 1 - f * .9f), new Vector3(side * .12f, -1, 0).normalized, Mathf.Lerp(.85f, .7f, f), .1f, i % 2 == 0 ? white : silver, side);
                }
                for (int i = 0; i < 7; i++)
                {
                    float f = i / 6f;
                    Feather(wing, Vector3.Lerp(Vector3.zero, tip, f * .95f) + new Vector3(0, -.03f, -.012f), new Vector3(side * .25f, -1, 0).normalized, .38f, .09f, white, side);
                }
                for (int i = 0; i < 6; i++)
                {
                    float f = i / 5f;
                    Feather(wing, Vector3.Lerp(mid * .6f, tip, f) + new Vector3(0, -.12f, -.02f), new Vector3(side * .2f, -1, 0).normalized, .28f, .08f, silver, side);
                }
                // Scaling is applied after every part is built, so all lengths above are in
                // unscaled wing units.
                wing.localScale = Vector3.one * .2f;
            }
            // Puts every renderer on the model's layer, so the wings are drawn under the same
            // layer rules as the body.
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true)) renderer.gameObject.layer = model.gameObject.layer;
            return root;
        }
        /// <summary>
        /// Vertices are the start, two side points at 35 % of the length, the end, and a point near
        /// the middle nudged 0.006 back along z. The 24 indices form eight triangles: four faces,
        /// each listed in both windings, so the feather shows from either side.
        /// </summary>
        static void Feather(Transform parent, Vector3 start, Vector3 dir, float length, float width, Material mat, int side)
        {
            Vector3 side_axis = Vector3.Cross(dir, Vector3.forward).normalized * width * .5f, end = start + dir * length;
            Vector3[] vertices = { start, start + dir * length * .35f + side_axis, end, start + dir * length * .35f - side_axis, start + dir * length * .35f + side_axis * .15f + new Vector3(0, 0, -.006f) };
            ZeroGeometry.Mesh(parent, "Feather", vertices, new[] { 0, 1, 4, 4, 1, 2, 0, 4, 3, 4, 2, 3, 4, 1, 0, 2, 1, 4, 3, 4, 0, 3, 2, 4 }, mat);
        }
    }
    /// <summary>
    /// Keeps the wing root at the shoulders, behind the model and turned to the character's
    /// horizontal heading.
    /// </summary>
    public sealed class ZeroWingPin : MonoBehaviour
    {
        public Transform Model;
        public float Height;
        public RoR2.CharacterDirection Direction;
        Transform left, right;
        void LateUpdate()
        {
            if (!Model) return;
            // Bones are looked up until the left one is found, so a model without it is searched
            // again every frame.
            if (!left) { left = ZeroModel.Find(Model, "upper_arm.l"); right = ZeroModel.Find(Model, "upper_arm.r"); }
            Vector3 facing = Direction ? Direction.forward : Model.forward;
            facing = Vector3.ProjectOnPlane(facing, Vector3.up);
            // Fallbacks for a near-vertical heading: the model's forward first, then world
            // forward.
            if (facing.sqrMagnitude < .01f) facing = Vector3.ProjectOnPlane(Model.forward, Vector3.up);
            if (facing.sqrMagnitude < .01f) facing = Vector3.forward;
            facing.Normalize();
            float scale = Model.lossyScale.y;
            // World shoulder height is the mean bone height plus 0.06 scaled, or the model origin
            // plus Height scaled when a bone is missing.
            float shoulders = left && right ? (left.position.y + right.position.y) * .5f + .06f * scale : Model.position.y + Height * scale;
            Vector3 at = Model.position - facing * .3f * scale;
            at.y = shoulders;
            transform.SetPositionAndRotation(at, Quaternion.LookRotation(facing, Vector3.up));
        }
    }
}
