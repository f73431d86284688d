/*
 * Adds extension members to AssistantAvatar.LogoColor: the string used in avatar ids, the disc
 * fill color, a localized label and the ink color for the sigil. from parses the id string back
 * into a color.
 */
using Acheron;
using System;
using System.Linq;
using Windows.UI;

namespace IxvoTia;

public static class LogoColorAssistantAvatar
{
    extension(AssistantAvatar.LogoColor logoColor)
    {
        // The member name, e.g. "clay", as it appears in ids such as "logo:sun:clay".
        public string rawValue => logoColor.ToString();

        // Enum names and palette names differ, e.g. sand fills with mitraLavender and clay with
        // mitraPeach; cream takes the default arm.
        public Color color => logoColor switch
        {
            AssistantAvatar.LogoColor.clay => ColorMitra.mitraPeach,
            AssistantAvatar.LogoColor.parchment => ColorMitra.mitraPear,
            AssistantAvatar.LogoColor.plum => ColorMitra.mitraPlum,
            AssistantAvatar.LogoColor.mauve => ColorMitra.mitraAccent,
            AssistantAvatar.LogoColor.smoke => ColorMitra.mitraGrey,
            AssistantAvatar.LogoColor.black => ColorMitra.mitraBlack,
            AssistantAvatar.LogoColor.sand => ColorMitra.mitraLavender,
            _ => ColorMitra.mitraBeige
        };

        public string displayName => logoColor switch
        {
            AssistantAvatar.LogoColor.clay => "Clay".localized,
            AssistantAvatar.LogoColor.parchment => "Parchment".localized,
            AssistantAvatar.LogoColor.plum => "Plum".localized,
            AssistantAvatar.LogoColor.mauve => "Mauve".localized,
            AssistantAvatar.LogoColor.smoke => "Smoke".localized,
            AssistantAvatar.LogoColor.black => "Black".localized,
            AssistantAvatar.LogoColor.sand => "Sand".localized,
            _ => "Cream".localized
        };

        // The sigil's ink color over this background: light ink on
        // the two dark backgrounds, the default dark ink on every other color.
        public Color inkColor => logoColor is AssistantAvatar.LogoColor.plum or AssistantAvatar.LogoColor.black
            ? ColorMitra.mitraBeige
            : ColorMitra.mitraBlack;
    }

    public static AssistantAvatar.LogoColor? from(string rawValue)
    {
        // The nullable cast returns null for unknown names rather than clay; matching is
        // case-sensitive, and "oxblood" is handled by the caller.
        return Enum.GetValues<AssistantAvatar.LogoColor>().Cast<AssistantAvatar.LogoColor?>().FirstOrDefault(color => color!.Value.rawValue == rawValue);
    }
}
