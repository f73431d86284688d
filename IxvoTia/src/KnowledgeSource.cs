/*
 * Turns loosely typed dictionaries into knowledge-source records and derives display text and icon
 * names from them. `from` checks the required keys and lower-cases the type, accepting both
 * camelCase and snake_case keys. For non-website types it digs the URL out of a nested source
 * value. `subtitle` and `iconName` switch on the type, and `fileNameFromURL` turns the URL into a
 * readable file name for the subtitle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Acheron;

namespace IxvoTia;

/// <summary>
/// A knowledge source from a memory group.
/// </summary>
public sealed record KnowledgeSource(
  string memoryTitle,
  string type,
  string? sourceId,
  string? url,
  string? lastChecked,
  string? contentPreview,
  Dictionary<string, object> rawDict
  )
  {

  /// <summary>
  /// Each new instance gets a fresh id, so two records built from the same dictionary still compare
  /// unequal under record equality.
  /// </summary>
  public readonly Guid id = Guid.NewGuid ();

  public string subtitle
    {
    get
      {
      // The default arm only applies to records built directly, since `from` admits just the five
      // listed types.
      return type switch
        {
          "website" =>
            url ?? "Website",
          "file" =>
            fileNameFromURL ?? "File",
          "image" =>
            fileNameFromURL ?? "Image",
          "audio" =>
            fileNameFromURL ?? "Audio",
          "video" =>
            fileNameFromURL ?? "Video",
          _ =>
            type
          };
      }
    }

  public string iconName
    {
    get
      {
      return type switch
        {
          "website" =>
            "globe",
          "file" =>
            "doc.text",
          "image" =>
            "photo",
          "audio" =>
            "waveform",
          "video" =>
            "play.rectangle",
          _ =>
            "doc"
          };
      }
    }

  private string? fileNameFromURL
    {
    get
      {
      // Relative URLs have no AbsolutePath, so their query is stripped by hand instead.
      if (url is null || !Uri.TryCreate (url, UriKind.RelativeOrAbsolute, out var uri))
        return null;

      var path =
        uri.IsAbsoluteUri ? uri.AbsolutePath : url.Split ('?') [0];

      string fileName;
      if (uri.IsAbsoluteUri && path.EndsWith ("/media/sign") &&
        HttpUtility.ParseQueryString (uri.Query) ["path"] is string signedPath)
        fileName = signedPath.Split ('/').Last ();
      else
        fileName = Uri.UnescapeDataString (path.Split ('/').Last ());

      // A trailing slash leaves an empty last segment, which yields null.
      if (fileName.Length == 0 || fileName == "/")
        return null;

      // This second unescape decodes doubly encoded names, e.g. "%2520" becomes "%20" and then a
      // space.
      fileName =
        Uri.UnescapeDataString (fileName);

      // Drops everything up to and including the first marker; "abc-DALTALIA-report.pdf" becomes
      // "report.pdf".
      var markerIndex =
        fileName.IndexOf ("-DALTALIA-", StringComparison.Ordinal);
      if (markerIndex >= 0)
        fileName = fileName.Substring (markerIndex + "-DALTALIA-".Length);

      return fileName;
      }
    }


  public static KnowledgeSource? from (
    Dictionary<string, object> dict
    )
    {
    // A missing title or type, or a title that is not a string, rejects the whole dictionary.
    if ((dict.GetValueOrDefault ("memoryTitle") ??
        dict.GetValueOrDefault ("memory_title")) is not string memoryTitle ||
      AttributesAcheron.@string (dict, "type") is not string typeString)
      return null;

    var type =
      typeString.ToLowerInvariant ();

    // Matching happens after lower-casing, so "Image" is accepted as "image".
    if (!types.Contains (type))
      return null;

    var content =
      AttributesAcheron.@string (dict, "content");

    // The preview keeps at most the first 200 characters, and empty content gives null rather than
    // "".
    var contentPreview =
      content is not null && content.Length > 0
        ? content[..Math.Min (200, content.Length)]
        : null;

    // Only websites keep sourceId and lastChecked; the other types get null for both.
    if (type is "website")
      {
      return new KnowledgeSource (
        memoryTitle: memoryTitle,
        type: type,
        sourceId:
          (dict.GetValueOrDefault ("sourceId") ??
          dict.GetValueOrDefault ("source_id")) as string,
        url:
          AttributesAcheron.@string (dict, "url"),
        lastChecked:
          (dict.GetValueOrDefault ("lastChecked") ??
          dict.GetValueOrDefault ("last_checked")) as string,
        contentPreview: contentPreview,
        rawDict: dict
      );
      }

    var rawSourceValue =
      dict.GetValueOrDefault ("source");

    // The source may be a map, a list (the first map with a string url, else the first map) or a
    // bare string treated as the url.
    var sourceDict =
        rawSourceValue is Dictionary<string, object> map
          ? map
          : rawSourceValue is List<object> list
            ? list.OfType<Dictionary<string, object>> ()
                .FirstOrDefault (map =>
                  map.GetValueOrDefault ("url") is string) ??
              list.OfType<Dictionary<string, object>> ().FirstOrDefault ()
            : rawSourceValue is string sourcePath
              ? new Dictionary<string, object> { ["url"] = sourcePath }
              : null;

    // A url from the source dictionary wins over the top-level one; a non-string value becomes
    // null through `as`.
    return new KnowledgeSource (
        memoryTitle: memoryTitle,
        type: type,
        sourceId: null,
        url:
          ((sourceDict is not null ? sourceDict.GetValueOrDefault ("url") : null) ??
          dict.GetValueOrDefault ("url")) as string,
        lastChecked: null,
        contentPreview: contentPreview,
        rawDict: dict
      );
    }

  private static readonly string[] types =
    new[] { "website", "file", "image", "audio", "video" };
  }
