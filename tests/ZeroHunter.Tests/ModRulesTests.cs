/*
 * Unit tests that call the mod's builders and solvers directly, with no plugin loaded. They cover
 * balance config binding, the generated meshes (body, props, loft and crossbow), the two-bone arm
 * solver, the cloth chain, the rope's velocity limit and the pose clip buffers. Each test builds
 * its own small GameObject hierarchy with Node and checks numbers or geometry against worked
 * values. Tests run one at a time because they share static state such as HunterBalance.Entries
 * and ZeroGeometry.Template.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;
using ZeroHunter;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeroHunter.Tests
{
    public class ModRulesTests
    {
        /// <summary>
        /// Returns the transform of a new named GameObject. SetParent with worldPositionStays false
        /// attaches it first, and the position is set afterwards, so callers always give world
        /// coordinates. A null parent leaves the node at the scene root.
        /// </summary>
        static Transform Node(string name, Transform parent, Vector3 position)
        {
            var t = new GameObject(name).transform;
            if (parent) t.SetParent(parent, false);
            t.position = position;
            return t;
        }

        [Fact]
        public void BalanceBindsEveryEntryAndReadsSavedValuesInsideTheirRange()
        {
            // A random temp file name keeps each run from reading a config left by an earlier run.
            string path = Path.Combine(Path.GetTempPath(), "zero-balance-" + Path.GetRandomFileName() + ".cfg");
            // Writes saved values into two sections before loading, so Load reads them instead of
            // defaults. The 5000 pierce damage lies outside its allowed range.
            File.WriteAllText(path, "[Durchbohren]\nSchaden pro Bolzen = 5000\n[Pfeilsturm]\nBolzen pro Sekunde = 20\n");
            // Entries is static, so it is cleared first and the count of 26 reflects this Load
            // alone.
            HunterBalance.Entries.Clear();
            HunterBalance.Load(new ConfigFile(path, true));
            Assert.Equal(26, HunterBalance.Entries.Count);
            // 5000 % is clamped to the 2000 % maximum; the rate is not a percent and stays as read.
            Assert.Equal(20f, HunterBalance.PierceDamage, 3);
            Assert.Equal(20f, HunterBalance.StormRate, 3);
            // HuntSpeed is not in the file, so it comes back at its default.
            Assert.Equal(0.2f, HunterBalance.HuntSpeed, 3);
            // P turns a fraction into a percent label (2.5 gives "250 %", 0.355 gives "35.5 %"),
            // while N prints the number as it is.
            Assert.Equal("250 %", HunterBalance.P(2.5f));
            Assert.Equal("35.5 %", HunterBalance.P(0.355f));
            Assert.Equal("12", HunterBalance.N(12f));
            // The static list is cleared again and the file removed, so later tests start empty.
            HunterBalance.Entries.Clear();
            File.Delete(path);
        }

        [Fact]
        public void BodyMeshParserBuildsTheSkinnedBodyAndHangsTheCoatChainFromThePelvis()
        {
            // A minimal rig: a model root with a pelvis at height 1 and a ROOT child at the
            // origin.
            var model = Node("model", null, Vector3.zero);
            var pelvis = Node("pelvis", model, new Vector3(0f, 1f, 0f));
            Node("ROOT", model, Vector3.zero);
            // The static template material is set to a Standard-shader material before the body is
            // built.
            ZeroGeometry.Template = new Material(Shader.Find("Standard"));
            var renderer = ZeroBodyAsset.Build(model);
            // Three vertices and three triangle indices make exactly one triangle.
            Assert.Equal(3, renderer.sharedMesh.vertexCount);
            Assert.Equal(3, renderer.sharedMesh.triangles.Length);
            // Bone 0 is the existing pelvis transform, while bones 1 and 2 are the created coat
            // segments.
            Assert.Equal(pelvis, renderer.bones[0]);
            // Segment 0 starts under the pelvis and segment 1 hangs under it, at its bind position.
            Assert.Equal(pelvis, renderer.bones[1].parent);
            Assert.Equal(renderer.bones[1], renderer.bones[2].parent);
            Assert.True(Vector3.Distance(renderer.bones[2].position, new Vector3(0f, .6f, -.18f)) < 1e-4f);
            // Build also adds a ZeroCloth whose only root is the first coat segment.
            Assert.Equal(new[] { "coat.back.0" }, model.GetComponent<ZeroCloth>().Roots);
            // The third vertex is bound to bone index 2, the lower coat segment.
            Assert.Equal(2, renderer.sharedMesh.boneWeights[2].boneIndex0);
        }

        [Fact]
        public void PropParserColoursEachTriangleGroupFromItsPaletteTexel()
        {
            var parent = Node("bow", null, Vector3.zero);
            var bolt = ZeroProps.Bolt(parent, true);
            var mesh = bolt.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(3, mesh.vertexCount);
            // A u of 0.125 on the first vertex selects the palette texel that colours its group.
            Assert.Equal(0.125f, mesh.uv[0].x, 4);
            Assert.Equal(1.35f, bolt.localScale.x, 4);
        }

        [Fact]
        public void LoftCapsAreWoundTheWayItsWallsAre()
        {
            // A one-metre tube along +y with unit cross-sections and 8 sides, so its middle lies
            // at (0, 0.5, 0).
            var loft = ZeroGeometry.Loft(Node("loft", null, Vector3.zero), "Tube", new[] { Vector3.zero, Vector3.up }, new[] { Vector2.one, Vector2.one }, 8, null);
            var mesh = loft.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] v = mesh.vertices; int[] t = mesh.triangles;
            // Each face's normal against the way from the tube's middle to the face: one sign for all.
            var signs = Enumerable.Range(0, t.Length / 3).Select(f => System.Math.Sign(Vector3.Dot(Vector3.Cross(v[t[3 * f + 1]] - v[t[3 * f]], v[t[3 * f + 2]] - v[t[3 * f]]),
                (v[t[3 * f]] + v[t[3 * f + 1]] + v[t[3 * f + 2]]) / 3f - new Vector3(0f, .5f, 0f))));
            // A cap wound opposite to the walls would add the other sign; a degenerate face would
            // add a zero.
            Assert.Single(signs.Distinct());
        }

        [Fact]
        public void CrossbowGeneratorBuildsTheNamedPartsTheAnimationsDrive()
        {
            var bow = ZeroCrossbow.Build(Node("hand", null, Vector3.zero), "ZeroCrossbowRight");
            // ZeroModel.Find must locate each name the animations drive in the built hierarchy.
            foreach (string part in new[] { "LoadedBolt", "CrossbowString", "SilverLimb1", "SilverLimb-1", "CompactRail" })
                Assert.True(ZeroModel.Find(bow, part), part);
            // Every mesh, inactive children included, must hold whole triangles and only indices
            // below its vertex count.
            Assert.All(bow.GetComponentsInChildren<MeshFilter>(true), f => Assert.True(f.sharedMesh.triangles.Length % 3 == 0 && f.sharedMesh.triangles.Max() < f.sharedMesh.vertexCount));
        }

        /// <summary>
        /// A right arm laid along +x at height 1.4, with shoulder at 0, elbow at 0.3 and wrist at
        /// 0.6, so both bones are 0.3 long. Three fingers sit at 0.7. The crossbow sits 0.05 past
        /// the wrist.
        /// </summary>
        static (Transform root, Transform upper, Transform lower, ZeroArm arm) Arm()
        {
            var root = Node("model", null, Vector3.zero);
            var upper = Node("upper_arm.r", root, new Vector3(0f, 1.4f, 0f));
            var lower = Node("lower_arm.r", upper, new Vector3(.3f, 1.4f, 0f));
            var hand = Node("hand.r", lower, new Vector3(.6f, 1.4f, 0f));
            Node("finger1.1.r", hand, new Vector3(.7f, 1.4f, .02f));
            Node("finger2.1.r", hand, new Vector3(.7f, 1.4f, 0f));
            Node("finger4.1.r", hand, new Vector3(.7f, 1.4f, -.02f));
            var bow = Node("ZeroCrossbowRight", hand, new Vector3(.65f, 1.4f, 0f));
            return (root, upper, lower, new ZeroArm(root, ".r", bow));
        }

        [Fact]
        public void ArmPutsTheGripOnTargetInReachAndStretchesTheUpperArmOutOfReach()
        {
            var (_, upper, lower, arm) = Arm();
            // In reach: the grip lands on the target and the elbow bends toward the pole.
            var grip = new Vector3(.35f, 1.4f, .3f);
            // The pole lies above the arm at y 2, so the solved elbow has to rise above 1.4.
            arm.Solve(grip, Quaternion.identity, new Vector3(.2f, 2f, .15f));
            Assert.True(Vector3.Distance(arm.GripPosition, grip) < 1e-3f);
            Assert.True(lower.position.y > 1.4f);
            // In reach, the upper bone keeps its 0.3 rest length.
            Assert.Equal(.3f, Vector3.Distance(upper.position, lower.position), 3);
            // Out of reach: the wrist 0.7 m away stretches the upper arm to 0.415, so the elbow
            // sits 0.409 along and 0.072 up, about 10° off the shoulder-wrist line.
            var (_, upper2, lower2, arm2) = Arm();
            // The target is 0.7 from the shoulder while the rest arm reaches 0.6. The grip goal
            // adds the 0.05 x offset the crossbow has from the wrist.
            var wristTarget = upper2.position + new Vector3(0f, 0f, .7f);
            arm2.Solve(wristTarget + new Vector3(.05f, 0f, 0f), Quaternion.identity, upper2.position + new Vector3(0f, 1f, .35f));
            var toElbow = lower2.position - upper2.position;
            Assert.Equal(Mathf.Atan2(.072f, .409f) * Mathf.Rad2Deg, Vector3.Angle(toElbow, Vector3.forward), 1);
        }

        [Fact]
        public void RelaxedPoseSolvesBackToTheSameArm()
        {
            var (_, upper, lower, arm) = Arm();
            // Relaxed turns two directions into a grip and pole. Solving with them must point the
            // upper arm along the first direction within 1° and land the grip within 1 mm.
            arm.Relaxed(new Vector3(0f, -1f, .2f), new Vector3(0f, -.3f, 1f), Quaternion.identity, out Vector3 grip, out Vector3 pole);
            arm.Solve(grip, Quaternion.identity, pole);
            Assert.True(Vector3.Angle(lower.position - upper.position, new Vector3(0f, -1f, .2f)) < 1f);
            Assert.True(Vector3.Distance(arm.GripPosition, grip) < 1e-3f);
        }

        /// <summary>
        /// A three-joint coat chain laid horizontally along +x at height 1 with 0.3 segments, plus
        /// leg bones named thigh.l and calf.l. The cloth uses only the colliders named here. It
        /// runs 120 frames, and the chain's free end is returned.
        /// </summary>
        static Transform Cloth(params string[] colliders)
        {
            var model = new GameObject("model");
            var root = Node("coat.side.0", model.transform, new Vector3(0f, 1f, 0f));
            var mid = Node("coat.side.1", root, new Vector3(.3f, 1f, 0f));
            var end = Node("coat.side.2", mid, new Vector3(.6f, 1f, 0f));
            // A vertical leg capsule through the end's rest position.
            Node("thigh.l", model.transform, new Vector3(.6f, 1.3f, 0f));
            Node("calf.l", model.transform, new Vector3(.6f, .7f, 0f));
            var cloth = model.AddComponent<ZeroCloth>();
            // Roots and Colliders are set before any frame runs, so the first update already sees
            // them.
            cloth.Roots = new[] { "coat.side.0" };
            cloth.Colliders = colliders;
            for (int i = 0; i < 120; i++) Host.Frame();
            return end;
        }

        [Fact]
        public void ClothChainSagsKeepsItsSegmentLengthsAndStaysOutOfLegColliders()
        {
            var end = Cloth();
            // The end starts at height 1, so dropping below 0.99 shows gravity acted.
            Assert.True(end.position.y < .99f, "the free end sags: " + end.position);
            Assert.Equal(.3f, Vector3.Distance(end.parent.parent.position, end.parent.position), 2);
            Assert.Equal(.3f, Vector3.Distance(end.parent.position, end.position), 2);
            // The leg pushes the end out of its axis, toward radius plus thickness (0.15).
            var pushed = Cloth("thigh.l", "calf.l");
            // The end's horizontal distance from the leg axis at x 0.6, z 0 must exceed 0.1.
            Assert.True(new Vector2(pushed.position.x - .6f, pushed.position.z).magnitude > .1f, "pushed out of the leg: " + pushed.position);
        }

        [Fact]
        public void RopeRemovesOnlyTheOutwardPartOfTheVelocity()
        {
            // A bare body with the components a hook state's outer machine may reach for.
            var body = new GameObject("ZeroBody");
            body.AddComponent<CharacterBody>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            var machine = body.AddComponent<EntityStateMachine>();
            var hook = new HunterHook { outer = machine };
            // Attached, Anchor and ropeLength are set by reflection because the test cannot set
            // them directly.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            typeof(HunterHook).GetProperty("Attached").SetValue(hook, true);
            typeof(HunterHook).GetProperty("Anchor").SetValue(hook, new Vector3(-10f, 0f, 0f));
            typeof(HunterHook).GetField("ropeLength", flags).SetValue(hook, 10f);
            // From (10, 0, 0) off the anchor with rope 10, (0, 50, 0) over 0.02 s becomes (-2.5, 49.75, 0).
            var velocity = new Vector3(0f, 50f, 0f);
            hook.ConstrainVelocity(ref velocity, .02f);
            Assert.Equal(-2.5f, velocity.x, 1);
            Assert.Equal(49.75f, velocity.y, 1);
            // Inside the rope nothing changes.
            var inward = new Vector3(-50f, 0f, 0f);
            hook.ConstrainVelocity(ref inward, .02f);
            // Velocity toward the anchor passes through unchanged.
            Assert.Equal(-50f, inward.x, 3);
        }

        [Fact]
        public void PoseClipsMirrorRightHandClipsOntoTheLeftHand()
        {
            // Each clip writes into a 40-float buffer, once plain and once mirrored via the fourth
            // argument. V reads a vector at a slot: slots 0 and 3 hold the right hand's offset and
            // rotation, and slot 6 holds the left hand's offset.
            var right = new float[40];
            var left = new float[40];
            ZeroClips.Add("Shot", .59f, 1f, false, right);
            ZeroClips.Add("Shot", .59f, 1f, true, left);
            // At the peak of the shot pulse the right hand kicks back 0.045 and pitches 7° up.
            Assert.Equal(-.045f, ZeroClips.V(right, 0).z, 3);
            Assert.Equal(-7f, ZeroClips.V(right, 3).x, 2);
            Assert.Equal(Vector3.zero, ZeroClips.V(right, 6));
            Assert.Equal(-.045f, ZeroClips.V(left, 6).z, 3);
            Assert.Equal(Vector3.zero, ZeroClips.V(left, 0));
            // Draw reports a positive loop period, while Shot is a one-off clip.
            Assert.True(ZeroClips.IsLoop("Draw", out float period) && period > 0f);
            Assert.False(ZeroClips.IsLoop("Shot", out _));
        }
    }
}
