/*
 * Adds extension members to AssistantAvatar.Logo: the string used inside avatar ids, the image
 * asset to load, and a localized label. from parses that string back into a logo.
 */
using Acheron;
using System;
using System.Linq;

namespace IxvoTia;

public static class LogoAssistantAvatar
{
    extension(AssistantAvatar.Logo logo)
    {
        // The enum member name, e.g. "sun", so renaming a member changes the ids selection
        // accepts.
        public string rawValue => logo.ToString();

        // constellation, like any unlisted value, falls to the default arm.
        public string assetName => logo switch
        {
            AssistantAvatar.Logo.sun => "LogoOnly",
            AssistantAvatar.Logo.moon => "AssistantLogoMeridian",
            AssistantAvatar.Logo.eclipse => "AssistantLogoOrbit",
            AssistantAvatar.Logo.comet => "AssistantLogoAperture",
            AssistantAvatar.Logo.pulsar => "AssistantLogoBeacon",
            AssistantAvatar.Logo.nebula => "AssistantLogoChorus",
            AssistantAvatar.Logo.zenith => "AssistantLogoJunction",
            _ => "AssistantLogoAtlas"
        };

        public string displayName => logo switch
        {
            AssistantAvatar.Logo.sun => "Sun".localized,
            AssistantAvatar.Logo.moon => "Moon".localized,
            AssistantAvatar.Logo.eclipse => "Eclipse".localized,
            AssistantAvatar.Logo.comet => "Comet".localized,
            AssistantAvatar.Logo.pulsar => "Pulsar".localized,
            AssistantAvatar.Logo.nebula => "Nebula".localized,
            AssistantAvatar.Logo.zenith => "Zenith".localized,
            _ => "Constellation".localized
        };
    }

    public static AssistantAvatar.Logo? from(string rawValue)
    {
        // The cast to nullable makes FirstOrDefault return null on no match instead of sun;
        // matching is case-sensitive, so "Sun" fails.
        return Enum.GetValues<AssistantAvatar.Logo>().Cast<AssistantAvatar.Logo?>().FirstOrDefault(logo => logo!.Value.rawValue == rawValue);
    }
}
