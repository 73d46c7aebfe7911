/*
 * Draws the Clippy mesh as a 256×256 portrait in IMGUI, rendering it on the first Draw. If
 * building it fails, the error is logged once and later draws do nothing until Dispose clears the
 * failed flag.
 */
using System;
using System.IO;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
namespace EntertainmentPack
{
    internal static class ClippyPortrait
    {
        private static Texture2D portrait;
        private static bool failed;
        private static void Create()
        {
            using (Stream mesh = Assembly.GetExecutingAssembly().GetManifestResourceStream("EntertainmentPack.ClippyMesh") ?? throw new InvalidDataException("Clippy mesh resource is missing"))
            using (MemoryStream copy = new MemoryStream())
            {
                mesh.CopyTo(copy);
                byte[] raw = ClippyRasterizer.Render(copy.ToArray(), 256);
                Color32[] pixels = new Color32[256 * 256]; int visible = 0;
                for (int y = 0; y < 256; y++) for (int x = 0; x < 256; x++)
                {
                    // Flips the rows, because the rasterizer's row 0 is the top and the texture's
                    // row 0 is the bottom.
                    int offset = (x + y * 256) * 4; pixels[x + (255 - y) * 256] = new Color32(raw[offset], raw[offset + 1], raw[offset + 2], raw[offset + 3]);
                    if (raw[offset + 3] > 0) visible++;
                }
                // Any render with fewer than 100 non-transparent pixels is treated as a failure.
                if (visible < 100) throw new InvalidDataException("Clippy mesh produced an empty portrait");
                Texture2D result = new Texture2D(256, 256, TextureFormat.RGBA32, false) { name = "MicroGamerClippyPortrait", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                // Apply with makeNoLongerReadable set to true uploads the pixels and drops the
                // texture's CPU-side copy.
                result.SetPixels32(pixels); result.Apply(false, true); portrait = result; Debug.Log("Micro-gamer: Clippy mesh portrait ready; " + visible + " visible pixels.");
            }
        }
        internal static void Draw(Rect rect)
        {
            if (failed) return;
            // The failed flag stops Create from being retried, and the error from being logged, on
            // every GUI pass.
            if (!portrait) { try { Create(); } catch (Exception error) { failed = true; Debug.LogError("Micro-gamer: Clippy portrait failed: " + error); return; } }
            GUI.DrawTexture(rect, portrait, ScaleMode.ScaleToFit, true);
        }
        internal static void Dispose()
        {
            if (portrait) Object.Destroy(portrait);
            portrait = null;
            // Resetting failed lets the next Draw try to build the portrait again.
            failed = false;
        }
    }
}
