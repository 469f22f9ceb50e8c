/*
 * Finds an embedded resource by file name, copies its bytes into memory, decodes them into a
 * texture and wraps the whole texture in a centered sprite. Every failure, including thrown
 * exceptions, is logged as a warning and returns null, so callers must handle a missing icon.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SkillsReworked.Bootstrap
{
    // Loads the mod's embedded PNGs as UI sprites. Decode goes through
    // ImageConversion.LoadImage by reflection.
    internal static class EmbeddedIcons
    {
        /// <summary>
        /// Resolved once when the class is first used; if the module type or the method cannot be
        /// found this is null, and every decode then reports failure.
        /// </summary>
        private static readonly MethodInfo LoadImageMethod =
            Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")
                ?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static bool LoadImage(Texture2D texture, byte[] bytes)
        {
            return LoadImageMethod != null && (bool)LoadImageMethod.Invoke(null, new object[] { texture, bytes });
        }

        public static Sprite Load(string fileName)
        {
            try
            {
                Assembly assembly = typeof(EmbeddedIcons).Assembly;
                // Matches any resource name that ends in a dot plus the file name, ignoring case,
                // and takes the first match.
                string resource = Array.Find(
                    assembly.GetManifestResourceNames(),
                    name => name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
                if (resource == null)
                {
                    SkillsReworkedPlugin.Log.LogWarning($"[SkillsReworked] Embedded icon '{fileName}' not found.");
                    return null;
                }

                byte[] data;
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    data = buffer.ToArray();
                }

                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // image's own dimensions.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!LoadImage(texture, data))
                {
                    SkillsReworkedPlugin.Log.LogWarning($"[SkillsReworked] Embedded icon '{fileName}' could not be decoded.");
                    return null;
                }

                texture.name = fileName;
                // The rect covers the full decoded texture, and the pivot (0.5, 0.5) centers it.
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            catch (Exception exception)
            {
                SkillsReworkedPlugin.Log.LogWarning($"[SkillsReworked] Failed to load embedded icon '{fileName}': {exception.Message}");
                return null;
            }
        }
    }
}
