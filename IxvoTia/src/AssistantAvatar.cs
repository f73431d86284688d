/*
 * Turns an assistant avatar id into a round image. Ids like "logo:name:color", older "character"
 * ids and legacy names become a colored disc with a sigil. Ids starting with "http" become a
 * downloaded picture clipped to a circle, and anything else falls back to the default selection.
 * Rendered images are cached in logoMemory under keys that include size and Screen.rasterScale,
 * while decoded downloads sit in memory keyed by URL. A URL not yet loaded draws a letter monogram
 * and starts fetch, which reads the disk cache or downloads, then stores the image on the main
 * queue and posts avatarDidLoad, so a later image call finds it.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

public static class AssistantAvatar
{
    public enum LogoColor
    {
        clay,
        parchment,
        plum,
        mauve,
        smoke,
        black,
        sand,
        cream
    }

    public enum Logo
    {
        sun,
        moon,
        eclipse,
        comet,
        pulsar,
        nebula,
        zenith,
        constellation
    }

    /// <summary>
    /// Fallback for image when an id is neither a parsable selection nor a URL, and the result for
    /// a bare "daltalia" id.
    /// </summary>
    public static readonly Selection defaultSelection = new(Logo.sun, LogoColor.clay);

    public static readonly string defaultId = defaultSelection.id;

    /// <summary>
    /// Posted by landed with the loaded URL under the "url" key.
    /// </summary>
    public const string avatarDidLoad = "assistantAvatarDidLoad";

    /// <summary>
    /// Old logo names mapped onto current logos; several names share one target, e.g. "loom",
    /// "meridian", "veil", "spire" and "arrow" all become moon.
    /// </summary>
    private static readonly Dictionary<string, Logo> legacyLogos = new()
    {
        ["daltalia"] = Logo.sun,
        ["loom"] = Logo.moon,
        ["link"] = Logo.eclipse,
        ["portal"] = Logo.comet,
        ["drape"] = Logo.pulsar,
        ["shell"] = Logo.nebula,
        ["knot"] = Logo.zenith,
        ["wave"] = Logo.constellation,
        ["meridian"] = Logo.moon,
        ["orbit"] = Logo.eclipse,
        ["aperture"] = Logo.comet,
        ["beacon"] = Logo.pulsar,
        ["chorus"] = Logo.nebula,
        ["junction"] = Logo.zenith,
        ["atlas"] = Logo.constellation,
        ["veil"] = Logo.moon,
        ["loop"] = Logo.eclipse,
        ["clasp"] = Logo.comet,
        ["fold"] = Logo.pulsar,
        ["muse"] = Logo.nebula,
        ["frame"] = Logo.zenith,
        ["flux"] = Logo.constellation,
        ["spire"] = Logo.moon,
        ["gate"] = Logo.comet,
        ["wing"] = Logo.pulsar,
        ["oracle"] = Logo.nebula,
        ["rift"] = Logo.zenith,
        ["crown"] = Logo.constellation,
        ["vista"] = Logo.comet,
        ["tempo"] = Logo.eclipse,
        ["zephyr"] = Logo.zenith,
        ["jubilee"] = Logo.nebula,
        ["halo"] = Logo.sun,
        ["arrow"] = Logo.moon,
        ["pillar"] = Logo.comet,
        ["gem"] = Logo.constellation,
        ["crescent"] = Logo.eclipse,
        ["lens"] = Logo.comet,
        ["bloom"] = Logo.nebula
    };

    /// <summary>
    /// Finished renders for logos, custom images and monograms, keyed by kind, size and raster
    /// scale; cleared whole by remember and removeCustom.
    /// </summary>
    private static readonly Dictionary<string, Image> logoMemory = [];

    /// <summary>
    /// Decoded downloads keyed by URL at their own size; filled only by landed and circled per
    /// requested size on use.
    /// </summary>
    private static readonly Dictionary<string, Image> memory = [];

    /// <summary>
    /// URLs with a fetch running; an entry is removed on success, decode failure, exception or
    /// removeCustom.
    /// </summary>
    private static readonly HashSet<string> inFlight = [];

    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(20) };

    public sealed record Selection(Logo logo, LogoColor logoColor)
    {
        /// <summary>
        /// For example Selection(sun, clay).id is "logo:sun:clay", which selection parses back into
        /// the same record.
        /// </summary>
        public string id => $"logo:{logo.rawValue}:{logoColor.rawValue}";
    }

    public static Selection? selection(string id)
    {
        // Ids have the form "prefix:name:color", e.g. "logo:sun:clay"; anything not split into
        // exactly three parts is handled only by the bare "daltalia" case below.
        string[] components = id.Split(':');
        if (components.Length == 3)
        {
            string prefix = components[0];
            string name = components[1];
            string color = components[2];
            // "oxblood" is accepted as an older color name and read as black, so
            // "logo:loom:oxblood" resolves to moon on black.
            LogoColor? logoColor = LogoColorAssistantAvatar.from(color) ?? (color == "oxblood" ? LogoColor.black : default(LogoColor?));
            Logo? logo = null;
            if (prefix == "logo")
            {
                // Current names win over legacy ones: "logo:sun:clay" resolves directly, while
                // "logo:halo:plum" goes through legacyLogos to sun.
                logo = LogoAssistantAvatar.from(name) ?? (legacyLogos.TryGetValue(name, out Logo legacyName) ? legacyName : default(Logo?));
            }
            else if (prefix == "character" && legacyLogos.TryGetValue(name, out Logo legacyLogo))
            {
                // "character" ids resolve only through legacyLogos, so "character:sun:clay" fails
                // because "sun" is not a key there.
                logo = legacyLogo;
            }
            // Both parts must resolve; a valid logo with an unknown color drops the whole id.
            if (logo is Logo resolvedLogo && logoColor is LogoColor resolvedColor)
            {
                return new(resolvedLogo, resolvedColor);
            }
        }
        // A bare "daltalia" id maps to the default; any other unparsable id returns null.
        return id == "daltalia" ? defaultSelection : null;
    }

    public static Image? image(string id, string name, double size)
    {
        // Order matters: a parsable selection first, then "http" URLs, else the default logo, so
        // the shown branches always return an image for any id.
        return selection(id) is Selection logoSelection ? logo(logoSelection, size) : isCustom(id) ? custom(id, name, size) : logo(defaultSelection, size);
    }

    public static Image? pickerImage(string id, string name, double size)
    {
        return image(id, name, size);
    }

    public static bool isCustom(string id)
    {
        // Ordinal, case-sensitive prefix test; "https" URLs match as well.
        return id.StartsWith("http", StringComparison.Ordinal);
    }
    
    private static Image logo(Selection selection, double size)
    {
        // The key includes the raster scale so a change of display scale renders afresh instead of
        // reusing a blurry bitmap.
        string rendered = $"{selection.id}:{size}:{Screen.rasterScale}";
        if (logoMemory.GetValueOrDefault(rendered) is Image renderedImage)
        {
            return renderedImage;
        }
        // With the asset missing, a monogram of the localized logo name stands in, cached under
        // its monogram key rather than this one.
        if (Image.named(selection.logo.assetName) is not Image source)
        {
            return monogram(selection.logo.displayName, size);
        }
        return remember(ImageRenderer.render(new Size(size, size), context =>
        {
            // The disc is inset 3.5% on each side; at size 40 it starts at 1.4 with diameter 37.2.
            context.fillEllipse(new Rect(size * 0.035, size * 0.035, size * 0.93, size * 0.93), selection.logoColor.color);
            // Sun at size 40 gives a 20.8 mark, drawn at offset (40 - 20.8) / 2 = 9.6 so it stays
            // centered.
            double markSize = size * sigilMarkScale(selection.logo);
            context.draw(source, new Rect((size - markSize) / 2, (size - markSize) / 2, markSize, markSize), selection.logoColor.inkColor);
        }), rendered);
    }

    // Per-logo fill scale: the sigils' artwork edges sit in a narrow radius band but the
    // bounding boxes disagree, so each sigil is sized to land on one steady inset.
    public static double sigilMarkScale(Logo logo)
    {
        // constellation takes the default 0.52.
        return logo switch
        {
            Logo.sun => 0.52,
            Logo.moon => 0.56,
            Logo.eclipse => 0.56,
            Logo.comet => 0.52,
            Logo.pulsar => 0.50,
            Logo.nebula => 0.54,
            Logo.zenith => 0.50,
            _ => 0.52
        };
    }

    private static Image custom(string urlString, string name, double size)
    {
        // The "custom:" prefix keeps URL renders apart from logo keys in the shared cache.
        string rendered = $"custom:{urlString}:{size}:{Screen.rasterScale}";
        if (logoMemory.GetValueOrDefault(rendered) is Image renderedImage)
        {
            return renderedImage;
        }
        if (memory.GetValueOrDefault(urlString) is Image data)
        {
            return remember(circled(data, size), rendered);
        }
        // fetch returns at once; the monogram shows until avatarDidLoad fires and image is called
        // again.
        fetch(urlString);
        return monogram(name, size);
    }

    private static Image remember(Image image, string key)
    {
        // A plain size bound: at 513 entries the next insert clears everything first.
        if (logoMemory.Count > 512)
        {
            logoMemory.Clear();
        }
        logoMemory[key] = image;
        return image;
    }

    // Persistent store under the app's directory, keyed by a hash of the URL,
    // so an avatar is downloaded once.
    private static string cachePath(string urlString)
    {
        // Lowercase hex SHA-256 of the UTF-8 URL, always 64 characters, whatever characters the
        // URL holds.
        string digest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(urlString)));
        return Path.Combine(Acheron.AcheronApp.directory, "AssistantAvatarCache", digest + ".png");
    }

    private static void fetch(string urlString)
    {
        // HashSet.Add returns false when the URL is already pending, so repeated calls start one
        // fetch.
        if (!inFlight.Add(urlString))
        {
            return;
        }
        string path = cachePath(urlString);
        // Checked off the calling thread: File.Exists is a synchronous stat.
        _ = Task.Run(async () =>
        {
            // Disk first, then the network, which needs a fresh signed URL.
            byte[]? cached = File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
            // A cached file that fails to decode falls through to a fresh download.
            if (cached is not null && await Image.decode(cached) is Image fromDisk)
            {
                DispatchQueue.main.async(() => landed(urlString, fromDisk));
                return;
            }
            // Every result is handed back through DispatchQueue.main, so memory and inFlight
            // change from pool threads only there.
            Attachment.resolveURL(urlString, signed =>
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        byte[] bytes = await client.GetByteArrayAsync(signed);
                        // Undecodable bytes are never written to disk, and clearing inFlight lets
                        // a later request retry.
                        if (await Image.decode(bytes) is not Image downloaded)
                        {
                            DispatchQueue.main.async(() => inFlight.Remove(urlString));
                            return;
                        }
                        // Bytes are saved only after they decode, so the disk cache holds only
                        // readable images.
                        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                        await File.WriteAllBytesAsync(path, bytes);
                        DispatchQueue.main.async(() => landed(urlString, downloaded));
                    }
                    catch (Exception)
                    {
                        // Any failure, a timeout included, only clears inFlight; no notification
                        // fires and the monogram stays until a retry.
                        DispatchQueue.main.async(() => inFlight.Remove(urlString));
                    }
                });
            });
        });
    }

    private static void landed(string urlString, Image image)
    {
        inFlight.Remove(urlString);
        memory[urlString] = image;
        // Listeners get the URL so they can redraw only avatars that use it.
        NotificationCenter.post(avatarDidLoad, new Dictionary<string, object> { ["url"] = urlString });
    }

    public static void removeCustom(string urlString)
    {
        memory.Remove(urlString);
        inFlight.Remove(urlString);
        // Renders of this URL may exist at any size and scale, so the whole render cache goes,
        // logos and monograms included.
        logoMemory.Clear();
        try
        {
            // File.Delete does not throw for a missing file; an IOException, e.g. a file in use,
            // is ignored.
            File.Delete(cachePath(urlString));
        }
        catch (IOException)
        {
        }
    }

    // Center-crops to a square so any picked image draws as the expected circle.
    public static Image squared(Image image, double side = 512)
    {
        double cropSide = Math.Min(image.size.Width, image.size.Height);
        // Scales the shorter side to side; Max(..., 1) guards a zero-sized image. An 800x600 image
        // at 512 gives fit 0.853 and draws 682.7x512 at x = -85.3, cropping both sides.
        double fit = side / Math.Max(cropSide, 1);
        double drawWidth = image.size.Width * fit;
        double drawHeight = image.size.Height * fit;
        return Acheron.ImageRenderer.render(new Size(side, side), context =>
        {
            context.draw(image,
                new Rect(
                    (side - drawWidth) / 2,
                    (side - drawHeight) / 2,
                    drawWidth, drawHeight), 1);
        });
    }

    private static Image circled(Image image, double size)
    {
        return Acheron.ImageRenderer.render(new Size(size, size), context =>
        {
            Rect rect = new(0, 0, size, size);
            // Radius size / 2 makes the clip a full circle; a non-square image is stretched to the
            // square before clipping.
            context.clip(rect, size / 2, () => context.draw(image, rect, 1));
        });
    }


    private static Image monogram(string name, double size)
    {
        string trimmed = name.Trim();
        // Blank or whitespace names show "?"; the first character is upper-cased with the app
        // locale.
        string letter = (trimmed.Length > 0 ? trimmed[..1] : "?").ToUpper(Localization.locale);
        string rendered = $"monogram:{letter}:{size}:{Screen.rasterScale}";
        if (logoMemory.GetValueOrDefault(rendered) is Image renderedImage)
        {
            return renderedImage;
        }
        // The letter's font is 42% of the avatar size.
        Pen pen = new(FontDaltalia.medium(size * 0.42), ColorAcheron.white);

        return remember(ImageRenderer.render(new Size(size, size), context =>
        {
            context.fillEllipse(new Rect(0, 0, size, size), ColorAcheron.rgb(0x7A7A7A));
            double height = pen.size(letter).Height;
            // Centered vertically from the measured text height over the grey disc.
            context.draw(letter, new Rect(0, (size - height) / 2, size, height), pen);
        }), rendered);
    }

}
