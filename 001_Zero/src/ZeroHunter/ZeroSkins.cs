/*
 * Registers two locked skin unlockables and German display strings, draws skin icons in code, and
 * builds Zero's skin list. The list is the base skin plus five variants, two of them gated behind
 * those unlockables. Build reads AshUnlock and MoonUnlock when it runs, so RegisterUnlocks must
 * run first for those variants to be locked. Build also generates horn and halo meshes on the head
 * bone and appends their renderers to the model's base renderers. Each skin then switches those
 * two objects on or off through game-object activations. Variant materials are copies of the
 * ZeroBodyMesh renderer's base material with a texture loaded by resource name.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace ZeroHunter;

public static class ZeroSkins
{
    /// <summary>
    /// Each achievement id is paired with the reward unlockable id that ZeroRules' registration
    /// attributes refer to.
    /// </summary>
    public const string AshAchievement = "EllaDorZeroAschenjaeger", AshReward = "Skins.Zero.Aschenjaeger";
    public const string MoonAchievement = "EllaDorZeroSeraph", MoonReward = "Skins.Zero.Seraph";
    public static UnlockableDef AshUnlock, MoonUnlock;

    public static void RegisterUnlocks()
    {
        AshUnlock = Unlock(AshReward, "ZERO_SKIN_ASH_NAME", ZeroIcons.Recolor(7, 0.07f, 0.12f, 0.7f));
        MoonUnlock = Unlock(MoonReward, "ZERO_SKIN_MOON_NAME", ZeroIcons.Recolor(7, 0.13f, 0.8f, 1.6f));
        Text("ZERO_SKIN_RED_NAME", "Nachtjäger");
        Text("ZERO_SKIN_BLUE_NAME", "Tiefsee");
        Text("ZERO_SKIN_GREEN_NAME", "Waldläufer");
        Text("ZERO_SKIN_YELLOW_NAME", "Wüstenfuchs");
        Text("ZERO_SKIN_ASH_NAME", "Aschenjäger");
        Text("ZERO_SKIN_MOON_NAME", "Seraph");
        // ToUpperInvariant keeps these keys the same whatever the machine's culture.
        Text("ACHIEVEMENT_" + AshAchievement.ToUpperInvariant() + "_NAME", "Zíro: Meisterschaft");
        Text("ACHIEVEMENT_" + AshAchievement.ToUpperInvariant() + "_DESCRIPTION", "Töte als Zíro Mithrix auf Albtraum.");
        Text("ACHIEVEMENT_" + MoonAchievement.ToUpperInvariant() + "_NAME", "Zíro: Seraph");
        Text("ACHIEVEMENT_" + MoonAchievement.ToUpperInvariant() + "_DESCRIPTION", "Töte als Zíro Mithrix auf Albtraum mit 16 simulierten Spielern, maximalem Karma und ohne Artefakte.");
    }
    static void Text(string token, string text) => ZeroLocale.Add(token, text);
    /// <summary>
    /// cachedName is the id that the achievement attribute's reward string resolves to. The def is
    /// created at runtime and handed to R2API's ContentAddition.
    /// </summary>
    static UnlockableDef Unlock(string id, string name, Sprite icon)
    {
        var def = ScriptableObject.CreateInstance<UnlockableDef>();
        def.cachedName = id;
        def.nameToken = name;
        def.achievementIcon = icon;
        ContentAddition.AddUnlockableDef(def);
        return def;
    }

    /// <summary>
    /// Splits a 128×128 texture along its two diagonals into four triangular quarters. With d =
    /// x/127 and v = y/127, a means above the main diagonal and b means above the anti-diagonal.
    /// For example, pixel (64,120) gives d≈.50 and v≈.94, so a and b are both true and the pixel is
    /// top. Pixel (120,64) gives only b, so it is right. Pixel (10,64) gives only a, so it is left.
    /// </summary>
    public static Sprite Palette(Color top, Color right, Color bottom, Color left)
    {
        var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        for (var y = 0; y < 128; y++)
            for (var x = 0; x < 128; x++)
            {
                var d = x / 127f; var v = y / 127f;
                var a = v > d; var b = v > 1f - d;
                var color = a && b ? top : !a && b ? right : !a && !b ? bottom : left;
                // Distance in normalized units to the nearer diagonal. Below .012, about 1.5
                // pixels, the colour is blended 35% toward white, drawing a light X seam between
                // the quarters.
                var edge = Mathf.Min(Mathf.Abs(v - d), Mathf.Abs(v - (1f - d)));
                if (edge < .012f) color = Color.Lerp(color, Color.white, .35f);
                color.a = 1f; texture.SetPixel(x, y, color);
            }
        texture.Apply(); texture.wrapMode = TextureWrapMode.Clamp;
        return Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f));
    }

    /// <summary>
    /// Converts 0–255 channels to Unity's 0–1 range with alpha 1. For example, C(128,20,38) ≈
    /// (.50,.08,.15).
    /// </summary>
    static Color C(int r, int g, int b) => new(r / 255f, g / 255f, b / 255f);

    /// <summary>
    /// Colours diagonal bands by x+y, which ranges 0–254. Below 150 uses coat, 150–169 is an accent
    /// stripe, and the rest is coat darkened to 55%. A 6-pixel dark border is drawn over
    /// everything.
    /// </summary>
    public static Sprite Icon(Color coat, Color accent)
    {
        var t = new Texture2D(128, 128, TextureFormat.RGBA32, false);
        for (var y = 0; y < 128; y++)
            for (var x = 0; x < 128; x++)
            {
                var d = x + y;
                var color = d < 150 ? coat : d < 170 ? accent : coat * .55f;
                var edge = Mathf.Min(Mathf.Min(x, y), Mathf.Min(127 - x, 127 - y));
                if (edge < 6) color = new Color(.08f, .07f, .09f);
                // Alpha is reset here because multiplying coat by .55 also scales its alpha.
                color.a = 1f; t.SetPixel(x, y, color);
            }
        t.Apply();
        return Sprite.Create(t, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f));
    }

    /// <summary>
    /// Order matters. Accessories are created first, and their renderers are appended before the
    /// base skin takes the array. Each variant clones cm.baseRendererInfos after this expansion, so
    /// every skin covers the horn and halo renderers.
    /// </summary>
    public static void Build(Transform model, ModelSkinController skins, CharacterModel cm, SkinDef baseDef, System.Action<object> initArrays)
    {
        var head = ZeroModel.Find(model, "head");
        var chest = ZeroModel.Find(model, "chest");
        // Without a head bone both accessories stay null. The renderer loop and Activations then
        // skip them.
        var horns = head ? Horns(head, model) : null;
        var halo = head ? Halo(head, model) : null;

        var renderers = new System.Collections.Generic.List<CharacterModel.RendererInfo>(cm.baseRendererInfos);
        foreach (var accessory in new[] { horns, halo })
            if (accessory)
                foreach (var renderer in accessory.GetComponentsInChildren<Renderer>(true))
                    renderers.Add(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial, defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On });
        cm.baseRendererInfos = renderers.ToArray();
        baseDef.skinDefParams.rendererInfos = cm.baseRendererInfos;

        var skinList = new System.Collections.Generic.List<SkinDef>();
        // The base skin is relabelled and given the red palette icon rather than getting a new
        // SkinDef.
        baseDef.nameToken = "ZERO_SKIN_RED_NAME";
        baseDef.icon = Palette(C(128, 20, 38), C(150, 140, 125), C(26, 22, 28), C(70, 68, 74));
        skinList.Add(baseDef);
        // The base skin hides both accessories.
        Activations(baseDef.skinDefParams, horns, false, halo, false, initArrays);

        skinList.Add(Variant("ZeroBlue", "ZERO_SKIN_BLUE_NAME", Palette(C(34, 56, 125), C(150, 140, 125), C(26, 22, 28), C(70, 68, 74)), "Blue", null, 0, null, model, cm, horns, false, halo, false, initArrays));
        skinList.Add(Variant("ZeroGreen", "ZERO_SKIN_GREEN_NAME", Palette(C(34, 88, 46), C(150, 140, 125), C(26, 22, 28), C(70, 68, 74)), "Green", null, 0, null, model, cm, horns, false, halo, false, initArrays));
        skinList.Add(Variant("ZeroYellow", "ZERO_SKIN_YELLOW_NAME", Palette(C(170, 128, 28), C(150, 140, 125), C(26, 22, 28), C(70, 68, 74)), "Yellow", null, 0, null, model, cm, horns, false, halo, false, initArrays));
        // Ash adds an emission texture at power 2.2, shows the horns and is locked by AshUnlock.
        // Seraph uses gold with emission 1.2 and shows the halo. The blue, green and yellow
        // variants have no unlockable or emission.
        skinList.Add(Variant("ZeroAsh", "ZERO_SKIN_ASH_NAME", Palette(C(52, 48, 50), C(255, 120, 30), C(32, 30, 32), C(215, 205, 185)), "Ash", "AshEm", 2.2f, AshUnlock, model, cm, horns, true, halo, false, initArrays));
        skinList.Add(Variant("ZeroSeraph", "ZERO_SKIN_MOON_NAME", Palette(C(205, 160, 58), C(240, 236, 228), C(150, 110, 35), C(232, 196, 96)), "Gold", "GoldEm", 1.2f, MoonUnlock, model, cm, horns, false, halo, true, initArrays));
        skins.skins = skinList.ToArray();
    }

    /// <summary>
    /// Replaces the whole activation array, with entries only for accessories that exist.
    /// </summary>
    static void Activations(SkinDefParams p, Transform horns, bool hornsOn, Transform crescent, bool crescentOn, System.Action<object> init)
    {
        var list = new System.Collections.Generic.List<SkinDefParams.GameObjectActivation>();
        if (horns) list.Add(new SkinDefParams.GameObjectActivation { gameObject = horns.gameObject, shouldActivate = hornsOn });
        if (crescent) list.Add(new SkinDefParams.GameObjectActivation { gameObject = crescent.gameObject, shouldActivate = crescentOn });
        p.gameObjectActivations = list.ToArray();
    }

    /// <summary>
    /// Builds a standalone skin rooted at the model with no base skins, so all its renderer and
    /// activation data come from its own params.
    /// </summary>
    static SkinDef Variant(string name, string token, Sprite icon, string texture, string emission, float emPower, UnlockableDef unlock, Transform model, CharacterModel cm, Transform horns, bool hornsOn, Transform crescent, bool crescentOn, System.Action<object> init)
    {
        var skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = name; skin.nameToken = token; skin.icon = icon;
        skin.rootObject = model.gameObject; skin.baseSkins = new SkinDef[0]; skin.unlockableDef = unlock;

        var p = ScriptableObject.CreateInstance<SkinDefParams>();
        init(p);
        // RendererInfo is a struct, so cloning the array copies each entry. Changing
        // defaultMaterial here leaves cm.baseRendererInfos untouched.
        var renderers = (CharacterModel.RendererInfo[])cm.baseRendererInfos.Clone();
        for (var i = 0; i < renderers.Length; i++)
        {
            // Only the renderer named ZeroBodyMesh gets a new material; horns, halo and any other
            // renderers keep their base material.
            if (!renderers[i].renderer || renderers[i].renderer.name != "ZeroBodyMesh") continue;
            // A copy, so editing it never changes the shared base material used by other skins.
            var material = new Material(renderers[i].defaultMaterial);
            material.name = "Zero_" + name;
            if (material.HasProperty("_MainTex"))
                material.SetTexture("_MainTex", ZeroBodyAsset.LoadTexture("Zero.Skin." + texture + ".png"));
            if (emission != null)
            {
                var em = ZeroBodyAsset.LoadTexture("Zero.Skin." + emission + ".png");
                if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", em);
                if (material.HasProperty("_EmPower")) material.SetFloat("_EmPower", emPower);
                if (material.HasProperty("_EmColor")) material.SetColor("_EmColor", Color.white);
                // The keyword is turned on even when the shader lacks all three emission
                // properties.
                material.EnableKeyword("_EMISSION");
            }
            renderers[i].defaultMaterial = material;
        }
        p.rendererInfos = renderers;
        p.meshReplacements = new SkinDefParams.MeshReplacement[0];
        Activations(p, horns, hornsOn, crescent, crescentOn, init);
        skin.skinDefParams = p;
        // One params object serves as both the normal and the optimized params.
        skin.optimizedSkinDefParams = p;
        init(skin);
        return skin;
    }

    /// <summary>
    /// Parents the horns to the head, places them 0.1 model-up units above it (scaled by
    /// lossyScale.y), and aligns them with the model. Each side mirrors x via ±1. A three-point
    /// horn loft narrows from radius .026 to .012. A tip loft continues from .012 to a .001 point,
    /// and an ember eye box is tilted ∓14° about z. The root starts inactive, and the Ash skin's
    /// activation turns it on.
    /// </summary>
    static Transform Horns(Transform head, Transform model)
    {
        var root = ZeroGeometry.Root(head, "ZeroSkinAshHorns", Vector3.zero, Quaternion.identity);
        root.position = head.position + model.up * .1f * model.lossyScale.y;
        root.rotation = model.rotation;
        root.localScale = Vector3.one;
        var coat = ZeroGeometry.Mat("ZeroAshHorn", new Color(.18f, .16f, .16f), false, .05f);
        var tip = ZeroGeometry.Mat("ZeroAshHornTip", new Color(.82f, .78f, .72f), false, .05f);
        var ember = ZeroGeometry.Mat("ZeroAshEyes", new Color(1f, .42f, .08f), true, .05f);
        foreach (var side in new[] { -1f, 1f })
        {
            var curve = new[] { new Vector3(side * .08f, 0, -.01f), new Vector3(side * .13f, .06f, -.05f), new Vector3(side * .14f, .13f, -.12f), new Vector3(side * .1f, .17f, -.19f) };
            ZeroGeometry.Loft(root, "Horn", new[] { curve[0], curve[1], curve[2] }, new[] { new Vector2(.026f, .026f), new Vector2(.02f, .02f), new Vector2(.012f, .012f) }, 6, coat, false);
            ZeroGeometry.Loft(root, "HornTip", new[] { curve[2], curve[3] }, new[] { new Vector2(.012f, .012f), new Vector2(.001f, .001f) }, 6, tip, false);
            ZeroGeometry.Box(root, "EmberEye", new Vector3(side * .045f, -.1f, .135f), new Vector3(.032f, .009f, .01f), ember, Quaternion.Euler(0, 0, side * -14));
        }
        root.gameObject.SetActive(false);
        return root;
    }

    static Transform Halo(Transform head, Transform model)
    {
        var root = ZeroGeometry.Root(head, "ZeroSkinSeraphHalo", Vector3.zero, Quaternion.identity);
        // Sits .34 up and .03 back from the head in model space, scaled by lossyScale.y, and is
        // tilted −12° about the model's x axis.
        root.position = head.position + model.up * .34f * model.lossyScale.y - model.forward * .03f * model.lossyScale.y;
        root.rotation = model.rotation * Quaternion.Euler(-12, 0, 0);
        root.localScale = Vector3.one;
        var material = ZeroGeometry.Mat("ZeroSeraphHalo", new Color(1f, .86f, .45f), true, .05f);
        var vertices = new System.Collections.Generic.List<Vector3>();
        var triangles = new System.Collections.Generic.List<int>();
        const int steps = 28; const float major = .15f, minor = .022f;
        // The loop includes i = steps, giving 29 rings, so the last ring repeats the first angle
        // and closes the loop without wrapping indices. Each ring holds 4 vertices: inner, outer,
        // top and bottom, forming a diamond cross-section (29·4 = 116 vertices).
        for (var i = 0; i <= steps; i++)
        {
            var a = i / (float)steps * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
            vertices.Add(dir * (major - minor)); vertices.Add(dir * (major + minor));
            vertices.Add(dir * major + Vector3.up * (minor * .7f)); vertices.Add(dir * major - Vector3.up * (minor * .7f));
        }
        for (var i = 0; i < steps; i++)
        {
            // a is ring i and b is ring i+1. The 24 indices make 8 triangles joining the diamond's
            // four edges: inner–top, top–outer, outer–bottom and bottom–inner. That gives 28·8 =
            // 224 triangles in all.
            var a = i * 4; var b = a + 4;
            triangles.AddRange(new[] { a, a + 2, b, b, a + 2, b + 2, a + 2, a + 1, b + 2, b + 2, a + 1, b + 1, a + 1, a + 3, b + 1, b + 1, a + 3, b + 3, a + 3, a, b + 3, b + 3, a, b });
        }
        ZeroGeometry.Mesh(root, "Halo", vertices.ToArray(), triangles.ToArray(), material);
        // Hidden by default; only the Seraph skin's activation shows it.
        root.gameObject.SetActive(false);
        return root;
    }
}
