/*
 * Holds a backend memory group whose title is a slash-separated path, split into a leaf name and a
 * folder path. `decodeArray` builds these groups from a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// <summary>
/// A memory group from the backend.
/// </summary>
public sealed record MemoryGroup(
  string id,
  string memoryTitle,
  IReadOnlyList<string> memories,
  string updatedAt = null
)
  {

  public string leafTitle
    {
    get
      {
      var parts =
        memoryTitle.Split ('/');
      return parts [parts.Length - 1];
      }
    }

  public string folderPath
    {
    get
      {
      var parts =
        memoryTitle.Split ('/');
      // "a/b/c" gives folder "a/b" and leaf "c", while "c" alone gives folder "".
      if (parts.Length <= 1)
        return "";
      return string.Join ("/", parts [..^1]);
      }
    }

  public Date? updatedDate =>
    updatedAt is not null ? Date.fromISOFormatted (updatedAt) : null;

  /// <summary>
  /// Parse an array of memory groups from JSON.
  /// </summary>
  public static List<MemoryGroup>? decodeArray (string json)
    {
    // Decoding is all-or-nothing: any malformed element makes the whole call return null instead
    // of a partial list.
    if (JSON.parse (json) is not List<object> arrayRaw)
      return null;

    var result =
      new List<MemoryGroup> ();

    foreach (var element in arrayRaw)
      {
      if (element is not Dictionary<string, object> dict)
        return null;

      var memoryTitle =
        AttributesAcheron.@string (dict, "memoryTitle");
      if (memoryTitle is null)
        return null;

      var memoriesRaw =
        AttributesAcheron.list (dict, nameof (memories));
      // Every memory must be a string; an empty list passes.
      if (memoriesRaw is null || !memoriesRaw.All (memory => memory is string))
        return null;

      // id and updatedAt may be null when their keys are missing.
      result.Add (new MemoryGroup (
        id: AttributesAcheron.@string (dict, nameof (id)),
        memoryTitle: memoryTitle,
        memories: memoriesRaw.Cast<string> ().ToList (),
        updatedAt: AttributesAcheron.@string (dict, nameof (updatedAt))
      ));
      }

    return result;
    }
  }
