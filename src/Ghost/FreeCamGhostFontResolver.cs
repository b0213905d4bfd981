/*
 * Picks a TextMeshPro font for a player name. The font of the game's own player-name prefab wins
 * if it can render every character, with dynamic glyph generation allowed. Otherwise the first
 * other loaded font asset that already holds all the characters, without adding glyphs, is used.
 * If none does, the game font is returned anyway, and it may be null.
 */
using TMPro;
using UnityEngine;

namespace AdvancedFreeCam.Ghost;

internal static class FreeCamGhostFontResolver
{
    internal static TMP_FontAsset? Resolve(string playerName)
    {
        TMP_FontAsset? gameFont = GetGamePlayerNameFont();
        if (gameFont != null && SupportsText(gameFont, playerName, true))
            return gameFont;

        TMP_FontAsset[] loadedFonts =
            Resources.FindObjectsOfTypeAll<TMP_FontAsset>();

        foreach (TMP_FontAsset font in loadedFonts)
        {
            if (font == null || font == gameFont)
                continue;

            if (!SupportsText(font, playerName, false))
                continue;

            return font;
        }

        return gameFont;
    }

    private static TMP_FontAsset? GetGamePlayerNameFont()
    {
        WorldSpaceUIParent parent = WorldSpaceUIParent.instance;

        if (parent == null || parent.playerNamePrefab == null)
            return null;

        WorldSpaceUIPlayerName? uiPlayerName =
            parent.playerNamePrefab.GetComponent<WorldSpaceUIPlayerName>();

        if (uiPlayerName == null || uiPlayerName.text == null)
            return null;

        return uiPlayerName.text.font;
    }

    private static bool SupportsText(
        TMP_FontAsset font,
        string text,
        bool allowDynamicGlyphs)
    {
        // The third argument lets the font's fallback assets count toward support, and the fourth
        // allows missing glyphs to be added dynamically.
        return font.HasCharacters(
            text,
            out _,
            true,
            allowDynamicGlyphs);
    }
}
