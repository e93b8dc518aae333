/*
 * Builds procedural textures, sprite-based materials and Unity particle systems for visual
 * effects, caching textures and materials by name in static dictionaries so each is generated once
 * and rebuilt only if the cached object has been destroyed. Each emitter is described by a Spec,
 * which Build turns into configured ParticleSystem modules. Burst emits a one-shot count and
 * schedules its own destruction, while Attach parents a continuous emitter to a transform until
 * Release detaches it and lets its particles finish. Event methods layer rings, smoke, sparks and
 * single-particle flashes, and the Spec properties return fresh instances for callers to Attach.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ZeroHunter
{
    public static class ZeroFx
    {
        /// <summary>
        /// Shared palette that the effect methods pass as start, end and tint colours.
        /// </summary>
        public static readonly Color Crimson = new Color(0.95f, 0.13f, 0.17f);
        public static readonly Color DeepRed = new Color(0.45f, 0.02f, 0.05f);
        public static readonly Color Ember = new Color(1f, 0.52f, 0.22f);
        public static readonly Color Hot = new Color(1f, 0.9f, 0.75f);
        public static readonly Color Shadow = new Color(0.06f, 0.018f, 0.025f);
        public static readonly Color Ash = new Color(0.32f, 0.3f, 0.3f);
        /// <summary>
        /// Caches keyed by texture name; the lookups also test the stored object's Unity bool, so a
        /// destroyed entry reads as false and is rebuilt and overwritten.
        /// </summary>
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
        /// <summary>
        /// Deterministic lattice hash: the same inputs always give the same value. It mixes the
        /// coordinates and seed with multiplies and xor-shifts, relying on wrapping int overflow,
        /// the unchecked C# default. Masking to the low 16 bits keeps the result non-negative, and
        /// dividing by 65535 maps it to 0..1.
        /// </summary>
        static float Hash(int x, int y, int s)
        {
            int h = x * 374761393 + y * 668265263 + s * 1442695041;
            h = (h ^ (h >> 13)) * 1274126177;
            return ((h ^ (h >> 16)) & 0xffff) / 65535f;
        }
        /// <summary>
        /// Value noise: hashes the four lattice corners around the point and blends them bilinearly
        /// with smoothstep weights 3t²-2t³, which have zero slope at cell edges. For example,
        /// x=2.25 gives cell 2 and a weight of 0.15625 toward cell 3.
        /// </summary>
        static float Noise(float x, float y, int s)
        {
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            return Mathf.Lerp(Mathf.Lerp(Hash(x0, y0, s), Hash(x0 + 1, y0, s), fx), Mathf.Lerp(Hash(x0, y0 + 1, s), Hash(x0 + 1, y0 + 1, s), fx), fy);
        }
        /// <summary>
        /// Sums three octaves at frequencies 1, 2 and 4 with weights .5, .3 and .2. The weights
        /// total 1, so the result stays within 0..1, and the seed offsets give each octave its own
        /// pattern.
        /// </summary>
        static float Fbm(float x, float y, int s) { return Noise(x, y, s) * 0.5f + Noise(x * 2f, y * 2f, s + 7) * 0.3f + Noise(x * 4f, y * 4f, s + 13) * 0.2f; }
        /// <summary>
        /// Fills w*h pixels by calling f with pixel-centre UVs inside (0,1); for w=64, the first
        /// column samples u≈0.0078 and the last u≈0.992. Mipmaps are enabled, and Apply(true,false)
        /// builds the mip levels and keeps the texture readable. Clamp is the default so radial
        /// sprites don't bleed at their edges; only the rope passes wrap to tile.
        /// </summary>
        static Texture2D Tex(string name, int w, int h, System.Func<float, float, Color> f, bool wrap = false)
        {
            if (textures.TryGetValue(name, out Texture2D existing) && existing) return existing;
            var texture = new Texture2D(w, h, TextureFormat.RGBA32, true) { name = "ZeroFx_" + name, wrapMode = wrap ? TextureWrapMode.Repeat : TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color[w * h];
            // Row-major index matching SetPixels, which reads rows bottom to top, so v=0 is the
            // texture's bottom edge.
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) pixels[y * w + x] = f((x + 0.5f) / w, (y + 0.5f) / h);
            texture.SetPixels(pixels);
            texture.Apply(true, false);
            textures[name] = texture;
            return texture;
        }
        /// <summary>
        /// Radial falloff where r reaches 1 at the edge midpoints and alpha is (1-r)^2.2; r=.5
        /// gives about .22, and the corners clamp to 0.
        /// </summary>
        public static Texture2D GlowTex => Tex("Glow", 64, 64, (u, v) =>
        {
            float r = Mathf.Clamp01(Vector2.Distance(new Vector2(u, v), new Vector2(.5f, .5f)) * 2f);
            return new Color(1, 1, 1, Mathf.Pow(1 - r, 2.2f));
        });
        /// <summary>
        /// A disc mask 1-r² is modulated by fractal noise, and subtracting .08 cuts the faint rim
        /// to zero. Grey shade stays between .75 and 1, so the hue comes from the particle colour.
        /// </summary>
        public static Texture2D SmokeTex => Tex("Smoke", 64, 64, (u, v) =>
        {
            float r = Mathf.Clamp01(Vector2.Distance(new Vector2(u, v), new Vector2(.5f, .5f)) * 2f);
            float puff = Fbm(u * 5f, v * 5f, 3);
            float a = Mathf.Clamp01((1f - r * r) * (0.35f + puff * 0.9f) - 0.08f);
            float shade = 0.75f + puff * 0.25f;
            return new Color(shade, shade, shade, a);
        });
        /// <summary>
        /// Flame shape: x runs -1..1 across, and the half-width shrinks from .85 at the bottom to
        /// .05 at the top along y^1.25. Body is 1 on the centre line and 0 at that width; Max(.01)
        /// prevents a zero divisor. The final Clamp01(y*6) fades the bottom sixth, so v=.1 keeps
        /// 60%.
        /// </summary>
        public static Texture2D FlameTex => Tex("Flame", 64, 64, (u, v) =>
        {
            float x = (u - .5f) * 2f, y = v;
            float w = Mathf.Lerp(0.85f, 0.05f, Mathf.Pow(y, 1.25f));
            float n = Fbm(u * 6f, v * 4f, 11);
            float body = Mathf.Clamp01(1f - Mathf.Abs(x) / Mathf.Max(.01f, w));
            float a = Mathf.Clamp01(body * 1.6f * (1f - y * 0.6f) * (0.55f + n * 0.7f) - 0.1f);
            return new Color(1, 1, 1, a * Mathf.Clamp01(y * 6f));
        });
        /// <summary>
        /// A sharp Gaussian band at r=.86 plus a quarter-strength wider halo. At r=.86 the sum is
        /// 1.25 and clamps to 1. The r&lt;1 test clears everything outside the inscribed circle.
        /// </summary>
        public static Texture2D RingTex => Tex("Ring", 128, 128, (u, v) =>
        {
            float r = Vector2.Distance(new Vector2(u, v), new Vector2(.5f, .5f)) * 2f;
            float band = Mathf.Exp(-Mathf.Pow((r - .86f) / .07f, 2f)) + Mathf.Exp(-Mathf.Pow((r - .86f) / .22f, 2f)) * .25f;
            return new Color(1, 1, 1, Mathf.Clamp01(band * (r < 1f ? 1f : 0f)));
        });
        /// <summary>
        /// Diagonal strands repeat six times along v and shift with u; sine brightens each strand's
        /// middle. The hash darkens each texel by up to 15%, and (int)(u*16) recovers the exact
        /// texel column. This is the only texture created with wrap, so it tiles.
        /// </summary>
        public static Texture2D RopeTex => Tex("Rope", 16, 64, (u, v) =>
        {
            float twist = Mathf.Repeat(v * 6f + u * 1.5f, 1f);
            float strand = Mathf.Sin(twist * Mathf.PI);
            float shade = Mathf.Lerp(0.35f, 1f, strand) * (0.85f + Hash((int)(u * 16), (int)(v * 64), 5) * 0.15f);
            return new Color(0.28f * shade, 0.2f * shade, 0.13f * shade, 1f);
        }, true);
        public static Material FireMaterial => Mat("Flame");
        /// <summary>
        /// Creates a throwaway SpriteRenderer only to copy its default sprite material, then
        /// destroys the object, which Unity defers to the end of the frame. Any name other than
        /// Smoke, Flame, Ring or Rope, "Glow" included, gets the glow texture, but the cache key is
        /// the passed string, so each unknown name gets its own material instance.
        /// </summary>
        public static Material Mat(string texture)
        {
            if (materials.TryGetValue(texture, out Material existing) && existing) return existing;
            var go = new GameObject("ZeroFxMaterialSource");
            var sprite = go.AddComponent<SpriteRenderer>();
            var material = new Material(sprite.sharedMaterial) { name = "ZeroFx_" + texture };
            Object.Destroy(go);
            material.mainTexture = texture == "Smoke" ? SmokeTex : texture == "Flame" ? FlameTex : texture == "Ring" ? RingTex : texture == "Rope" ? RopeTex : GlowTex;
            materials[texture] = material;
            return material;
        }
        static Material rope;
        /// <summary>
        /// Built lazily and rebuilt if destroyed. The rope texture is set only when the shader
        /// exposes _MainTex; otherwise the material keeps its plain colour.
        /// </summary>
        public static Material RopeMaterial
        {
            get
            {
                if (rope) return rope;
                rope = ZeroGeometry.Mat("ZeroHookRope", new Color(0.55f, 0.42f, 0.3f), false, 0.05f);
                if (rope.HasProperty("_MainTex"))
                {
                    rope.SetTexture("_MainTex", RopeTex);
                    rope.SetTextureScale("_MainTex", new Vector2(1f, 1f));
                }
                return rope;
            }
        }
        /// <summary>
        /// Emitter description; each Vector2 is a min/max range sampled per particle. A positive
        /// Rate or RateOverDistance makes a looping emitter, while zero for both means particles
        /// come only from Burst's Count. A negative Grow selects the shrinking size curve.
        /// </summary>
        public sealed class Spec
        {
            public int Count = 10;
            public Vector2 Life = new Vector2(.3f, .6f), Speed = new Vector2(1f, 3f), Size = new Vector2(.1f, .2f);
            public Color A = Color.white, B = Color.white, End = new Color(1, 1, 1, 0);
            public float Radius = .1f, Angle = 25f, Gravity = 0f, Drag = 0f, Stretch = 0f, Grow = -1f;
            public float Rate = 0f, RateOverDistance = 0f;
            public ParticleSystemShapeType Shape = ParticleSystemShapeType.Sphere;
            public string Texture = "Glow";
            public ParticleSystemRenderMode Mode = ParticleSystemRenderMode.Billboard;
            public bool Spin = false, Local = false, EdgeOnly = false;
            public Vector3 ShapeEuler;
            public int Max = 64;
        }
        /// <summary>
        /// Stops and clears the new system first, because duration can only be changed while it is
        /// stopped.
        /// </summary>
        static ParticleSystem Build(GameObject go, Spec s)
        {
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            // Only continuous emitters loop. The emission module is enabled from the same flag
            // below, so a one-shot system gets particles solely from Emit.
            main.loop = s.Rate > 0f || s.RateOverDistance > 0f;
            main.duration = 1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(s.Life.x, s.Life.y);
            main.startSpeed = new ParticleSystem.MinMaxCurve(s.Speed.x, s.Speed.y);
            main.startSize = new ParticleSystem.MinMaxCurve(s.Size.x, s.Size.y);
            main.startColor = new ParticleSystem.MinMaxGradient(s.A, s.B);
            main.gravityModifier = s.Gravity;
            // Raises the cap to at least Count so a burst is never truncated; Count 100 with the
            // default Max 64 gives a cap of 100.
            main.maxParticles = Mathf.Max(s.Max, s.Count);
            main.simulationSpace = s.Local ? ParticleSystemSimulationSpace.Local : ParticleSystemSimulationSpace.World;
            // Hierarchy scaling lets the parent's scale resize attached emitters.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            // Random starting angle 0..2π plus a random z spin of up to 1.2 rad/s either way.
            if (s.Spin)
            {
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                var rotation = ps.rotationOverLifetime;
                rotation.enabled = true;
                rotation.z = new ParticleSystem.MinMaxCurve(-1.2f, 1.2f);
            }
            var emission = ps.emission;
            emission.enabled = main.loop;
            emission.rateOverTime = s.Rate;
            emission.rateOverDistance = s.RateOverDistance;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = s.Shape;
            shape.radius = s.Radius;
            shape.angle = s.Angle;
            shape.rotation = s.ShapeEuler;
            // Zero thickness emits from the shape's surface only, e.g. a donut's rim.
            if (s.EdgeOnly) shape.radiusThickness = 0f;
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // Negative Grow eases size from 1 to 0. Otherwise size eases from .55 to 1+Grow, so
            // Grow 1.3 ends at 2.3, about 4.2 times the first-frame size.
            size.size = new ParticleSystem.MinMaxCurve(1f, s.Grow < 0f ? AnimationCurve.EaseInOut(0f, 1f, 1f, 0f) : AnimationCurve.EaseInOut(0f, 0.55f, 1f, 1f + s.Grow));
            var color = ps.colorOverLifetime;
            color.enabled = true;
            var gradient = new Gradient();
            // Colour over lifetime multiplies the start colour. Only End's RGB is used; the alpha
            // keys (1, .85 at 35%, 0) fade every particle out whatever End.a is.
            gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(s.End.r, s.End.g, s.End.b), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(.85f, .35f), new GradientAlphaKey(0f, 1f) });
            color.color = gradient;
            // With a limit of 0, the whole velocity exceeds the limit, so dampen acts as drag, and
            // larger Drag slows particles faster.
            if (s.Drag > 0f)
            {
                var limit = ps.limitVelocityOverLifetime;
                limit.enabled = true;
                limit.limit = 0f;
                limit.dampen = s.Drag;
            }
            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = Mat(s.Texture);
            renderer.renderMode = s.Mode;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // A negative fudge makes these particles more likely to draw on top of other
            // transparent objects at similar depth.
            renderer.sortingFudge = -2f;
            // Stretched particles lengthen with speed via velocityScale on top of a base length of
            // 1.2.
            if (s.Mode == ParticleSystemRenderMode.Stretch)
            {
                renderer.velocityScale = s.Stretch;
                renderer.lengthScale = 1.2f;
            }
            return ps;
        }
        /// <summary>
        /// Each call creates its own object, plays it and emits Count at once. The object is
        /// destroyed after the longest lifetime plus .3s, e.g. Sparks' .4s lifetime is destroyed at
        /// .7s.
        /// </summary>
        public static void Burst(Vector3 position, Quaternion rotation, Spec s)
        {
            var go = new GameObject("ZeroFx");
            go.transform.SetPositionAndRotation(position, rotation);
            var ps = Build(go, s);
            ps.Play();
            ps.Emit(s.Count);
            Object.Destroy(go, s.Life.y + 0.3f);
        }
        /// <summary>
        /// Copies the parent's layer so layer-based culling treats the effect like its parent.
        /// SetParent with false keeps the given local offset. The emitter keeps playing until the
        /// caller stops it.
        /// </summary>
        public static ParticleSystem Attach(Transform parent, string name, Vector3 local, Spec s)
        {
            var go = new GameObject(name);
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            var ps = Build(go, s);
            ps.Play();
            return ps;
        }
        /// <summary>
        /// Ignores a null or destroyed system. Unparenting with world position kept prevents the
        /// particles being destroyed with the parent. Stopping emission without clearing lets
        /// existing particles live out the linger time.
        /// </summary>
        public static void Release(ParticleSystem ps, float linger)
        {
            if (!ps) return;
            ps.transform.SetParent(null, true);
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Object.Destroy(ps.gameObject, linger);
        }
        /// <summary>
        /// Rotates local +Z to world up; cone shapes emit along local Z, so cones given this
        /// rotation fire upward.
        /// </summary>
        static Quaternion Up => Quaternion.Euler(-90f, 0f, 0f);
        /// <summary>
        /// One flat ring particle lifted slightly off the point. The band sits at .86 of the
        /// half-size, so with Grow 1.3 the visible ring grows from about .27 to 1.14 times radius
        /// over its life.
        /// </summary>
        public static void Shockwave(Vector3 position, float radius, Color tint, float life = .45f)
        {
            Burst(position + Vector3.up * .08f, Quaternion.identity, new Spec
            {
                Count = 1, Life = new Vector2(life, life), Speed = Vector2.zero, Size = new Vector2(radius * 1.15f, radius * 1.15f),
                A = tint, B = tint, End = tint, Texture = "Ring", Mode = ParticleSystemRenderMode.HorizontalBillboard, Grow = 1.3f, Radius = .01f
            });
        }
        /// <summary>
        /// Negative gravity makes the smoke rise, e.g. rise .4 gives -.06. Colour darkens from the
        /// tint toward half-black.
        /// </summary>
        public static void Smoke(Vector3 position, int count, float radius, Color tint, float size = .6f, float rise = .4f)
        {
            Burst(position, Quaternion.identity, new Spec
            {
                Count = count, Life = new Vector2(.7f, 1.3f), Speed = new Vector2(.3f, 1.4f), Size = new Vector2(size * .6f, size),
                A = tint, B = Color.Lerp(tint, Color.black, .35f), End = Color.Lerp(tint, Color.black, .5f),
                Texture = "Smoke", Radius = radius, Gravity = -rise * .15f, Drag = .12f, Grow = .9f, Spin = true
            });
        }
        /// <summary>
        /// Cone of stretched streaks along the rotation's forward axis; positive gravity pulls them
        /// down as they fade to DeepRed.
        /// </summary>
        public static void Sparks(Vector3 position, Quaternion direction, int count, Color a, Color b, float speed = 8f, float angle = 35f)
        {
            Burst(position, direction, new Spec
            {
                Count = count, Life = new Vector2(.15f, .4f), Speed = new Vector2(speed * .5f, speed), Size = new Vector2(.03f, .06f),
                A = a, B = b, End = DeepRed, Shape = ParticleSystemShapeType.Cone, Angle = angle, Radius = .05f,
                Mode = ParticleSystemRenderMode.Stretch, Stretch = .045f, Gravity = .8f, Drag = .08f
            });
        }
        /// <summary>
        /// Snaps to the first world-layer surface within 4 units below a point half a unit up,
        /// ignoring triggers, and uses the given position if none is hit. It then layers two rings,
        /// a flat donut of ash smoke, upward sparks and a short flash.
        /// </summary>
        public static void Disengage(Vector3 position, float radius)
        {
            var floor = position;
            if (Physics.Raycast(position + Vector3.up * .5f, Vector3.down, out RaycastHit hit, 4f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) floor = hit.point;
            Shockwave(floor, radius, Crimson, .4f);
            Shockwave(floor, radius * .6f, Hot, .25f);
            Burst(floor + Vector3.up * .15f, Up, new Spec
            {
                Count = 22, Life = new Vector2(.6f, 1.1f), Speed = new Vector2(2.5f, 5.5f), Size = new Vector2(.4f, .8f),
                A = Ash, B = Shadow, End = Shadow, Texture = "Smoke", Shape = ParticleSystemShapeType.Donut, Radius = .4f,
                ShapeEuler = new Vector3(90, 0, 0), Drag = .35f, Grow = 1.2f, Spin = true
            });
            Sparks(floor + Vector3.up * .2f, Up, 26, Hot, Crimson, 11f, 65f);
            Burst(floor + Vector3.up * .5f, Quaternion.identity, new Spec { Count = 1, Life = new Vector2(.18f, .18f), Speed = Vector2.zero, Size = new Vector2(radius * .8f, radius * .8f), A = new Color(1f, .4f, .35f, .55f), B = new Color(1f, .4f, .35f, .55f), End = Crimson, Radius = .01f });
        }
        /// <summary>
        /// The trail emits per distance travelled, 7 per unit, so it only leaves smoke while the
        /// body moves. It is attached at the body's origin, then moved to the core position.
        /// </summary>
        public static void DiveStart(RoR2.CharacterBody body, Vector3 direction)
        {
            if (!body) return;
            var core = body.corePosition;
            Smoke(core, 16, .45f, new Color(.12f, .035f, .05f, .85f), .9f, .2f);
            Smoke(core + Vector3.down * .6f, 8, .6f, new Color(.2f, .19f, .2f, .6f), .7f, .1f);
            Sparks(core, RoR2.Util.QuaternionSafeLookRotation(-direction), 18, Crimson, DeepRed, 9f, 28f);
            Shockwave(body.footPosition, 1.6f, new Color(.6f, .05f, .1f, .8f), .35f);
            var trail = Attach(body.transform, "ZeroDiveTrail", Vector3.zero, new Spec
            {
                RateOverDistance = 7f, Life = new Vector2(.5f, .9f), Speed = new Vector2(.1f, .5f), Size = new Vector2(.45f, .75f),
                A = new Color(.1f, .03f, .045f, .75f), B = new Color(.18f, .06f, .07f, .6f), End = Shadow,
                Texture = "Smoke", Radius = .3f, Grow = .8f, Spin = true, Drag = .2f, Max = 80
            });
            trail.transform.position = core;
            body.gameObject.AddComponent<ZeroFxTimer>().Init(trail, .42f, 1.2f);
        }
        /// <summary>
        /// Aims from the input bank when present, else the body's forward. The spark cone is
        /// narrowed to .55 of HunterBalance.StormAngle.
        /// </summary>
        public static void StormStart(RoR2.CharacterBody body)
        {
            if (!body) return;
            var aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            var origin = body.corePosition + Vector3.up * .25f + aim * .6f;
            Sparks(origin, RoR2.Util.QuaternionSafeLookRotation(aim), 30, Hot, Crimson, 16f, HunterBalance.StormAngle * .55f);
            Smoke(origin, 6, .25f, new Color(.25f, .08f, .09f, .6f), .45f, .3f);
        }
        public static void StormEnd(RoR2.CharacterBody body)
        {
            if (!body) return;
            var aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            Smoke(body.corePosition + Vector3.up * .2f + aim * .55f, 7, .35f, new Color(.3f, .27f, .27f, .55f), .5f, .5f);
        }
        /// <summary>
        /// Each access returns a new Spec, so callers can change the copy freely; this pattern
        /// holds for all the Spec properties below.
        /// </summary>
        public static Spec StormWisps => new Spec
        {
            Rate = 38f, Life = new Vector2(.25f, .5f), Speed = new Vector2(.2f, .8f), Size = new Vector2(.05f, .12f),
            A = Crimson, B = Ember, End = DeepRed, Radius = .06f, Gravity = -.25f, Max = 48, Local = false
        };
        public static void HookLaunch(Vector3 position, Vector3 direction)
        {
            Sparks(position, RoR2.Util.QuaternionSafeLookRotation(direction), 10, Hot, Ember, 10f, 14f);
            Smoke(position, 3, .08f, new Color(.35f, .33f, .33f, .5f), .25f, .4f);
        }
        /// <summary>
        /// Faces back along -direction so sparks, a dust cone and heavy falling grit (gravity 2.2)
        /// spray out of the struck surface.
        /// </summary>
        public static void HookImpact(Vector3 anchor, Vector3 direction)
        {
            var rotation = RoR2.Util.QuaternionSafeLookRotation(-direction);
            Sparks(anchor, rotation, 22, Hot, Ember, 10f, 55f);
            Burst(anchor, rotation, new Spec { Count = 12, Life = new Vector2(.5f, 1f), Speed = new Vector2(1f, 3.5f), Size = new Vector2(.25f, .5f), A = new Color(.45f, .4f, .36f, .75f), B = new Color(.3f, .27f, .25f, .6f), End = Ash, Texture = "Smoke", Shape = ParticleSystemShapeType.Cone, Angle = 60f, Radius = .1f, Drag = .3f, Grow = 1f, Spin = true, Gravity = .15f });
            Burst(anchor, rotation, new Spec { Count = 10, Life = new Vector2(.4f, .8f), Speed = new Vector2(3f, 7f), Size = new Vector2(.03f, .07f), A = new Color(.35f, .3f, .27f), B = new Color(.2f, .18f, .16f), End = Shadow, Shape = ParticleSystemShapeType.Cone, Angle = 50f, Radius = .05f, Gravity = 2.2f });
        }
        public static void HookRelease(Vector3 anchor)
        {
            Sparks(anchor, Up, 8, Ember, DeepRed, 4f, 70f);
        }
        /// <summary>
        /// Flame particles leave the rim of a flat donut at 7 to 10 units/s to form an outward fire
        /// ring. Two rings, a rising ember cone, a core flash and ground smoke are layered on top.
        /// </summary>
        public static void HuntNova(RoR2.CharacterBody body)
        {
            if (!body) return;
            var ground = body.footPosition;
            var core = body.corePosition;
            Burst(ground + Vector3.up * .1f, Up, new Spec
            {
                Count = 46, Life = new Vector2(.45f, .8f), Speed = new Vector2(7f, 10f), Size = new Vector2(.5f, .9f),
                A = Ember, B = new Color(1f, .3f, .08f), End = DeepRed, Texture = "Flame", Shape = ParticleSystemShapeType.Donut,
                Radius = .3f, EdgeOnly = true, ShapeEuler = new Vector3(90f, 0f, 0f), Drag = .25f, Grow = .4f
            });
            Shockwave(ground, 7f, new Color(1f, .45f, .15f, .9f), .5f);
            Shockwave(ground, 4f, Hot, .3f);
            Burst(ground, Up, new Spec
            {
                Count = 40, Life = new Vector2(.7f, 1.4f), Speed = new Vector2(3f, 8f), Size = new Vector2(.04f, .09f),
                A = Hot, B = Ember, End = Crimson, Shape = ParticleSystemShapeType.Cone, Angle = 18f, Radius = .45f,
                Gravity = -.3f, Drag = .1f, Mode = ParticleSystemRenderMode.Stretch, Stretch = .03f
            });
            Burst(core, Quaternion.identity, new Spec { Count = 1, Life = new Vector2(.25f, .25f), Speed = Vector2.zero, Size = new Vector2(3.2f, 3.2f), A = new Color(1f, .6f, .3f, .7f), B = new Color(1f, .6f, .3f, .7f), End = Crimson, Radius = .01f });
            Smoke(ground + Vector3.up * .3f, 10, .8f, new Color(.22f, .16f, .14f, .55f), 1f, .6f);
        }
        public static Spec HuntEmbers => new Spec
        {
            Rate = 22f, Life = new Vector2(.7f, 1.3f), Speed = new Vector2(.4f, 1.2f), Size = new Vector2(.03f, .07f),
            A = Hot, B = Ember, End = Crimson, Shape = ParticleSystemShapeType.Donut, Radius = .55f,
            ShapeEuler = new Vector3(90f, 0f, 0f), Gravity = -.35f, Max = 60
        };
        public static Spec DrawEnergy => new Spec
        {
            Rate = 8f, Life = new Vector2(.18f, .35f), Speed = new Vector2(.05f, .3f), Size = new Vector2(.02f, .05f),
            A = Hot, B = Crimson, End = DeepRed, Radius = .04f, Gravity = -.1f, Max = 60
        };
        /// <summary>
        /// Exits unless the body, model locator and model transform all exist, and skips any
        /// crossbow tip that isn't found. The offset is applied in the tip's local space, so the
        /// effect follows the tip's orientation.
        /// </summary>
        public static void ChargeFull(RoR2.CharacterBody body)
        {
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform) return;
            var model = body.modelLocator.modelTransform;
            foreach (var tipName in new[] { "ZeroCrossbowRight", "ZeroCrossbowLeft" })
            {
                var tip = ZeroModel.Find(model, tipName);
                if (!tip) continue;
                var point = tip.TransformPoint(new Vector3(0, .12f, .4f));
                Sparks(point, tip.rotation, 12, Hot, Crimson, 4f, 80f);
                Burst(point, Quaternion.identity, new Spec { Count = 1, Life = new Vector2(.2f, .2f), Speed = Vector2.zero, Size = new Vector2(.5f, .5f), A = new Color(1f, .5f, .45f, .9f), B = new Color(1f, .5f, .45f, .9f), End = Crimson, Radius = .01f });
            }
        }
        /// <summary>
        /// Layered crimson and hot rings, an upward spark cone, dark smoke and a red flash above
        /// the core.
        /// </summary>
        public static void ApexAwaken(RoR2.CharacterBody body)
        {
            if (!body) return;
            var ground = body.footPosition;
            var core = body.corePosition;
            Shockwave(ground, 5f, Crimson, .45f);
            Shockwave(ground, 2.5f, Hot, .25f);
            Burst(ground, Up, new Spec
            {
                Count = 30, Life = new Vector2(.35f, .7f), Speed = new Vector2(6f, 11f), Size = new Vector2(.03f, .07f),
                A = Hot, B = Crimson, End = DeepRed, Shape = ParticleSystemShapeType.Cone, Angle = 12f, Radius = .5f,
                Mode = ParticleSystemRenderMode.Stretch, Stretch = .04f, Drag = .15f
            });
            Smoke(core, 10, .5f, new Color(.12f, .03f, .045f, .75f), .8f, .3f);
            Burst(core + Vector3.up * .45f, Quaternion.identity, new Spec { Count = 1, Life = new Vector2(.3f, .3f), Speed = Vector2.zero, Size = new Vector2(2.2f, 2.2f), A = new Color(1f, .15f, .2f, .75f), B = new Color(1f, .15f, .2f, .75f), End = DeepRed, Radius = .01f });
        }
        public static Spec ApexAura => new Spec
        {
            Rate = 26f, Life = new Vector2(.6f, 1.1f), Speed = new Vector2(.2f, .6f), Size = new Vector2(.25f, .45f),
            A = new Color(.55f, .04f, .07f, .45f), B = new Color(.25f, .02f, .04f, .35f), End = Shadow,
            Texture = "Smoke", Shape = ParticleSystemShapeType.Sphere, Radius = .45f, Gravity = -.25f, Grow = .6f, Spin = true, Max = 50
        };
        public static Spec ApexSparks => new Spec
        {
            Rate = 30f, Life = new Vector2(.5f, .9f), Speed = new Vector2(.6f, 1.6f), Size = new Vector2(.025f, .05f),
            A = Hot, B = Crimson, End = DeepRed, Shape = ParticleSystemShapeType.Donut, Radius = .45f,
            ShapeEuler = new Vector3(90f, 0f, 0f), Gravity = -.4f, Mode = ParticleSystemRenderMode.Stretch, Stretch = .05f, Max = 60
        };
        /// <summary>
        /// Reuses an existing TrailRenderer, so repeated calls reconfigure it instead of adding
        /// another. Strong makes the trail longer and wider, and colour fades from Hot to
        /// transparent DeepRed.
        /// </summary>
        public static void Trail(GameObject go, bool strong)
        {
            var trail = go.GetComponent<TrailRenderer>();
            if (!trail) trail = go.AddComponent<TrailRenderer>();
            trail.sharedMaterial = Mat("Glow");
            trail.time = strong ? .12f : .09f;
            trail.startWidth = strong ? .06f : .045f;
            trail.endWidth = 0f;
            trail.minVertexDistance = .06f;
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Hot, 0f), new GradientColorKey(Crimson, .25f), new GradientColorKey(DeepRed, 1f) },
                new[] { new GradientAlphaKey(.75f, 0f), new GradientAlphaKey(.45f, .3f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = gradient;
        }
    }
}
