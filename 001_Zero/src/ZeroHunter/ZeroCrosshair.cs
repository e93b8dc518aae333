/*
 * Builds and caches a crosshair prefab with two horizontal dashes and a round centre dot, cloned
 * from the Commando body's default crosshair. Make hides the cloned visuals, clears the
 * controller's sprite lists, adds new UI nodes under the prefab and registers the dashes as spread
 * targets. ZeroCrosshairDot draws the dot as a filled disc.
 */
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZeroHunter
{
    public static class ZeroCrosshair
    {
        private static GameObject prefab;
        public static GameObject Make()
        {
            // The clone is made once, and later calls return the same object.
            if (prefab) return prefab;
            GameObject template = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody")
                .GetComponent<CharacterBody>().defaultCrosshairPrefab;
            prefab = PrefabAPI.InstantiateClone(template, "ZeroHorizontalCrosshair", false);
            // Hiding every cloned child and disabling Graphic components on the root leaves only
            // the nodes added below visible.
            foreach (Transform child in prefab.transform) child.gameObject.SetActive(false);
            foreach (Graphic g in prefab.GetComponents<Graphic>()) g.enabled = false;
            CrosshairController controller = prefab.GetComponent<CrosshairController>();
            if (!controller) controller = prefab.AddComponent<CrosshairController>();
            // Empty arrays stop the controller from driving the template's stock displays and
            // remapped sprites.
            controller.skillStockSpriteDisplays = new CrosshairController.SkillStockSpriteDisplay[0];
            controller.remapSprites = new RawImage[0];
            RectTransform left = Line("LeftDash", -10f), right = Line("RightDash", 10f),
                          centre = Node("CenterDot", Vector2.zero, new Vector2(3f,3f));
            centre.gameObject.AddComponent<ZeroCrosshairDot>().raycastTarget = false;
            Outline(centre.gameObject);
            // Each dash moves from 10 units off centre at zero spread to 20 at full spread.
            controller.spriteSpreadPositions = new[] {
                new CrosshairController.SpritePosition { target=left, zeroPosition=new Vector3(-10,0,0), onePosition=new Vector3(-20,0,0)},
                new CrosshairController.SpritePosition { target=right, zeroPosition=new Vector3(10,0,0), onePosition=new Vector3(20,0,0)}};
            return prefab;
        }
        private static RectTransform Line(string name, float x)
        {
            RectTransform line = Node(name, new Vector2(x,0), new Vector2(8,2));
            line.gameObject.AddComponent<Image>().raycastTarget = false;
            Outline(line.gameObject);
            return line;
        }
        /// <summary>
        /// Node reads the prefab's layer and parents to its transform, so it only works after Make
        /// has assigned prefab.
        /// </summary>
        private static RectTransform Node(string name, Vector2 pos, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = prefab.layer;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(prefab.transform,false); rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(.5f,.5f);
            rt.anchoredPosition = pos; rt.sizeDelta = size;
            return rt;
        }
        private static void Outline(GameObject go)
        {
            Outline outline = go.AddComponent<Outline>();
            outline.effectColor = new Color(0,0,0,.85f);
            outline.effectDistance = new Vector2(.7f,.7f);
        }
    }
    public sealed class ZeroCrosshairDot : MaskableGraphic
    {
        /// <summary>
        /// Draws a 16-segment fan: vertex 0 is the centre, rim vertices fill indices 1 to 17 with
        /// the last repeating the first angle, and triangle (0, i, i+1) joins consecutive rim
        /// points. The radius is half the rect's smaller side, 1.5 for the 3x3 dot.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            Vector2 c = rectTransform.rect.center;
            float r = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) * .5f;
            mesh.AddVert(c, color, new Vector4(.5f,.5f,0,0));
            for (int i = 0; i <= 16; i++)
            {
                float a = i * Mathf.PI * 2f / 16f;
                mesh.AddVert(new Vector3(c.x + Mathf.Cos(a)*r, c.y + Mathf.Sin(a)*r), color, new Vector4(.5f,.5f,0,0));
                if (i > 0) mesh.AddTriangle(0,i,i+1);
            }
        }
    }
}
