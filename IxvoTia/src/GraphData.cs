/*
 * Turns memory groups and knowledge sources into a tree of nodes and parent-to-child edges, then
 * gives each node a starting position on concentric rings. build collects slash-separated titles,
 * adds a folder node for every proper prefix, then memory and source nodes for titles not yet
 * taken. byTitle maps each title to its node's index so edges can join a title to the title with
 * its last segment removed. Edges hold indices into the returned node list, so the two lists must
 * stay in step. layoutTree then places nodes radially, splitting angles by leaf weight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using Windows.UI;
using Acheron;

using static Acheron.Localization;

namespace IxvoTia;

/// <summary>
/// one drawn node; everything is fixed at construction except position and velocity, which layout
/// can overwrite
/// </summary>
public class GraphNode {
	public readonly string id;
	public readonly string title;
	public Point position;
	public Point velocity;

	public readonly double radius;
	public readonly Color color;
	public readonly string iconName;

	public readonly bool isFolder;
	/// <summary>
	/// a folder counts every title nested anywhere below it plus the memories of a group titled
	/// exactly like it; a memory node counts its group's memories; a source counts 1
	/// </summary>
	public readonly int memoryCount;
	/// <summary>
	/// null when the source had no URL or its text was not an absolute URI; imageURL is set only
	/// for image sources, fileURL only for file, audio and video
	/// </summary>
	public readonly Uri imageURL, fileURL, sourceURL;
	public readonly bool usesCustomIcon;

	/// first-layer memories
	public readonly IReadOnlyList<string> memories;

	/// type of source, if this is a source
	public readonly string sourceType;

	public GraphNode(string id, string title, double radius, Color color, string iconName, bool isFolder, int memoryCount, Uri imageURL, Uri fileURL, Uri sourceURL, bool usesCustomIcon, IReadOnlyList<string> memories, string sourceType) {
		this.id = id;
		this.title = title;
		this.radius = radius;
		this.color = color;
		this.iconName = iconName;
		this.isFolder = isFolder;
		this.memoryCount = memoryCount;
		this.imageURL = imageURL;
		this.fileURL = fileURL;
		this.sourceURL = sourceURL;
		this.usesCustomIcon = usesCustomIcon;
		this.memories = memories;
		this.sourceType = sourceType;
	}
}

/// <summary>
/// indices into the node list built alongside it, parent first
/// </summary>
public readonly record struct GraphEdge(int from, int to);

public static class GraphDataBuilder {

	/// <summary>
	/// gives null rather than throwing for missing or relative text
	/// </summary>
	static Uri uri(string? text) {
		if (text == null || !Uri.TryCreate(text, UriKind.Absolute, out var uri)) {
			return null!;
		}
		return uri;
	}

	static int compare(string a, string b) {
		return string.Compare(a, b, locale, CompareOptions.IgnoreCase);
	}

	public static (List<GraphNode> nodes, List<GraphEdge> edges) build(IReadOnlyList<MemoryGroup> groups, IReadOnlyList<KnowledgeSource> sources) {
		var nodes = new List<GraphNode>();
		var edges = new List<GraphEdge>();

		// unique memory titles only

		var byTitle = new Dictionary<string, int>();
		// groups with no memories add no title, though one can still add to a same-named folder's
		// count
		var titles = new HashSet<string>();
		foreach (var group in groups.Where(group => group.memories.Count > 0)) {
			titles.Add(group.memoryTitle);
		}
		foreach (var source in sources) {
			titles.Add(source.memoryTitle);
		}

		// synthesize folder nodes

		var keys = new HashSet<string>(); // distinct prefixes
		// only proper prefixes become folder keys: "a/b/c" yields "a" and "a/b", not "a/b/c"
		foreach (var title in titles) {
			var parts = title.Split('/');
			for (var depth = 1; depth < parts.Length; depth++) {
				keys.Add(string.Join("/", parts[..depth]));
			}
		}

		foreach (var path in keys.Order(StringComparer.Ordinal)) {
			// counts all descendants, so with titles "a/b" and "a/c/d", folder "a" counts 2 and
			// "a/c" counts 1
			var count = titles.Count(title => title.StartsWith(path + "/", StringComparison.Ordinal));
			var memoriesCount = groups.FirstOrDefault(group => group.memoryTitle == path)?.memories.Count ?? 0;
			byTitle[path] = nodes.Count;
			nodes.Add(new(
				id: path,
				title: path.Split('/').Last(),
				radius: 20d.s(),
				color: ColorMitra.mitraPlum,
				iconName: "Folder",
				isFolder: true,
				memoryCount: count + memoriesCount,
				imageURL: null!,
				fileURL: null!,
				sourceURL: null!,
				usesCustomIcon: true,
				memories: Array.Empty<string>(),
				sourceType: null!
			));
		}

		foreach (var group in groups.Where(group => group.memories.Count > 0)) {
			// a title already taken by a folder or an earlier group keeps that first node
			if (byTitle.ContainsKey(group.memoryTitle)) {
				continue;
			}
			byTitle[group.memoryTitle] = nodes.Count;
			nodes.Add(new(
				id: group.memoryTitle,
				title: group.memoryTitle.Split('/').Last(),
				radius: 20d.s(),
				color: ColorMitra.mitraAccent,
				iconName: "pwMemories",
				isFolder: false,
				memoryCount: group.memories.Count,
				imageURL: null!,
				fileURL: null!,
				sourceURL: null!,
				usesCustomIcon: true,
				memories: group.memories,
				sourceType: null!
			));
		}

		foreach (var source in sources) {
			if (!byTitle.ContainsKey(source.memoryTitle)) {
				// file nodes show the subtitle, others the last path segment
				var label = source.type == "file" ? source.subtitle : source.memoryTitle.Split('/').Last();
				var (icon, color) = source.type switch {
					"website" => ("Globe", ColorMitra.mitraPeach),
					"file" => ("Paperclip", ColorMitra.mitraPlum),
					"image" => ("Photo", ColorMitra.mitraLavender),
					"audio" => ("Waveform", ColorMitra.mitraAccent),
					"video" => ("Play", ColorMitra.mitraLavender),
					_ => ("Paperclip", ColorMitra.mitraPlum),
				};
				var iconable = source.type == "file" || source.type == "audio" || source.type == "video";
				byTitle[source.memoryTitle] = nodes.Count;
				nodes.Add(new(
					id: source.memoryTitle,
					title: label,
					radius: 20d.s(),
					color: color,
					iconName: icon,
					isFolder: false,
					memoryCount: 1,
					imageURL: source.type == "image" ? uri(source.url) : null!,
					fileURL: iconable ? uri(source.url) : null!,
					sourceURL: uri(source.url),
					usesCustomIcon: true,
					memories: Array.Empty<string>(),
					sourceType: source.type
				));
			}
		}

		foreach (var kvp in byTitle) {
			var (title, index) = kvp;

			var parts = title.Split('/');
			// every proper prefix is a folder, so each title containing a slash finds its parent;
			// top-level titles become roots
			if (parts.Length > 1 && byTitle.TryGetValue(string.Join("/", parts[..^1]), out var parent)) {
				edges.Add(new(parent, index));
			}
		}

		layoutTree(nodes, edges);
		return (nodes, edges);
	}

	/// lays out nodes as a tree: roots at center, children fanning out
	static void layoutTree(List<GraphNode> nodes, List<GraphEdge> edges) {
		var count = nodes.Count;
		if (count == 0) {
			return;
		}
		// maps a parent index to its child indices; any node never seen as a child is a root
		var children = new Dictionary<int, List<int>>();
		var hasParent = new HashSet<int>();
		foreach (var edge in edges) {
			if (!children.TryGetValue(edge.from, out var list)) {
				children[edge.from] = list = new();
			}
			list.Add(edge.to);
			hasParent.Add(edge.to);
		}
		foreach (var list in children.Values) {
			list.Sort((a, b) => compare(nodes[a].title, nodes[b].title));
		}
		var roots = Enumerable.Range(0, count).Where(index => !hasParent.Contains(index)).ToList();
		roots.Sort((a, b) => compare(nodes[a].title, nodes[b].title));
		if (roots.Count == 0) {
			return;
		}

		// keep nodes 80.s() apart along the widest ring

		var gap = 80d.s();
		var minimumRing = 130d.s();
		// total weight on the first ring, where a leaf at depth d weighs 1/d
		var demand = roots.Count == 1
			? Sub(roots[0]).Sum(kid => Weight(kid, 1))
			: roots.Sum(root => Weight(root, 1));
		// sizes the ring so its circumference fits demand gaps: demand 20 gives 20·gap/2π ≈ 3.18
		// gaps, unless that is below minimumRing
		var ring = Math.Max(minimumRing, demand > 0 ? gap * demand / (2 * Math.PI) : minimumRing);

		// the deepest node lies within this radius, so centring at (radius, radius) keeps every
		// position non-negative
		var radius = (Math.Max(roots.Max(Depth), 1) + 2) * ring;
		var center = new Point(radius, radius);

		const double full = 2 * Math.PI;
		// -π/2 puts the first slice above the center, at smaller Y
		var start = -Math.PI / 2;

		// a single root sits in the middle, its children fan out all around it.
		// several roots instead slice the whole circle between them

		if (roots.Count == 1) {
			nodes[roots[0]].position = center;

			var kids = Sub(roots[0]);
			if (kids.Count == 0) {
				return;
			}
			var kidWeight = kids.Sum(kid => Weight(kid, 1));
			var step = start;
			foreach (var kid in kids) {
				// slices are proportional to weight, so they sum to the full circle
				var sweep = full * Weight(kid, 1) / kidWeight;
				At(kid, step, sweep, 1);
				step += sweep;
			}
		} else {
			var step = start;
			foreach (var root in roots) {
				var sweep = full * Weight(root, 1) / demand;
				At(root, step, sweep, 1);
				step += sweep;
			}
		}

		// places a node mid-slice on ring depth, then splits that slice among its children by
		// weight, one ring further out
		void At(int index, double from, double sweep, double depth) {
			var angle = from + sweep / 2;
			var r = depth * ring;
			nodes[index].position = new(center.X + r * Math.Cos(angle), center.Y + r * Math.Sin(angle));

			// kids sit on the next ring, each starting where the previous one ended

			var kids = Sub(index);
			if (kids.Count == 0) {
				return;
			}
			var kidWeight = kids.Sum(kid => Weight(kid, depth + 1));
			var kidFrom = from;
			foreach (var kid in kids) {
				var kidSweep = sweep * Weight(kid, depth + 1) / kidWeight;
				At(kid, kidFrom, kidSweep, depth + 1);
				kidFrom += kidSweep;
			}
		}

		List<int> Sub(int index) => children.GetValueOrDefault(index) ?? new();

		// edges on the longest downward path; 0 for a leaf
		int Depth(int index) => Sub(index).Count == 0 ? 0 : 1 + Sub(index).Max(Depth);

		// a child with two leaves under it weighs 1/2 + 1/2 = 1, the same as a lone leaf beside it
		double Weight(int index, double depth) => Sub(index).Count == 0 ? 1 / depth : Sub(index).Sum(kid => Weight(kid, depth + 1));
	}
}
