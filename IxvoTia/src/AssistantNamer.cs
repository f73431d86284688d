using System.Globalization;

namespace IxvoTia;

/// A human first name for a new assistant, common in the person's language and region.
/// Names already taken by one of this person's mitras are avoided where they can be.
public static class AssistantNamer
{
    /// A name picked right away, from a list, no work involved.
    public static string immediate()
    {
        // Lower-invariant comparison so "Emma" and "emma " (after trim) count as the same name; a
        // name taken by an archived assistant is avoided too.
        var taken = takenNames().Select(name => name.ToLowerInvariant()).ToHashSet();
        // pool is rebuilt on each read, so a change of language or region between calls takes
        // effect on the next pick.
        var candidates = pool.Where(name => !taken.Contains(name.ToLowerInvariant())).ToList();
        // When every name in the pool is taken, a repeat is allowed rather than failing; pool is
        // never empty, so random always has a name to pick.
        return random(candidates.Count > 0 ? candidates : pool);
    }

    /// A name for a new assistant, handed to the completion; the same pick as immediate().
    public static void generate(Action<string> completion) => completion(immediate());

    public enum Gender { female, male }

    /// The grammatical gender of a name, for languages where an assistant's own words may
    /// agree with their name. Answers female for every name.
    public static void gender(string name, Action<Gender> completion)
    {
        // The completion is called synchronously, before gender returns.
        completion(Gender.female);
    }

    /// <summary>
    /// Blank and whitespace-only names are dropped so they never match anything in the pool.
    /// </summary>
    private static List<string> takenNames() => Observers.assistants.assistants
        .Concat(Observers.assistants.archivedAssistants)
        .Select(assistant => assistant.name.Trim())
        .Where(name => name.Length > 0)
        .ToList();

    /// <summary>
    /// Random.Shared is usable from any thread; Next(count) returns 0 to count - 1, so an empty
    /// list would throw.
    /// </summary>
    private static string random(List<string> names) => names[Random.Shared.Next(names.Count)];

    /// Names common in each language, so an assistant's name hints at the language it speaks;
    /// a mixed set usable anywhere for the rest.
    private static List<string> pool
    {
        get
        {
            string country;
            // CurrentRegion can throw ArgumentException for a region that .NET does not recognise;
            // an empty country then matches no region case and falls through to the general sets.
            try { country = RegionInfo.CurrentRegion.TwoLetterISORegionName; }
            catch (ArgumentException) { country = ""; }
            // Only the part before the first hyphen is matched, so "pt-BR" and "pt" both reach the
            // Portuguese cases; case order matters because the guarded "pt" must come before the
            // plain one.
            return Acheron.Localization.language.Split('-')[0] switch
            {
                "it" => ["Chiara", "Giulia", "Alessia", "Francesca", "Giorgia"],
                "es" => ["Lucía", "Valentina", "Camila", "Elena", "Martina"],
                "fr" => ["Léa", "Camille", "Chloé", "Manon", "Inès"],
                "de" => ["Lena", "Emma", "Mia", "Hannah", "Sophie"],
                "nl" => ["Tess", "Saar", "Lotte", "Fleur", "Emma"],
                // Portuguese outside Portugal gets the Brazilian set.
                "pt" when country != "PT" => ["Mariana", "Beatriz", "Larissa", "Ana", "Júlia"],
                "pt" => ["Inês", "Beatriz", "Matilde", "Leonor", "Ana"],
                "sv" => ["Elsa", "Astrid", "Freja", "Maja", "Linnea"],
                "da" => ["Freja", "Ida", "Emma", "Alma", "Nora"],
                "nb" => ["Nora", "Emma", "Sofie", "Ingrid", "Lea"],
                "fi" => ["Aino", "Eevi", "Helmi", "Venla", "Emilia"],
                "pl" => ["Zofia", "Lena", "Maja", "Julia", "Hanna"],
                "cs" => ["Eliška", "Tereza", "Anna", "Karolína", "Natálie"],
                "sk" => ["Ema", "Sofia", "Nina", "Viktória", "Natália"],
                "hu" => ["Hanna", "Zoé", "Anna", "Lili", "Léna"],
                "ro" => ["Elena", "Maria", "Ioana", "Andreea", "Sofia"],
                "ru" => ["Anna", "Maria", "Daria", "Alina", "Sofia"],
                "uk" => ["Anna", "Sofia", "Maria", "Daryna", "Olena"],
                "tr" => ["Elif", "Zeynep", "Defne", "Eylül", "Ayşe"],
                "ar" => ["Layla", "Nora", "Amira", "Sara", "Yasmin"],
                "he" => ["Noa", "Yael", "Tamar", "Maya", "Shira"],
                "ja" => ["Yui", "Hana", "Sakura", "Aoi", "Mei"],
                "ko" => ["Minji", "Jiwoo", "Haeun", "Seoyeon", "Sumin"],
                "zh" => ["Meilin", "Yiling", "Xia", "Jing", "Hui"],
                "th" => ["Narin", "Mali", "Pim", "Anong", "Kamon"],
                "vi" => ["Linh", "Mai", "Anh", "Huong", "Trang"],
                "id" => ["Putri", "Sari", "Aisha", "Maya", "Intan"],
                "ms" => ["Aisha", "Siti", "Nur", "Maya", "Intan"],
                "el" => ["Eleni", "Maria", "Sofia", "Anastasia", "Katerina"],
                "ca" => ["Laia", "Júlia", "Martina", "Aina", "Paula"],
                "hr" => ["Ana", "Petra", "Mia", "Iva", "Lucija"],
                "sl" => ["Ana", "Eva", "Lara", "Nika", "Sara"],
                "pa" or "hi" or "ta" or "te" or "kn" or "ml" or "mr" or "bn" or "gu" or "or" =>
                    ["Ananya", "Diya", "Aisha", "Priya", "Isha"],
                "ur" => ["Aisha", "Fatima", "Zara", "Maryam", "Sara"],
                "en" when country is "GB" or "IE" => ["Isla", "Freya", "Poppy", "Florence", "Imogen"],
                "en" when country is "AU" or "NZ" => ["Isla", "Matilda", "Chloe", "Evie", "Harper"],
                _ => ["Sofia", "Emma", "Maya", "Chloe", "Layla", "Nora", "Isla", "Zara", "Lena", "Amara"]
            };
        }
    }
}
