using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SkillsReworked.Bootstrap
{
    /// <summary>
    /// Loads the mod's own icon art as sprites.
    /// </summary>
    internal static class EmbeddedIcons
    {
        // UnityEngine.ImageConversionModule is not referenced by this project, so the
        // managed call is resolved reflectively rather than binding to that assembly.
        // Resolved once rather than on every Load call.
        private static readonly MethodInfo LoadImageMethod = Type.GetType(
                "UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")?
            .GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static bool LoadImage(Texture2D texture, byte[] bytes)
        {
            // Reports failure instead of throwing when the module or method cannot be found, so a
            // missing module only yields missing icons.
            return LoadImageMethod != null && (bool)LoadImageMethod.Invoke(null, new object[] { texture, bytes });
        }

        /// <summary>
        /// Loads an embedded PNG resource as a sprite, or returns null when it is missing or unreadable.
        /// </summary>
        public static Sprite Load(string fileName)
        {
            try
            {
                Assembly assembly = typeof(EmbeddedIcons).Assembly;
                // Manifest names carry a namespace and folder prefix, so matching on "." plus the
                // file name finds the file whatever folder it sits in; the first match wins.
                string resourceName = Array.Find(
                    assembly.GetManifestResourceNames(),
                    name => name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
                if (resourceName == null)
                {
                    Jotunn.Logger.LogWarning("[SkillsReworked] Embedded icon '" + fileName + "' not found.");
                    return null;
                }

                byte[] data;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    data = copy.ToArray();
                }

                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!LoadImage(texture, data))
                {
                    Jotunn.Logger.LogWarning("[SkillsReworked] Embedded icon '" + fileName + "' could not be decoded.");
                    return null;
                }

                texture.name = fileName;
                // The rect covers the whole texture with a centred pivot.
                return Sprite.Create(
                    texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f));
            }
            catch (Exception exception)
            {
                // Any failure, such as a null resource stream, is logged and gives null, so a bad
                // icon never stops skill registration.
                Jotunn.Logger.LogWarning("[SkillsReworked] Failed to load embedded icon '" + fileName + "': " + exception.Message);
                return null;
            }
        }
    }
}
