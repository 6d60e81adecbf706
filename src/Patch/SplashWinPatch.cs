using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeslRebornPlugin.Patch
{
    [HarmonyPatch(typeof(SplashWin), "Awake")]
    public class SplashWinPatch
    {
        private static TextMeshProUGUI customLabel;

        /// <summary>
        /// Runs after Awake, so the private tips label already exists and can be read and cloned.
        /// </summary>
        public static void Postfix(SplashWin __instance)
        {
            // Get the original label
            var field = typeof(SplashWin).GetField("_tipsLbl", BindingFlags.NonPublic | BindingFlags.Instance);
            // A rename of the private field makes GetField return null and this line throw.
            TextMeshProUGUI tipsLabel = (TextMeshProUGUI)field.GetValue(__instance);

            // Create a container object for background and text
            GameObject containerObject = new GameObject("RebornPluginVersionContainer");
            containerObject.transform.SetParent(__instance.transform, false); // Keep in UI layer
            RectTransform containerRt = containerObject.AddComponent<RectTransform>();
            
            // Set container position below tipsLabel
            Vector2 containerPos = tipsLabel.GetComponent<RectTransform>().anchoredPosition;
            // The container sits 220 units below the tips label, centred on the same anchor.
            containerRt.anchoredPosition = new Vector2(containerPos.x, containerPos.y - 220f);
            containerRt.sizeDelta = new Vector2(420, 60); // Covers background + text
            containerRt.anchorMin = new Vector2(0.5f, 0.5f);
            containerRt.anchorMax = new Vector2(0.5f, 0.5f);
            containerRt.pivot = new Vector2(0.5f, 0.5f);
            
            // Create the background object as a child of the container
            GameObject backgroundObject = new GameObject("Background");
            backgroundObject.transform.SetParent(containerObject.transform, false);
            RectTransform bgRt = backgroundObject.AddComponent<RectTransform>();
            bgRt.anchorMin = Vector2.zero;
            bgRt.anchorMax = Vector2.one;
            // Anchors span the whole parent and the size delta is zero, so the background fills
            // the 420x60 container exactly.
            bgRt.sizeDelta = Vector2.zero;
            bgRt.anchoredPosition = Vector2.zero;
            
            // Add an Image component with a fading gradient
            Image backgroundImage = backgroundObject.AddComponent<Image>();
            backgroundImage.sprite = CreateGradientSprite();
            backgroundImage.type = Image.Type.Sliced;
            backgroundImage.color = Color.white;
            
            // Clone the tipsLabel object for the custom label
            GameObject newLabelObject = Object.Instantiate(tipsLabel.gameObject, containerObject.transform);
            newLabelObject.name = "RebornPluginVersion";

            // Get the custom label component and set the text
            customLabel = newLabelObject.GetComponent<TextMeshProUGUI>();
            customLabel.fontSizeMax = 30;
            customLabel.text = "Reborn " + Plugin.GetVersionString();

            Plugin.Logger.LogInfo("TeslReborn Plugin version label added to SplashWin.");
        }

        /// <summary>
        /// Builds a 420x1 strip of black whose alpha rises from the left edge and falls toward the
        /// right; the Image stretches it vertically.
        /// </summary>
        private static Sprite CreateGradientSprite()
        {
            int width = 420; // Width of the gradient texture
            int height = 1; // Height of the gradient texture (will be stretched)
            Texture2D texture = new Texture2D(width, height);

            for (int x = 0; x < width; x++)
            {
                // Normalize x to range [0, 1]
                float t = (float)x / (width - 1);

                // Calculate alpha: fully transparent at edges, fully opaque in the center
                float alpha;
                if (t < 0.5f)
                {
                    // Alpha exceeds 1 once t passes about 0.33, so the middle third is fully
                    // opaque. For example t = 0.5 gives 1.5.
                    alpha = t * 3; // Fades in from the left edge
                }
                else
                {
                    alpha = (1f - t) * 3; // Fades out towards the right edge
                }

                // Set the pixels with the calculated alpha
                Color color = new Color(0f, 0f, 0f, alpha);
                texture.SetPixel(x, 0, color);
            }

            // Without Apply the SetPixel changes stay on the CPU and the sprite renders blank.
            texture.Apply();

            // Create a sprite from the texture
            return Sprite.Create(
                texture,
                new Rect(0, 0, width, height),
                new Vector2(0.5f, 0.5f), // Pivot at the center
                100f // Pixels per unit
            );
        }

    }
}
