/*
 * Registers three stackable buffs whose icons come from embedded PNGs, and drives the visual
 * feedback around them. A ZeroFeedback component scans every character body five times a second.
 * It attaches a floating stack badge to bodies carrying the shadow or fire debuff, and a cloak
 * watcher to bodies Plugin.IsZero accepts. Flashes go through Burst, which spawns a ZeroFlash
 * particle object; non-cloak flashes also add a fading ZeroMuzzleGlow, and the flash, glow and
 * bolt trail share one generated soft-dot material. A Harmony prefix raises damage a Zero body
 * takes by its Boldness stacks, and ZeroFirstPerson exposes optional aim and emission hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZeroHunter {
public sealed class ZeroFeedback : MonoBehaviour {
    public static RoR2.BuffDef ShadowStacks, FireStacks, Boldness;
    public static Sprite NailIcon, FireIcon;
    /// <summary>
    /// Cache keyed by resource name, so each icon is decoded once and every later call returns the
    /// same Sprite instance.
    /// </summary>
    static readonly Dictionary<string, Sprite> statusSprites = new Dictionary<string, Sprite>();
    float nextScan;
    public static Sprite LoadStatus(string name) {
        if (statusSprites.TryGetValue(name, out var cached)) return cached;
        using (var stream = typeof(ZeroFeedback).Assembly.GetManifestResourceStream("Zero.Status." + name + ".png"))
        using (var ms = new MemoryStream()) {
            stream.CopyTo(ms);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // PNG, so the Rect below uses the real image size.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.LoadImage(ms.ToArray());
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.name = "Zero_" + name + "_BuffTexture";
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = "Zero_" + name + "_BuffIcon";
            statusSprites[name] = sprite;
            return sprite;
        }
    }
    /// <summary>
    /// Must run before the scan in Update does anything. NailIcon and FireIcon are kept in statics
    /// because the badge swaps between them; Boldness is the only one of the three not flagged as a
    /// debuff.
    /// </summary>
    public static void Register() {
        NailIcon = LoadStatus("ShadowBolt");
        ShadowStacks = ScriptableObject.CreateInstance<RoR2.BuffDef>();
        ShadowStacks.name = "ZeroShadowBolts"; ShadowStacks.isDebuff = true; ShadowStacks.canStack = true;
        ShadowStacks.buffColor = Color.white; ShadowStacks.iconSprite = NailIcon;
        R2API.ContentAddition.AddBuffDef(ShadowStacks);
        FireIcon = LoadStatus("WildHunt");
        FireStacks = ScriptableObject.CreateInstance<RoR2.BuffDef>();
        FireStacks.name = "ZeroFireBolts"; FireStacks.isDebuff = true; FireStacks.canStack = true;
        FireStacks.buffColor = Color.white; FireStacks.iconSprite = FireIcon;
        R2API.ContentAddition.AddBuffDef(FireStacks);
        Boldness = ScriptableObject.CreateInstance<RoR2.BuffDef>();
        Boldness.name = "ZeroBoldness"; Boldness.canStack = true; Boldness.buffColor = new Color(.95f,.25f,.35f);
        Boldness.iconSprite = LoadStatus("Boldness");
        R2API.ContentAddition.AddBuffDef(Boldness);
    }
    void Update() {
        // nextScan starts at 0, so the first frame scans, then once per 0.2 seconds; until
        // Register has created ShadowStacks the scan is skipped entirely.
        if (Time.time < nextScan || !ShadowStacks) return;
        nextScan = Time.time + .2f;
        foreach (var body in RoR2.CharacterBody.readOnlyInstancesList) {
            if (body.GetBuffCount(ShadowStacks) > 0 || (FireStacks && body.GetBuffCount(FireStacks) > 0))
                if (!body.GetComponent<ZeroEnemyStackBadge>()) body.gameObject.AddComponent<ZeroEnemyStackBadge>();
            if (Plugin.IsZero(body) && !body.GetComponent<ZeroCloakTransition>()) body.gameObject.AddComponent<ZeroCloakTransition>();
        }
    }
    /// <summary>
    /// With a parent, position is a local offset and the parent's layer is copied so the flash
    /// renders alongside it; with no parent the object sits at the scene root, so position is world
    /// space.
    /// </summary>
    public static void Burst(Transform parent, Vector3 position, bool strong, bool cloak = false) {
        if (cloak && !parent) ZeroFx.Sparks(position, Quaternion.Euler(-90, 0, 0), 10, ZeroFx.Crimson, ZeroFx.DeepRed, 4, 80);
        var go = new GameObject(cloak ? "ZeroCloakTransitionFx" : "ZeroCrossbowShotFx");
        if (parent) { go.transform.SetParent(parent, false); go.layer = parent.gameObject.layer; }
        go.transform.localPosition = position;
        // Strong and Cloak are set before ZeroFlash.Start runs, which is where they are read.
        var flash = go.AddComponent<ZeroFlash>(); flash.Strong = strong; flash.Cloak = cloak;
    }
}
/// <summary>
/// Builds an indicator root that is not parented to the body, so LateUpdate must reposition it
/// every frame and OnDestroy must destroy it.
/// </summary>
public sealed class ZeroEnemyStackBadge : MonoBehaviour {
    RoR2.CharacterBody body;
    GameObject root;
    TMPro.TextMeshPro text;
    SpriteRenderer icon;
    void Awake() {
        body = GetComponent<RoR2.CharacterBody>();
        root = new GameObject("ZeroShadowStackIndicator");
        var iconGO = new GameObject("ShadowIcon");
        iconGO.transform.SetParent(root.transform, false);
        icon = iconGO.AddComponent<SpriteRenderer>();
        icon.sprite = ZeroFeedback.NailIcon;
        icon.sortingOrder = 30;
        icon.transform.localScale = Vector3.one * .15f;
        var gameObject = new GameObject("Stacks");
        gameObject.transform.SetParent(root.transform, false);
        gameObject.transform.localPosition = new Vector3(2.0f, 0, 0);
        text = gameObject.AddComponent<TMPro.TextMeshPro>();
        text.fontSize = 13;
        text.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
        text.color = new Color(1, .78f, .76f);
        text.text = string.Empty;
        // Left-middle pivot plus MidlineLeft alignment keeps the number's left edge fixed beside
        // the icon as digits are added.
        text.rectTransform.sizeDelta = new Vector2(5, 3);
        text.rectTransform.pivot = new Vector2(0, .5f);
        text.transform.localPosition = new Vector3(1.7f, 0, 0);
    }
    void LateUpdate() {
        // The shown count comes from ZeroRecall.VisibleCount, not from the buff counts that made
        // Update attach this badge.
        int visible = body ? ZeroRecall.VisibleCount(body) : 0;
        if (!root) return;
        // When body is gone, visible is 0, so the healthComponent access is never reached on a
        // missing body.
        root.SetActive(visible > 0 && body.healthComponent && body.healthComponent.alive);
        if (visible == 0) return;
        var cam = Camera.main;
        if (!cam) return;
        float distance = Vector3.Distance(cam.transform.position, body.corePosition);
        // Size tracks camera distance: 50 units gives 1.1, 10 units gives 0.22 clamped up to 0.55,
        // 200 units gives 4.4 clamped down to 2.5; the root then gets a tenth of that.
        float scale = Mathf.Clamp(distance * .022f, .55f, 2.5f);
        root.transform.position = body.corePosition + Vector3.up * (body.radius + .65f);
        // Copying the camera's rotation billboards the icon and number toward the viewer.
        root.transform.rotation = cam.transform.rotation;
        root.transform.localScale = Vector3.one * (.1f * scale);
        // Overrides the 0.15 scale set in Awake so the icon follows the root scale alone.
        icon.transform.localScale = Vector3.one;
        bool wild = ZeroFeedback.FireStacks && body.GetBuffCount(ZeroFeedback.FireStacks) > 0;
        // Fire styling is used when this body has fire stacks, or when any local player's special
        // skill is named "ZERO_HUNT".
        if (!wild) foreach (var user in RoR2.LocalUserManager.readOnlyLocalUsersList) {
            var hunter = user.cachedBody;
            if (hunter && hunter.skillLocator && hunter.skillLocator.special && hunter.skillLocator.special.skillDef
                && hunter.skillLocator.special.skillDef.skillName == "ZERO_HUNT") wild = true;
        }
        // Falls back to the shadow icon if no fire icon was loaded.
        icon.sprite = wild && ZeroFeedback.FireIcon ? ZeroFeedback.FireIcon : ZeroFeedback.NailIcon;
        text.color = wild ? new Color(1f, .7f, .35f) : new Color(1, .78f, .76f);
        text.text = visible.ToString();
    }
    void OnDestroy() { if (root) Destroy(root); }
}
/// <summary>
/// last is seeded in Awake so a body already cloaked when the watcher is added does not burst on
/// its first frame.
/// </summary>
public sealed class ZeroCloakTransition : MonoBehaviour {
    RoR2.CharacterBody body;
    bool last;
    void Awake() { body = GetComponent<RoR2.CharacterBody>(); last = body.HasBuff(RoR2.RoR2Content.Buffs.Cloak); }
    void LateUpdate() {
        bool cloaked = body && body.HasBuff(RoR2.RoR2Content.Buffs.Cloak);
        // Fires on both entering and leaving cloak.
        if (cloaked == last) return; last = cloaked;
        ZeroFeedback.Burst(null, body.corePosition, true, true);
        // A second, weaker burst 0.8 units along the aim ray is spawned only when an aim hook is
        // installed and succeeds.
        if (ZeroFirstPerson.TryAim(body, out var ray)) ZeroFeedback.Burst(null, ray.origin + ray.direction * .8f, false, true);
    }
}
public sealed class ZeroFlash : MonoBehaviour {
    public bool Strong, Cloak;
    /// <summary>
    /// Running total of particles alive right after each flash emits; nothing here resets it.
    /// </summary>
    public static int EmittedParticles;
    static Material particles;
    /// <summary>
    /// Lazily builds one shared material by copying a SpriteRenderer's default material and giving
    /// it a 32x32 radial soft dot.
    /// </summary>
    public static Material ParticleMaterial() {
        if (particles) return particles;
        var source = new GameObject("ZeroParticleMaterialSource");
        var renderer = source.AddComponent<SpriteRenderer>();
        particles = new Material(renderer.sharedMaterial);
        UnityEngine.Object.Destroy(source);
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        var pixels = new Color[1024];
        for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++) {
            // Distance from the centre is normalised by 15.5 and alpha is (1 - d)^2: about 1 at
            // the centre, 0.25 halfway out, 0 at the rim and corners.
            float distance = Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 15.5f)) / 15.5f;
            pixels[y * 32 + x] = new Color(1, 1, 1, Mathf.Pow(Mathf.Clamp01(1 - distance), 2));
        }
        texture.SetPixels(pixels); texture.Apply();
        particles.mainTexture = texture;
        return particles;
    }
    void Start() {
        var p = gameObject.AddComponent<ParticleSystem>();
        // A freshly added system may already be playing, and settings such as duration cannot be
        // changed while it plays, so it is stopped and cleared first.
        p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = p.main;
        main.loop = false; main.duration = .15f;
        main.startLifetime = new ParticleSystem.MinMaxCurve(Cloak ? .25f : .1f, Cloak ? .5f : .24f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(Cloak ? .6f : 1.2f, Cloak ? 2f : (Strong ? 4f : 2.5f));
        main.startSize = new ParticleSystem.MinMaxCurve(Cloak ? .15f : .035f, Cloak ? .35f : (Strong ? .12f : .075f));
        main.startColor = Cloak ? new ParticleSystem.MinMaxGradient(new Color(.10f,.03f,.045f,.85f), new Color(.32f,.06f,.08f,.75f)) : new ParticleSystem.MinMaxGradient(new Color(1,.45f,.35f,.8f), new Color(1,.9f,.8f,.95f));
        main.maxParticles = Cloak ? 48 : 18;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        var emission = p.emission;
        emission.rateOverTime = 0;
        // Burst counts are 32 for cloak, 14 for strong and 7 otherwise; emission is disabled below
        // and the same counts are emitted by hand.
        emission.SetBursts(new[] { new ParticleSystem.Burst(0, (short)(Cloak ? 32 : (Strong ? 14 : 7))) });
        var shape = p.shape;
        shape.shapeType = Cloak ? ParticleSystemShapeType.Sphere : ParticleSystemShapeType.Cone;
        shape.radius = Cloak ? .25f : .012f; shape.angle = Strong ? 14 : 8;
        // Particles shrink linearly from full size to zero over their lifetime.
        var size = p.sizeOverLifetime; size.enabled = true; size.size = new ParticleSystem.MinMaxCurve(1, AnimationCurve.Linear(0,1,1,0));
        var color = p.colorOverLifetime; color.enabled = true;
        var grad = new Gradient();
        grad.SetKeys(new[] {
            new GradientColorKey(Color.white, 0), new GradientColorKey(Cloak ? new Color(.05f,.01f,.02f) : new Color(.55f,.03f,.06f), 1)
        }, new[] { new GradientAlphaKey(1,0), new GradientAlphaKey(0,1) });
        color.color = grad;
        var ren = GetComponent<ParticleSystemRenderer>();
        // Cloak puffs use ZeroFx's "Smoke" material; shot sparks use the shared soft dot.
        ren.sharedMaterial = Cloak ? ZeroFx.Mat("Smoke") : ParticleMaterial();
        ren.renderMode = ParticleSystemRenderMode.Billboard;
        ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        emission.enabled = false;
        p.Play(); p.Emit(Cloak ? 32 : (Strong ? 14 : 7)); EmittedParticles += p.particleCount;
        if (!Cloak) {
            var glow = gameObject.AddComponent<ZeroMuzzleGlow>();
            glow.Strong = Strong;
        }
        // 0.7 seconds outlasts the longest particle lifetime of 0.5, and destroying this object
        // also removes the glow child.
        Destroy(gameObject, .7f);
    }
}
public sealed class ZeroMuzzleGlow : MonoBehaviour {
    public bool Strong;
    SpriteRenderer glow;
    float start;
    /// <summary>
    /// The glow fades over 0.18 seconds: at 0.09 seconds alpha is 0.425, and from 0.18 on it is 0.
    /// </summary>
    void Start() {
        start = Time.time;
        var go = new GameObject("SoftMuzzleCore");
        go.layer = gameObject.layer;
        go.transform.SetParent(transform, false);
        glow = go.AddComponent<SpriteRenderer>();
        var texture = (Texture2D)ZeroFlash.ParticleMaterial().mainTexture;
        // 32 pixels per unit makes the sprite one unit wide before the 0.12 or 0.065 scale.
        glow.sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(.5f, .5f), 32);
        glow.color = new Color(1f, .72f, .62f, .85f);
        glow.transform.localScale = Vector3.one * (Strong ? .12f : .065f);
    }
    void LateUpdate() {
        if (!glow) return;
        float t = (Time.time - start) / .18f;
        glow.color = new Color(1f, .72f, .62f, Mathf.Clamp01(1 - t) * .85f);
        var cam = Camera.main;
        if (cam) glow.transform.rotation = cam.transform.rotation;
    }
    /// <summary>
    /// Each glow creates its own sprite, so it is destroyed here; the texture belongs to the shared
    /// material and is left alone.
    /// </summary>
    void OnDestroy() { if (glow && glow.sprite) Destroy(glow.sprite); }
}
public sealed class ZeroBoltTrail : MonoBehaviour {
    public bool Strong;
    /// <summary>
    /// Trail length and width depend on Strong; width tapers to zero and colour fades from pale red
    /// to transparent dark red.
    /// </summary>
    void Start() {
        var trail = gameObject.AddComponent<TrailRenderer>();
        trail.sharedMaterial = ZeroFlash.ParticleMaterial();
        trail.time = Strong ? .055f : .035f;
        trail.startWidth = Strong ? .028f : .014f;
        trail.endWidth = 0;
        trail.minVertexDistance = .08f;
        trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        trail.startColor = new Color(1, .55f, .5f, .6f); trail.endColor = new Color(.45f, .02f, .05f, 0);
        trail.emitting = true;
    }
}
public sealed class ZeroWeaponFeedback : MonoBehaviour {
    bool firingLast;
    float lastPulse = -100;
    /// <summary>
    /// Meant to be called every frame. The trigger pull window is phase from fire up to 0.7, and a
    /// burst fires only on the frame the window opens, at most once per 35 ms.
    /// </summary>
    public void Animate(bool firing, float phase, float fire, bool strong, bool storm) {
        bool pull = firing && phase >= fire && phase < .7f;
        if (pull && !firingLast && Time.time - lastPulse > .035f) {
            lastPulse = Time.time;
            // Offset is in this weapon's local space, roughly where the bolt leaves it.
            ZeroFeedback.Burst(transform, new Vector3(0, .1f, .38f), strong);
        }
        firingLast = pull;
    }
}
[HarmonyLib.HarmonyPatch(typeof(RoR2.HealthComponent), "TakeDamage", new[] { typeof(RoR2.DamageInfo) })]
public static class ZeroBoldnessDamage {
    // Runs before damage applies and only on the server; each Boldness stack adds 4 percent, so 5
    // stacks turn 100 damage into 120.
    static void Prefix(RoR2.HealthComponent __instance, RoR2.DamageInfo damageInfo) {
        if (!UnityEngine.Networking.NetworkServer.active || damageInfo == null || damageInfo.rejected || damageInfo.damage <= 0) return;
        if (!__instance.body || !Plugin.IsZero(__instance.body) || !ZeroFeedback.Boldness) return;
        damageInfo.damage *= 1f + .04f * __instance.body.GetBuffCount(ZeroFeedback.Boldness);
    }
}
/// <summary>
/// Delegate hooks that other code may install; each Try method reports false with default outputs
/// while its hook is null.
/// </summary>
public static class ZeroFirstPerson {
    public delegate bool AimFn(RoR2.CharacterBody owner, out Ray ray);
    public delegate bool EmissionFn(RoR2.CharacterBody owner, int hand, out Vector3 position, out Vector3 direction);
    public delegate bool PointFn(RoR2.CharacterBody owner, out Vector3 position);
    public static AimFn AimHook; public static EmissionFn EmissionHook; public static PointFn HookOriginHook;
    public static bool TryAim(RoR2.CharacterBody owner, out Ray ray) { ray = default; return AimHook != null && AimHook(owner, out ray); }
    public static bool TryEmission(RoR2.CharacterBody owner, int hand, out Vector3 position, out Vector3 direction) {
        // Defaults are assigned first so callers get zero and forward even when no hook is
        // installed.
        position = Vector3.zero; direction = Vector3.forward;
        return EmissionHook != null && EmissionHook(owner, hand, out position, out direction);
    }
    public static bool TryHookOrigin(RoR2.CharacterBody owner, out Vector3 position) {
        position = Vector3.zero; return HookOriginHook != null && HookOriginHook(owner, out position);
    }
}
}
