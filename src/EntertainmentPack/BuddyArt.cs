/*
 * Builds the buddy's sprites at load time. It makes eight animation frames from DiskArt textures,
 * plus a pink-outlined 128x128 icon cut from the first embedded frame. That icon also backs an
 * inactive pickup template that faces the camera. BuddyHud forwards Unity's GUI, update and
 * destroy events to the errand HUD and the world audio.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EntertainmentPack
{
    internal static class BuddyArt
    {
        internal static GameObject Pickup = null;
        internal static Sprite BonziPink = null;
        internal static Sprite[] Frames = new Sprite[0];

        internal static void Build()
        {
            Frames = new Sprite[8];
            for (int index = 0; index < 8; index++)
            {
                Texture2D tex = DiskArt.Get("bonzi_" + index);
                // Pivot at the bottom centre, at 64 pixels per world unit.
                Frames[index] = Sprite.Create(tex,
                                              new Rect(0f, 0f, tex.width, tex.height),
                                              new Vector2(0.5f, 0.0f), 64f);
            }
            using (var stream = typeof(BuddyArt).Assembly.GetManifestResourceStream("EntertainmentPack.DiskArt.bonzi_0.png"))
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                var source = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(source, buffer.ToArray(), false);
                var pixels = source.GetPixels32();
                var cut = new Color32[128 * 128];
                const int left = 52, width = 84, height = 112;
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        // Samples source columns 52 to 146 and rows 0 to 126, at the equal ratios
                        // 96:84 and 128:112. The figure is therefore scaled by 0.875 without
                        // distortion and placed at columns 22 to 105, rows 8 to 119 of the canvas.
                        int src = left + x * 96 / width + (y * 128 / height) * source.width;
                        cut[x + 22 + (y + 8) * 128] = pixels[src];
                    }
                // The outline test reads this unchanged copy, so pixels painted as outline do not
                // themselves make the outline grow.
                var coreCut = (Color32[])cut.Clone();
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                    {
                        if (coreCut[x + y * 128].a != 0) continue;
                        bool touches = false;
                        for (int dy = -3; dy <= 3 && !touches; dy++)
                            for (int dx = -3; dx <= 3; dx++)
                            {
                                int sx = x + dx, sy = y + dy;
                                // A fully transparent pixel becomes outline when any pixel within
                                // radius 3 (dx squared plus dy squared at most 9) has alpha above
                                // 32.
                                if (sx >= 0 && sx < 128 && sy >= 0 && sy < 128 &&
                                    dx * dx + dy * dy <= 9 && coreCut[sx + sy * 128].a > 32)
                                { touches = true; break; }
                            }
                        if (touches) cut[x + y * 128] = new Color32(255, 15, 205, 255);
                    }
                var cutout = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                { name = "Bonzi permanent pink icon" };
                // Point filtering keeps the hard pixel edges when the icon is scaled.
                cutout.filterMode = FilterMode.Point;
                cutout.SetPixels32(cut);
                cutout.Apply();
                BonziPink = Sprite.Create(cutout, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
                Object.Destroy(source);
                var holder = new GameObject("Bonzi item models");
                // An inactive, persistent holder keeps Pickup as a template that survives scene
                // loads without being drawn.
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
                Pickup = new GameObject("PickupBonziPink");
                Pickup.transform.SetParent(holder.transform, false);
                Pickup.AddComponent<SpriteRenderer>().sprite = BonziPink;
                Pickup.AddComponent<BuddyBillboard>();
            }
        }
    }

    internal sealed class BuddyHud : MonoBehaviour
    {
        private void OnGUI()
        {
            BonziErrands.DrawHud();
        }

        private void Update()
        {
            BuddyWorldAudio.Tick();
        }

        private void OnDestroy()
        {
            BuddyWorldAudio.Clear();
        }
    }

    internal sealed class BuddyBillboard : MonoBehaviour
    {
        private void LateUpdate()
        {
            // Runs after Update, so it uses the camera's rotation for the current frame. With no
            // main camera, the rotation is left unchanged.
            if (Camera.main) transform.rotation = Camera.main.transform.rotation;
        }
    }
}
