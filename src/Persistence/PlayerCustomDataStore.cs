/*
 * Reads and writes integers and floats as invariant-culture strings in the player's m_customData
 * string dictionary. The getters return the default for a null player, a missing dictionary, an
 * empty key, an absent key or text that does not parse. The setters ignore a null player or empty
 * key and create the dictionary first through EnsureStore. The non-negative variants floor the
 * value at zero on both read and write.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SkillsReworked.Persistence
{
    /// <summary>
    /// Small per-character durable state stored in the player's <c>m_customData</c> dictionary,
    /// written with the invariant culture.
    /// </summary>
    public static class PlayerCustomDataStore
    {
        public static int GetInt(Player player, string key, int defaultValue = 0)
        {
            if (player == null || player.m_customData == null || string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            // Text such as "abc" or "1.5" fails the integer parse, so the default is returned
            // rather than an exception being thrown.
            return player.m_customData.TryGetValue(key, out var value)
                   && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : defaultValue;
        }

        public static int GetNonNegativeInt(Player player, string key, int defaultValue = 0)
        {
            // The clamp also applies to the default, so GetNonNegativeInt(p, k, -3) on a missing
            // key gives 0.
            return Mathf.Max(0, GetInt(player, key, defaultValue));
        }

        public static void SetInt(Player player, string key, int value)
        {
            if (player == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            // The getters tolerate a null dictionary, but the indexer assignment below would throw
            // on one, so the store is created first.
            EnsureStore(player);
            player.m_customData[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetNonNegativeInt(Player player, string key, int value)
        {
            SetInt(player, key, Mathf.Max(0, value));
        }

        public static bool HasKey(Player player, string key)
        {
            return player != null && player.m_customData != null && !string.IsNullOrEmpty(key)
                   && player.m_customData.ContainsKey(key);
        }

        /// <summary>
        /// Per-character float, written in round-trip ("R") form so it reads back as what was
        /// written.
        /// </summary>
        public static float GetFloat(Player player, string key, float defaultValue = 0f)
        {
            if (player == null || player.m_customData == null || string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            // NumberStyles.Float accepts exponent text such as "1E-05", which the "R" form can
            // produce.
            return player.m_customData.TryGetValue(key, out var value)
                   && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : defaultValue;
        }

        public static void SetFloat(Player player, string key, float value)
        {
            if (player == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            EnsureStore(player);
            // The "R" format gives text that parses back to the same float, so GetFloat returns
            // the exact value that was written.
            player.m_customData[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates the player's custom data dictionary when it is missing.
        /// </summary>
        public static void EnsureStore(Player player)
        {
            if (player == null)
            {
                return;
            }

            // The ??= operator keeps an existing dictionary and its entries, so calling this
            // repeatedly is harmless.
            player.m_customData ??= new Dictionary<string, string>();
        }
    }
}
