/*
 * Rebuilds a Bandit-based character prefab into this character's world model, then animates it
 * procedurally every frame. BuildWorld runs once on the prefab: it applies the base skin by hand,
 * hides the Bandit meshes, trims the head from the body mesh, tints the materials, adds generated
 * crossbows and replaces the skin list with one new skin. It also adds ZeroModel, whose LateUpdate
 * runs after animation. LateUpdate first undoes its own writes from the previous frame, then
 * samples clip poses from ZeroClips, rotates spine and leg bones, and solves both arms with
 * ZeroArm toward aimed or relaxed targets. It then drives the weapon effects and sways the tails.
 * Smoothed pose arrays and blend values carry over from frame to frame, and Start must have
 * created both arms before LateUpdate does anything.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace ZeroHunter
{
    /// <summary>
    /// A high execution order makes this LateUpdate run after the late updates of scripts with a
    /// lower order, so its bone writes land on top of theirs.
    /// </summary>
    [DefaultExecutionOrder(9000)]
    public sealed class ZeroModel : MonoBehaviour
    {
        /// <summary>
        /// When true, the arms keep the full IK result, because the armIk blend back toward the
        /// captured rotations is skipped.
        /// </summary>
        public bool Display;
        /// <summary>
        /// The crossbows are assigned in BuildWorld, before Start passes them to the ZeroArm
        /// instances.
        /// </summary>
        public Transform RightCrossbow, LeftCrossbow;
        /// <summary>
        /// The tail block in LateUpdate runs only when both tails are set. Each tail's parent is
        /// also rotated there.
        /// </summary>
        public Transform TailLeft, TailRight;

        /// <summary>
        /// Created in Start. LateUpdate returns early until both exist.
        /// </summary>
        private ZeroArm right, left;
        private CharacterModel characterModel;
        private CharacterBody body;
        private ZeroController control;
        private bool dabFaceKnown;
        private Vector3 dabFace;
        /// <summary>
        /// Smoothed arm swing values, driven by how far the matching leg leans forward.
        /// </summary>
        private float armSwingR, armSwingL;
        /// <summary>
        /// Ranges from 0 (relaxed) to 1 (aimed). It rises at 10 per second and falls at 5 per
        /// second.
        /// </summary>
        private float aimBlend;
        /// <summary>
        /// Grows by speed × 1.5 each second and is used only for the tail sway.
        /// </summary>
        private float gaitPhase;
        private float clothPitch, clothRoll;
        /// <summary>
        /// Time stamp until which the aimed stance is held after the last aiming motion, 0.7 s past
        /// it.
        /// </summary>
        private float aimHold;
        /// <summary>
        /// Ranges from 0 to 1 and moves at 6 per second toward 1 while a hook is attached.
        /// </summary>
        private float hangBlend;
        public float AimBlend { get { return aimBlend; } }
        public float HangBlend { get { return hangBlend; } }
        private Transform boneBase, boneStomach, boneChest, boneHead, clavR, clavL, thighR, calfR, thighL, calfL;
        /// <summary>
        /// Starts at 1, so the first frame applies the full IK.
        /// </summary>
        private float armIk = 1f;
        /// <summary>
        /// goal is rebuilt from the clips each frame, and pose eases toward it. Slots 0 and 6 hold
        /// hand offsets, 3 and 9 hand rotations, 12 to 36 bone Euler angles, and 39 the vertical
        /// drop of the base bone.
        /// </summary>
        private readonly float[] pose = new float[40], goal = new float[40];
        /// <summary>
        /// Maps each bone to a pair: its rotation before the write and the rotation written.
        /// Restore uses the second value to tell whether the bone was left untouched since.
        /// </summary>
        private readonly Dictionary<Transform, Quaternion[]> written = new Dictionary<Transform, Quaternion[]>();
        /// <summary>
        /// Hold the same before and after record for the base bone's local position, with
        /// baseTouched marking that it is valid.
        /// </summary>
        private Vector3 baseWritten, baseSource;
        private bool baseTouched;

        // Exact local names only; a substring match could hit unrelated meshes.
        public static Transform Find(Transform root, string name)
        {
            // Walks the whole hierarchy, inactive children included, on every call and returns the
            // first exact match, or null.
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
            return null;
        }

        /// <summary>
        /// Runs once on the body prefab. The base skin is applied before the renderers are read, so
        /// the material copies and mesh records below start from the skinned Bandit meshes and
        /// materials.
        /// </summary>
        public static void BuildWorld(GameObject prefab)
        {
            // The prefab must have a ModelLocator with a model transform, otherwise the next lines
            // throw.
            var locator = prefab.GetComponent<ModelLocator>();
            Transform model = locator.modelTransform;
            model.name = "mdlZero";
            var skinController = model.GetComponent<ModelSkinController>();
            // Only the first skin is applied, and its animator controller is loaded synchronously.
            if (skinController != null && skinController.skins.Length > 0)
            {
                LoadBaseSkin(skinController.skins[0], model);
                var baseAnimator = model.GetComponent<Animator>();
                if (baseAnimator != null && skinController.animatorControllerRef != null)
                    baseAnimator.runtimeAnimatorController = skinController.animatorControllerRef.WaitForCompletion();
            }
            var cm = model.GetComponent<CharacterModel>();

            var renderers = model.GetComponentsInChildren<Renderer>(true);
            // The first renderer with a material becomes the template for generated geometry.
            foreach (Renderer rn in renderers) if (rn.sharedMaterial) { ZeroGeometry.Template = rn.sharedMaterial; break; }

            foreach (Renderer rn in renderers)
            {
                // GunMesh and Bandit meshes carry the Bandit silhouette; the
                // Zero body is generated geometry and the bow its own asset.
                if (Hidden(rn.name)) { rn.gameObject.SetActive(false); continue; }

                var smr = rn as SkinnedMeshRenderer;
                if (smr != null && smr.sharedMesh && rn.name == "Bandit2BodyMesh")
                    smr.sharedMesh = WithoutHead(smr);
                if (rn.name == "CommandoMesh")
                {
                    // Reactivate the mesh and every parent up to the model root.
                    for (Transform a = rn.transform; a && a != model; a = a.parent)
                        a.gameObject.SetActive(true);
                }
                // Every remaining renderer gets its own copy of its material, so the tinting below
                // leaves the shared asset alone.
                var mat = new Material(rn.sharedMaterial);
                mat.name = "Zero_" + rn.name;
                if (rn is SkinnedMeshRenderer)
                {
                    // Skinned meshes lose their texture and emission, which leaves a flat tint.
                    if (mat.HasProperty("_MainTex")) mat.SetTexture("_MainTex", Texture2D.whiteTexture);
                    if (mat.HasProperty("_EmPower")) mat.SetFloat("_EmPower", 0f);
                }
                // The tint is chosen by name: "Coat" gets a dark red, "Arms" a near-black, and
                // everything else a slightly different near-black.
                if (mat.HasProperty("_Color"))
                    mat.SetColor("_Color", rn.name.Contains("Coat") ? new Color(0.300f, 0.045f, 0.095f)
                        : rn.name.Contains("Arms") ? new Color(0.075f, 0.070f, 0.085f) : new Color(0.085f, 0.080f, 0.095f));
                rn.sharedMaterial = mat;
            }

            // A separate pass, so ZeroArmMesh.Prepare sees the arm mesh after every material has
            // been replaced.
            foreach (Renderer rn in renderers)
                if (rn.name == "CommandoMesh") ZeroArmMesh.Prepare(rn);

            var zm = model.gameObject.AddComponent<ZeroModel>();
            zm.characterModel = cm;

            ZeroBodyAsset.Build(model);

            // Item displays parented to the "Head" child are shifted down 0.08 and back 0.07.
            // Every other display gets no offset.
            ItemDisplayFix.Apply(model, (child, pos, bone) => child == "Head"
                ? new Vector3(0f, -0.08f, -0.07f) : Vector3.zero);

            zm.RightCrossbow = ZeroGeometry.Crossbow(Find(model, "hand.r"), "ZeroCrossbowRight");
            zm.LeftCrossbow = ZeroGeometry.Crossbow(Find(model, "hand.l"), "ZeroCrossbowLeft");
            // Both bows are scaled to 0.8 before alignment, so the grip offset in AlignEquipment
            // is scaled too.
            foreach (Transform cb in new[] { zm.RightCrossbow, zm.LeftCrossbow }) cb.localScale = Vector3.one * 0.8f;
            AlignEquipment(model, zm.RightCrossbow, ".r", bow: true);
            AlignEquipment(model, zm.LeftCrossbow, ".l", bow: true);

            // The AimAnimator is matched by type name and disabled, so aiming comes from this
            // component's own solve.
            foreach (var mb in model.GetComponents<MonoBehaviour>())
                if (mb && mb.GetType().Name == "AimAnimator") mb.enabled = false;

            // The renderer list is rebuilt from the model as it now stands, including the
            // crossbows and generated parts. Particle renderers and hidden meshes are left out.
            var infos = new List<CharacterModel.RendererInfo>();
            foreach (Renderer rn in model.GetComponentsInChildren<Renderer>(true))
            {
                if (rn is ParticleSystemRenderer || Hidden(rn.name)) continue;
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = rn, defaultMaterial = rn.sharedMaterial,
                    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false
                });
            }
            cm.baseRendererInfos = infos.ToArray();

            if (skinController != null)
            {
                var skin = ScriptableObject.CreateInstance<SkinDef>();
                skin.name = "ZeroDefault";
                skin.nameToken = "ZERO_SKIN_NAME";
                skin.icon = ZeroIcons.Make(7);
                skin.rootObject = model.gameObject;
                skin.baseSkins = new SkinDef[0];

                var parameters = ScriptableObject.CreateInstance<SkinDefParams>();
                // Fills every null array field with an empty array before the skin data is used.
                InitArrays(parameters);
                parameters.rendererInfos = cm.baseRendererInfos;
                var meshes = new List<SkinDefParams.MeshReplacement>();
                // Each renderer's current mesh is recorded, whether it comes from a skinned
                // renderer or a MeshFilter, so applying the skin restores the same meshes.
                // Renderers with neither are skipped.
                foreach (CharacterModel.RendererInfo info in cm.baseRendererInfos)
                {
                    var source = info.renderer as SkinnedMeshRenderer;
                    MeshFilter staticFilter = info.renderer.GetComponent<MeshFilter>();
                    Mesh sharedMesh = source ? source.sharedMesh : staticFilter ? staticFilter.sharedMesh : null;
                    if (sharedMesh) meshes.Add(new SkinDefParams.MeshReplacement
                    {
                        renderer = info.renderer, mesh = sharedMesh
                    });
                }
                parameters.meshReplacements = meshes.ToArray();
                skin.skinDefParams = parameters;
                // One parameters object serves as both the normal and the optimized skin data.
                skin.optimizedSkinDefParams = parameters;
                InitArrays(skin);
                // Replaces every existing skin with this one. ZeroSkins.Build then receives
                // InitArrays so it can prepare further skins the same way.
                skinController.skins = new SkinDef[] { skin };
                ZeroSkins.Build(model, skinController, cm, skin, InitArrays);
            }
        }

        /// <summary>
        /// A direct reference wins. Otherwise a valid address is loaded synchronously, and without
        /// either the result is null.
        /// </summary>
        private static T Load<T>(AssetReferenceT<T> address, T direct) where T : UnityEngine.Object
        {
            return direct ? direct : address != null && address.RuntimeKeyIsValid() ? Addressables.LoadAssetAsync<T>(address.RuntimeKey).WaitForCompletion() : null;
        }

        /// <summary>
        /// Matches by prefix, so any renderer named GunMesh… or Bandit… is hidden.
        /// </summary>
        private static bool Hidden(string name) { return name.StartsWith("GunMesh") || name.StartsWith("Bandit"); }

        /// <summary>
        /// Applies a skin without the skin system, matching every object by name inside this model.
        /// The steps are: object activations (skipping those that spawn prefabs), then default
        /// materials, then mesh replacements on a skinned renderer or on a MeshFilter. It throws if
        /// the skin data cannot be loaded.
        /// </summary>
        private static void LoadBaseSkin(SkinDef skin, Transform model)
        {
            SkinDefParams parameters = Load(skin.skinDefParamsAddress, skin.skinDefParams);
            if (!parameters) throw new System.Exception("Bandit base skin data unavailable");
            foreach (SkinDefParams.GameObjectActivation activation in parameters.gameObjectActivations)
                if (activation.gameObject && !activation.spawnPrefabOnModelObject)
                {
                    Transform t = Find(model, activation.gameObject.name);
                    if (t) t.gameObject.SetActive(activation.shouldActivate);
                }
            foreach (CharacterModel.RendererInfo info in parameters.rendererInfos)
            {
                if (!info.renderer) continue;
                Transform t = Find(model, info.renderer.name);
                Renderer r = t ? t.GetComponent<Renderer>() : null;
                if (r) r.sharedMaterial = Load(info.defaultMaterialAddress, info.defaultMaterial);
            }
            foreach (SkinDefParams.MeshReplacement replacement in parameters.meshReplacements)
            {
                if (!replacement.renderer) continue;
                Transform t = Find(model, replacement.renderer.name);
                if (!t) continue;
                Mesh mesh = Load(replacement.meshAddress, replacement.mesh);
                SkinnedMeshRenderer skinned = t.GetComponent<SkinnedMeshRenderer>();
                if (skinned) skinned.sharedMesh = mesh;
                else
                {
                    MeshFilter filter = t.GetComponent<MeshFilter>();
                    if (filter) filter.sharedMesh = mesh;
                }
            }
        }

        /// <summary>
        /// Goes through the instance fields by reflection, public and private. Only array fields
        /// that are null are replaced, each with an empty array of its element type.
        /// </summary>
        private static void InitArrays(object value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsStatic && field.FieldType.IsArray && field.GetValue(value) == null)
                    field.SetValue(value, Array.CreateInstance(field.FieldType.GetElementType(), 0));
        }

        /// <summary>
        /// Copies the mesh and removes the triangles that are mostly weighted to the "head" or
        /// "hat" bones. The vertices stay in the mesh, and only the index lists shrink.
        /// </summary>
        private static Mesh WithoutHead(SkinnedMeshRenderer source)
        {
            Mesh mesh = UnityEngine.Object.Instantiate(source.sharedMesh);
            mesh.name = "ZeroBodyBase";
            BoneWeight[] weights = mesh.boneWeights;
            var keep = new bool[weights.Length];
            for (int i = 0; i < weights.Length; i++)
            {
                BoneWeight w = weights[i];
                float head = 0f;
                foreach (var pair in new[] {
                    new KeyValuePair<int, float>(w.boneIndex0, w.weight0), new KeyValuePair<int, float>(w.boneIndex1, w.weight1),
                    new KeyValuePair<int, float>(w.boneIndex2, w.weight2), new KeyValuePair<int, float>(w.boneIndex3, w.weight3) })
                    if (pair.Key < source.bones.Length && source.bones[pair.Key] &&
                        (source.bones[pair.Key].name == "head" || source.bones[pair.Key].name == "hat")) head += pair.Value;
                // The combined head and hat weight must stay below 0.4. For example, 0.3 on head
                // plus 0.2 on hat gives 0.5, and that vertex is dropped. Bone indices outside the
                // bones array are ignored.
                keep[i] = head < 0.4f;
            }

            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                int[] tris = mesh.GetTriangles(s);
                List<int> kept = new List<int>();
                // A triangle survives only if all three of its vertices are kept, so no triangle
                // is left pointing into the removed region.
                for (int t = 0; t < tris.Length; t += 3)
                    if (keep[tris[t]] && keep[tris[t + 1]] && keep[tris[t + 2]]) kept.AddRange(new[] { tris[t], tris[t + 1], tris[t + 2] });
                mesh.SetTriangles(kept, s);
            }
            return mesh;
        }

        // Grip frame from the thumb, the little finger and the finger web.
        public static Quaternion GripFrame(Transform model, string side)
        {
            Transform hand = Find(model, "hand" + side), thumb = Find(model, "thumb.1" + side);
            Transform finger = Find(model, "finger4.1" + side), web = Find(model, "finger2.1" + side);
            // z points from finger4.1 to the thumb and y from the hand to finger2.1. Their cross
            // product gives x, which is negated on the left side to mirror the frame.
            Vector3 z = (thumb.position - finger.position).normalized;
            Vector3 y = (web.position - hand.position).normalized;
            Vector3 x = Vector3.Cross(z, y).normalized;
            if (side == ".l") x = -x;
            // Forward is x and up is z. The call throws if any of the four bones is missing.
            return Quaternion.LookRotation(x, z);
        }

        private static void AlignEquipment(Transform model, Transform equipment, string side, bool bow = false)
        {
            Transform hand = Find(model, "hand" + side), thumb = Find(model, "thumb.1" + side);
            Transform middle = Find(model, "finger4.1" + side), web = Find(model, "finger2.1" + side);
            // The equipment sits midway between the thumb and finger4.1, pushed 15% of the
            // hand-to-web vector toward the fingers.
            equipment.position = (thumb.position + middle.position) * 0.5f + (web.position - hand.position) * 0.15f;
            equipment.rotation = GripFrame(model, side);
            if (bow)
            {
                Transform index = Find(model, "finger1.1" + side);
                Vector3 bone = (index.position - middle.position).normalized;
                Vector3 across = Vector3.ProjectOnPlane(web.position - hand.position, bone).normalized;
                equipment.rotation = Quaternion.LookRotation(across, bone);
                Vector3 gripOffset = new Vector3(0f, -0.08f, 0.025f);
                // The grip offset is in the bow's local space, so TransformVector applies the 0.8
                // scale set earlier: it moves 0.064 along local down and 0.02 along local forward.
                equipment.position -= equipment.TransformVector(gripOffset);
            }
        }

        /// <summary>
        /// Finds the body through the CharacterModel or a parent. control can stay null, and
        /// LateUpdate then treats the motion as Idle. Bones that aren't found stay null, and Rotate
        /// and LegForward skip them.
        /// </summary>
        void Start()
        {
            characterModel = GetComponent<CharacterModel>();
            body = characterModel ? characterModel.body : null;
            if (!body) body = GetComponentInParent<CharacterBody>();
            control = body ? body.GetComponent<ZeroController>() : null;
            right = new ZeroArm(transform, ".r", RightCrossbow);
            left = new ZeroArm(transform, ".l", LeftCrossbow);

            boneBase = Find(transform, "base");
            boneStomach = Find(transform, "stomach");
            boneChest = Find(transform, "chest");
            boneHead = Find(transform, "head");
            clavR = Find(transform, "clavicle.r");
            clavL = Find(transform, "clavicle.l");
            thighR = Find(transform, "thigh.r"); calfR = Find(transform, "calf.r");
            thighL = Find(transform, "thigh.l"); calfL = Find(transform, "calf.l");
        }

        /// <summary>
        /// For each hand, h 0 right and h 1 left, works out a firing amount from 0 to 1 and a
        /// recovery value, then drives the crossbow pose and its lazily added feedback component.
        /// Later checks override earlier ones: a hand shot window gives elapsed ÷ duration, for
        /// example 0.2 s into 0.5 s gives 0.4. Volley then drives both hands, Night only
        /// control.MotionHand, and Impale only the right hand.
        /// </summary>
        public static void AnimateWeapons(Transform right, Transform left, ZeroController control, string motion, float t)
        {
            FireEquipment(right, control); FireEquipment(left, control);
            // Reads control.Motion directly rather than the motion argument, so the storm wisps
            // follow the controller's state.
            bool stormActive = control != null && control.Motion == "Storm";
            StormEquipment(right, stormActive); StormEquipment(left, stormActive);
            for (int h = 0; h < 2; h++)
            {
                float amount = 0f, recovery = 0.18f;
                bool fire = false;
                if (control != null && control.HandDuration[h] > 0f)
                {
                    float e = Time.time - control.HandStart[h];
                    if (e >= 0f && e < control.HandDuration[h]) { amount = e / control.HandDuration[h]; fire = true; }
                }
                if (motion == "Volley") { amount = t; recovery = 0.35f; fire = true; }
                if (motion == "Night" && control != null && control.MotionHand == h) { amount = t; recovery = 0.2f; fire = true; }
                if (motion == "Impale" && h == 0) { amount = t; recovery = 0.38f; fire = true; }
                Transform bow = h == 0 ? right : left;
                ZeroAnimations.Crossbow(bow, fire ? amount : 0f, recovery);
                var feedback = bow.GetComponent<ZeroWeaponFeedback>();
                if (!feedback) feedback = bow.gameObject.AddComponent<ZeroWeaponFeedback>();
                feedback.Animate(fire, amount, recovery, motion == "Volley", motion == "Storm");
            }
            // Draw visuals are updated after the firing pose, so the string and limb positions for
            // the draw are written last.
            DrawEquipment(right, control); DrawEquipment(left, control);
        }

        /// <summary>
        /// The aura is created only the first time a draw starts. After that its flash receives
        /// draw false and progress 0 whenever no draw is active.
        /// </summary>
        private static void DrawEquipment(Transform bow, ZeroController control)
        {
            if (!bow) return;
            bool draw = control != null && control.Motion == "Draw";
            float p = draw ? control.DrawProgress : 0f;
            bool ready = draw && control.DrawReady;
            Transform aura = bow.Find("ZeroDrawEnergy");
            Transform armedBolt = Find(bow, "LoadedBolt");
            if (!aura && draw)
            {
                aura = new GameObject("ZeroDrawEnergy").transform;
                aura.gameObject.layer = bow.gameObject.layer;
                aura.SetParent(bow, false);
                // The aura sits 0.22 ahead of the loaded bolt in the bolt's own space, converted
                // into bow space, with a fixed offset when the bolt is absent.
                aura.localPosition = armedBolt ? bow.InverseTransformPoint(armedBolt.TransformPoint(new Vector3(0f, 0f, 0.22f)))
                    : new Vector3(0f, 0.12f, 0.42f);
                var spec = ZeroFx.DrawEnergy; spec.Local = true;
                ZeroFx.Attach(aura, "Wisps", Vector3.zero, spec);
                var core = new GameObject("Core");
                core.layer = bow.gameObject.layer;
                core.transform.SetParent(aura, false);
                var glow = core.AddComponent<SpriteRenderer>();
                Texture2D image = ZeroFx.GlowTex;
                // Using the texture width as pixels per unit makes the sprite one unit wide.
                glow.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f), image.width);
                glow.sortingOrder = 5;
            }
            if (!aura) return;
            var flash = aura.GetComponent<ZeroDrawFlash>();
            if (!flash) flash = aura.gameObject.AddComponent<ZeroDrawFlash>();
            flash.Set(draw, p, ready);
            if (draw)
            {
                // Bend the limbs with the draw progress.
                foreach (int side in new[] { -1, 1 })
                {
                    Transform limb = Find(bow, "SilverLimb" + side);
                    // At full draw, the limbs turn 8 degrees of yaw and 5 degrees of roll,
                    // mirrored by side.
                    if (limb) limb.localRotation = Quaternion.Euler(0f, side * p * 8f, side * p * 5f);
                }
                Transform string_ = Find(bow, "CrossbowString");
                if (string_)
                {
                    LineRenderer line = string_.GetComponent<LineRenderer>();
                    // Pulling only the centre point draws the string back
                    // without moving either tip.
                    if (line) line.SetPosition(1, new Vector3(0f, 0.070f, Mathf.Lerp(-0.060f, -0.100f, p)));
                }
            }
        }

        /// <summary>
        /// Creates the wisps on first activation, then only starts or stops emission. StopEmitting
        /// lets the particles already alive finish.
        /// </summary>
        private static void StormEquipment(Transform bow, bool active)
        {
            if (!bow) return;
            Transform fx = bow.Find("ZeroStormWisps");
            if (!fx && active) fx = ZeroFx.Attach(bow, "ZeroStormWisps", new Vector3(0f, 0.100f, 0.300f), ZeroFx.StormWisps).transform;
            if (fx)
            {
                ParticleSystem particles = fx.GetComponent<ParticleSystem>();
                if (active && !particles.isEmitting) particles.Play();
                else if (!active && particles.isEmitting) particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        // Embers around the model for as long as the body is burning.
        private static void HuntAura(Transform model, ZeroController control)
        {
            if (!model || !control) return;
            bool burning = HunterKit.Burning(control.GetComponent<CharacterBody>());
            Transform wisps = model.Find("ZeroHuntEmbers");
            if (!wisps && burning)
                wisps = ZeroFx.Attach(model, "ZeroHuntEmbers", new Vector3(0f, 0.150f, 0f), ZeroFx.HuntEmbers).transform;
            if (wisps)
            {
                ParticleSystem particles = wisps.GetComponent<ParticleSystem>();
                if (burning && !particles.isEmitting) particles.Play();
                else if (!burning && particles.isEmitting) particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        /// <summary>
        /// The flames are toggled by activating and deactivating the object, not by starting and
        /// stopping particles.
        /// </summary>
        private static void FireEquipment(Transform bow, ZeroController control)
        {
            if (!bow || !control) return;
            bool burning = HunterKit.Burning(control.GetComponent<CharacterBody>());
            Transform fire = bow.Find("WildHuntFlames");
            if (!fire && burning)
            {
                fire = ZeroGeometry.Root(bow, "WildHuntFlames", new Vector3(0f, 0.1f, 0.35f), Quaternion.identity);
                ZeroFireVisual.Create(fire, false);
                // Keep the whole visual tree on the bow's render layer.
                foreach (Transform child in fire.GetComponentsInChildren<Transform>(true))
                    child.gameObject.layer = bow.gameObject.layer;
            }
            if (fire && fire.gameObject.activeSelf != burning) fire.gameObject.SetActive(burning);
        }

        /// <summary>
        /// Reverts only bones that still hold the rotation written last frame. A bone that the
        /// animator overwrote since keeps its new value. Without this, each frame's offsets would
        /// stack on the last.
        /// </summary>
        private void Restore()
        {
            foreach (var pair in written)
                if (pair.Key && pair.Key.localRotation == pair.Value[1]) pair.Key.localRotation = pair.Value[0];
            written.Clear();
            if (boneBase && baseTouched && boneBase.localPosition == baseWritten) boneBase.localPosition = baseSource;
            baseTouched = false;
        }

        /// <summary>
        /// Bones whose offset is near zero are skipped and not recorded. The Euler offset is
        /// applied about the model's axes by conjugating it with the model rotation, then put in
        /// front of the bone's world rotation.
        /// </summary>
        private void Rotate(Transform bone, int index)
        {
            if (!bone) return;
            Vector3 euler = ZeroClips.V(pose, index);
            if (euler.sqrMagnitude < 1e-6f) return;
            Quaternion before = bone.localRotation;
            bone.rotation = transform.rotation * Quaternion.Euler(euler) * Quaternion.Inverse(transform.rotation) * bone.rotation;
            written[bone] = new[] { before, bone.localRotation };
        }

        // Signed forward lean of a leg, projected onto the model's own
        // front-back axis.
        private float LegForward(Transform thigh, Transform calf)
        {
            if (!thigh || !calf) return 0f;
            Vector3 local = transform.InverseTransformDirection(calf.position - thigh.position);
            // Returns the forward component of the thigh-to-calf direction in model space, between
            // -1 and 1. A calf straight below the thigh gives 0.
            return local.sqrMagnitude > 1e-6f ? local.normalized.z : 0f;
        }

        /// <summary>
        /// goal is rebuilt from the clips each frame: a Shot clip for each hand inside its window
        /// (mirrored for the left), the current motion clip unless it is Idle or Shot, and the hang
        /// pose. Without a controller goal stays zero, so pose decays back to rest.
        /// </summary>
        private void SamplePose(string motion, float t)
        {
            Array.Clear(goal, 0, goal.Length);
            if (control != null)
            {
                for (int h = 0; h < 2; h++)
                {
                    float d = control.HandDuration[h];
                    if (d <= 0f) continue;
                    float e = Time.time - control.HandStart[h];
                    if (e >= 0f && e < d) ZeroClips.Add("Shot", e / d, 1f, h == 1, goal);
                }
                if (motion != "Idle" && motion != "Shot")
                {
                    float duration;
                    if (ZeroClips.IsLoop(motion, out duration))
                    {
                        // Looping clips repeat and fade in over the first 0.15 s.
                        float elapsed = Time.time - control.MotionStart;
                        // Example: 0.075 s after the motion starts, the loop is added at half
                        // weight.
                        ZeroClips.Add(motion, Mathf.Repeat(elapsed / duration, 1f), Mathf.Clamp01(elapsed / 0.15f), false, goal);
                    }
                    else ZeroClips.Add(motion, t, 1f, control.MotionHand == 1 && (motion == "Night" || motion == "Impale"), goal);
                }
                // Hanging pose, faded in and out while a hook is attached.
                bool wantHang = control.ActiveHook != null && control.ActiveHook.Attached && motion != "Hook";
                // Reaches full hang in about 0.17 s.
                hangBlend = Mathf.MoveTowards(hangBlend, wantHang ? 1f : 0f, Time.deltaTime * 6f);
                if (hangBlend > 0f) ZeroClips.Add("Hang", 0f, ZeroAnimations.Ease(hangBlend), false, goal);
            }
            // Frame-rate independent smoothing at rate 40: at 60 fps, blend ≈ 1 − e^(−0.667) ≈
            // 0.49 of the remaining gap per frame.
            float blend = 1f - Mathf.Exp(-40f * Time.deltaTime);
            for (int i = 0; i < pose.Length; i++) pose[i] = Mathf.Lerp(pose[i], goal[i], blend);
        }

        void LateUpdate()
        {
            if (right == null || left == null) return;
            string motion = control ? control.Motion : "Idle";
            // Normalised motion progress, with a duration floor of 0.01 s. Without a controller t
            // is 1, so the motion resolves to Idle.
            float t = control ? Mathf.Clamp01((Time.time - control.MotionStart) / Mathf.Max(0.01f, control.MotionDuration)) : 1f;
            // Storm stays in its aimed stance for its whole duration; every
            // other one-shot clip ends back at Idle the moment its window closes.
            if (t >= 1f && motion != "Storm") motion = "Idle";
            Vector3 horizontal = body && body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
            float speed = Vector3.ProjectOnPlane(horizontal, Vector3.up).magnitude;
            // Stride reaches 1 at a horizontal speed of 7.
            float stride = Mathf.Clamp01(speed / 7f);
            bool aiming = motion == "Shot" || motion == "Draw" || motion == "Volley" || motion == "Storm" || motion == "Recall"
                || motion == "Hunt" || motion == "Night" || motion == "Impale";
            bool tucked = aiming || motion == "Disengage" || motion == "Dive" || motion == "Hook" || hangBlend > 0.01f;
            if (aiming) aimHold = Time.time + 0.7f;
            // && binds tighter than ||, so aiming is wanted when tucked, or inside the hold window
            // while not sprinting, and never without a body.
            float wantAim = body && (tucked || Time.time < aimHold && !body.isSprinting) ? 1f : 0f;
            // The different rates make aim come in within 0.1 s and leave within 0.2 s.
            aimBlend = Mathf.MoveTowards(aimBlend, wantAim, Time.deltaTime * (wantAim > aimBlend ? 10f : 5f));
            gaitPhase += speed * Time.deltaTime * 1.5f;

            // Restore must come before sampling and any bone writes, so this frame's writes
            // replace last frame's instead of adding to them.
            Restore();
            SamplePose(motion, t);
            float drop = pose[39];
            if (boneBase && Mathf.Abs(drop) > 0.0001f)
            {
                baseSource = boneBase.localPosition;
                // Lowers the base bone along the model's down axis by the sampled drop, recording
                // both positions for Restore.
                boneBase.position += transform.TransformVector(Vector3.down * drop);
                baseWritten = boneBase.localPosition;
                baseTouched = true;
            }
            Rotate(boneStomach, 12);
            Rotate(boneChest, 15);
            Rotate(boneHead, 18);
            Rotate(clavR, 21);
            Rotate(clavL, 24);
            Rotate(thighR, 27);
            Rotate(calfR, 30);
            Rotate(thighL, 33);
            Rotate(calfL, 36);

            Vector3 rest = ZeroClips.Rest;
            // The right hand's rest offset is mirrored in x for the left hand, and each side adds
            // its own pose offset.
            Vector3 ro = new Vector3(rest.x, rest.y, rest.z) + ZeroClips.V(pose, 0);
            Vector3 lo = new Vector3(-rest.x, rest.y, rest.z) + ZeroClips.V(pose, 6);
            Quaternion rq = ZeroAnimations.RestRotation(1) * ZeroClips.Q(pose, 3);
            Quaternion lq = ZeroAnimations.RestRotation(-1) * ZeroClips.Q(pose, 9);
            AnimateWeapons(RightCrossbow, LeftCrossbow, control, motion, t);
            HuntAura(transform, control);

            Vector3 aim = body && body.inputBank ? body.inputBank.aimDirection : transform.forward;
            Quaternion look = Quaternion.LookRotation(aim, Vector3.up);
            // Model-space rotation from the chest and stomach slots, so aimed hands follow the
            // torso's lean.
            Quaternion gait = transform.rotation * Quaternion.Euler(ZeroClips.V(pose, 15))
                            * Quaternion.Euler(ZeroClips.V(pose, 12)) * Quaternion.Inverse(transform.rotation);
            // Shoulder pivot 1.28 above the model origin, lowered by the same drop as the base
            // bone. The hand offsets below subtract 1.28 so they are measured from this point.
            Vector3 shoulder = transform.TransformPoint(new Vector3(0f, 1.28f - drop, 0.02f));

            // Example: a calf leaning forward 0.3 at walking reach 0.32 moves the arm swing toward
            // −0.096.
            float reach = body && body.isSprinting ? 0.42f : 0.32f;
            float blend = 1f - Mathf.Exp(-14f * Time.deltaTime);
            armSwingR = Mathf.Lerp(armSwingR, -LegForward(thighR, calfR) * reach, blend);
            armSwingL = Mathf.Lerp(armSwingL, -LegForward(thighL, calfL) * reach, blend);
            Quaternion posedR = transform.rotation * Quaternion.LookRotation(new Vector3(0.05f, -0.35f - armSwingR * 0.4f, 1.0f), Vector3.up);
            Quaternion posedL = transform.rotation * Quaternion.LookRotation(new Vector3(-0.05f, -0.35f - armSwingL * 0.4f, 1.0f), Vector3.up);
            Vector3 ik_r, ik_l, restR, restL;
            // ZeroArm.Relaxed turns the swing-adjusted directions and hand rotation into this
            // hand's relaxed IK target and rest point.
            right.Relaxed(transform.TransformDirection(new Vector3(0.1f, -1f, 0.05f + armSwingR * 2.5f)),
                          transform.TransformDirection(new Vector3(0.03f, -0.45f, 0.9f + armSwingR)), posedR, out ik_r, out restR);
            left.Relaxed(transform.TransformDirection(new Vector3(-0.1f, -1f, 0.05f + armSwingL * 2.5f)),
                         transform.TransformDirection(new Vector3(-0.03f, -0.45f, 0.9f + armSwingL)), posedL, out ik_l, out restL);

            float scale = transform.lossyScale.y;
            Vector3 aimPosR = shoulder + gait * (look * new Vector3(ro.x, ro.y - 1.28f, ro.z)) * scale;
            Vector3 aimPosL = shoulder + gait * (look * new Vector3(lo.x, lo.y - 1.28f, lo.z)) * scale;
            // The eased aim blend moves hand position, hand rotation and the third Solve point
            // from relaxed to aimed.
            float e = ZeroAnimations.Ease(aimBlend);
            Quaternion aimRotR = Quaternion.Slerp(posedR, gait * look * rq, e);
            Quaternion aimRotL = Quaternion.Slerp(posedL, gait * look * lq, e);
            Vector3 dropR = Vector3.Lerp(restR, shoulder + transform.right * 0.55f - Vector3.up * 0.30f, e);
            Vector3 dropL = Vector3.Lerp(restL, shoulder - transform.right * 0.55f - Vector3.up * 0.30f, e);
            // Dodges swing the whole body, so both hands follow it fully.
            bool followBody = motion == "Dab" || motion == "SixSeven" || motion == "Dive" || motion == "Disengage" || motion == "Hook"
                || control != null && control.ActiveHook != null;
            // Dodges, hooks and emotes use full IK. Otherwise the weight is the larger of the aim
            // and hang eases.
            float wantIk = followBody ? 1f : Mathf.Max(e, ZeroAnimations.Ease(hangBlend));
            armIk = Mathf.MoveTowards(armIk, wantIk, Time.deltaTime * (wantIk > armIk ? 10f : 5f));
            if (motion == "SixSeven")
            {
                // Both forearms held level in front, bouncing in opposite phase.
                e = 1f;
                // Sine at 2.1 cycles per second. The right target adds it and the left subtracts
                // it, so the hands move in opposite phase.
                float bounce = Mathf.Sin(Time.time * Mathf.PI * 2f * 2.1f);
                ik_r = transform.TransformPoint(new Vector3(0.30f, 1.12f + 0.13f * bounce, 0.40f));
                ik_l = transform.TransformPoint(new Vector3(-0.30f, 1.12f - 0.13f * bounce, 0.40f));
                // Both hands point along the model's forward with their up toward the model's
                // down.
                aimRotR = Quaternion.LookRotation(transform.forward, -transform.up);
                aimRotL = aimRotR;
                dropR = transform.TransformPoint(new Vector3(0.65f, 0.95f, -0.25f));
                dropL = transform.TransformPoint(new Vector3(-0.65f, 0.95f, -0.25f));
            }
            if (motion == "Dab")
            {
                e = 1f;
                ik_r = transform.TransformPoint(new Vector3(1.0f, 2.10f, -0.02f));
                ik_l = transform.TransformPoint(new Vector3(0.12f, 1.70f, 0.30f));
                // Both hands point up and out to the model's right at 45 degrees.
                Vector3 pointAt = transform.TransformDirection(new Vector3(0.7f, 0.7f, 0f).normalized);
                aimRotR = Quaternion.LookRotation(pointAt, transform.forward);
                aimRotL = aimRotR;
                dropR = transform.TransformPoint(new Vector3(0.5f, 1.2f, -0.35f));
                dropL = transform.TransformPoint(new Vector3(-0.05f, 1.55f, 0.9f));
            }

            // Rotations are captured before solving, so that unless Display is set each arm can be
            // blended with them by armIk.
            Quaternion[] rightBeforeRecoil = right.Capture();
            Quaternion[] leftBeforeRecoil = left.Capture();
            right.Solve(Vector3.Lerp(ik_r, aimPosR, e), aimRotR, dropR, 0f);
            left.Solve(Vector3.Lerp(ik_l, aimPosL, e), aimRotL, dropL, 0f);

            if (!Display) { right.Blend(rightBeforeRecoil, armIk); left.Blend(leftBeforeRecoil, armIk); }

            if (motion == "Dab")
            {
                // Turn the head toward the left forearm, eased in and out.
                // The head's local facing is captured on the first frame.
                Transform head = Find(transform, "head");
                Transform upperL = Find(transform, "lower_arm.l");
                if (head && upperL)
                {
                    // The head's local facing is captured on the first Dab frame and kept for the
                    // component's lifetime.
                    if (!dabFaceKnown)
                    {
                        dabFaceKnown = true;
                        dabFace = head.InverseTransformDirection(transform.forward);
                    }
                    // The turn ramps in over the first 0.12 of progress and out over the last
                    // 0.15. For example, t = 0.06 gives 0.5 and t = 0.5 gives 1.
                    float ease = Mathf.Clamp01(Mathf.Min(t / 0.12f, (1f - t) / 0.15f));
                    Vector3 facing = head.TransformDirection(dabFace);
                    // Aims just ahead of lower_arm.l, with the offset scaled by the model's size.
                    Vector3 aheadL = (upperL.position + transform.forward * 0.04f * transform.lossyScale.y - head.position).normalized;
                    // The eased turn is applied as a world-space delta on top of the head's
                    // current rotation.
                    head.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(facing, aheadL), ease) * head.rotation;
                }
            }

            // Tail drag: the tails lean with the body's velocity and sway with the gait.
            if (TailLeft && TailRight)
            {
                // Pitch follows forward speed × 1.2, clamped to −10…15 degrees, so 7 forward gives
                // 8.4. Roll follows sideways speed × −0.6, clamped to ±6.
                Vector3 ls = transform.InverseTransformDirection(horizontal);
                float spring = 1f - Mathf.Exp(-7f * Time.deltaTime);
                clothPitch = Mathf.Lerp(clothPitch, Mathf.Clamp(ls.z * 1.2f, -10f, 15f), spring);
                clothRoll = Mathf.Lerp(clothRoll, Mathf.Clamp(-ls.x * 0.6f, -6f, 6f), spring);
                foreach (Transform tail in new[] { TailLeft, TailRight })
                    tail.parent.rotation = Quaternion.Slerp(tail.parent.rotation, transform.rotation, 1f - Mathf.Exp(-10f * Time.deltaTime));
                // Up to 1.5 degrees of sway at full stride, applied with opposite signs to the two
                // tails, which also carry a fixed ±1 degree roll.
                float sway = Mathf.Sin(gaitPhase * 0.7f) * stride * 1.5f;
                TailLeft.localRotation = Quaternion.Euler(clothPitch + sway, 0f, clothRoll + 1f);
                TailRight.localRotation = Quaternion.Euler(clothPitch - sway, 0f, clothRoll - 1f);
            }
        }
    }
}
