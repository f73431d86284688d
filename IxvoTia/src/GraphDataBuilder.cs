/*
 * Turns memory groups and knowledge sources into graph nodes and parent-to-child edges keyed by
 * slash-separated titles, then gives every node a position on a radial tree. build first adds a
 * folder node for every proper prefix of a title, then one node per non-empty group and per source
 * whose title has no node yet, recording each title's list index. Edges join each title to the
 * title minus its last segment. layoutTree then writes positions into the node objects in place.
 */
using System.Globalization;
using Acheron;
using Windows.Foundation;

namespace IxvoTia;

public static class GraphDataBuilder
{
	/// <summary>
	/// Null or non-absolute text gives null rather than an exception, so the node's link stays
	/// empty.
	/// </summary>
	static Uri? uri(string? text) =>
		text is not null && Uri.TryCreate(text, UriKind.Absolute, out var value) ? value : null;

	/// <summary>
	/// Case-insensitive, culture-aware order under Localization.locale; it sorts siblings and roots
	/// so the layout follows title order.
	/// </summary>
	static int compare(
		string? a,
		string? b) =>
		string.Compare(a, b, Localization.locale, CompareOptions.IgnoreCase);

	public static (List<GraphNode> nodes, List<GraphEdge> edges) build(
		IReadOnlyList<MemoryGroup> groups,
		IReadOnlyList<KnowledgeSource> sources)
	{
		var nodes = new List<GraphNode>();
		var edges = new List<GraphEdge>();
		var indexes = new Dictionary<string, int>();

		// Construimos la estructura: una carpeta por cada prefijo, con sus memorias
		// como nodos hijos. Los nodos se dejan en el origen; la disposición la hace
		// layoutTree al final.

		var memoryTitles =
			groups
				.Where(group => group.memories.Count > 0)
				.Select(group => group.memoryTitle)
				.Concat(sources.Select(source => source.memoryTitle))
				.ToHashSet();

		// Every proper prefix of each title: "a/b/c" yields "a" and "a/b" but not itself, and a
		// title without a slash adds nothing.
		var paths =
			new HashSet<string>(memoryTitles
				.SelectMany(box => box.Split('/')[..^1]
					.Select((_, index) => string.Join("/", box.Split('/')[..(index + 1)])))
				.ToHashSet());

		// Ordinal order puts "a" before "a/b", so a folder always gets a lower index than its
		// subfolders.
		foreach (var path in paths.Order(StringComparer.Ordinal))
		{
			// Counts titles at any depth below the folder; ownCount then adds a group whose title
			// equals the folder path, because the next loop skips that group.
			var memberCount =
				memoryTitles
					.Count(title => title.StartsWith(path + "/", StringComparison.Ordinal));

			var ownCount =
				groups
					.FirstOrDefault(group => group.memoryTitle == path)
					?.memories.Count ?? 0;

			indexes[path] = nodes.Count;

			nodes.Add(new GraphNode (
				id: path,
				title: path.Split('/').Last(),
				radius: 20.0.s(),
				color: ColorMitra.mitraPlum,
				iconName: "Folder",
				isFolder: true,
				memoryCount: memberCount + ownCount,
				imageURL: null,
				fileURL: null,
				sourceURL: null,
				usesCustomIcon: true,
				memories: [],
				sourceType: null
				));
		}

		foreach (var group in groups.Where(group => group.memories.Count > 0))
		{
			// A group whose title is already a folder, or a repeated group title, gets no node of
			// its own.
			if (indexes.ContainsKey(group.memoryTitle))
				continue;

			indexes[group.memoryTitle] = nodes.Count;

			nodes.Add(new GraphNode (
				id: group.memoryTitle,
				title: group.memoryTitle.Split('/').Last(),
				radius: 20.0.s(),
				color: ColorMitra.mitraAccent,
				iconName: "pwMemories",
				isFolder: false,
				memoryCount: group.memories.Count,
				imageURL: null,
				fileURL: null,
				sourceURL: null,
				usesCustomIcon: true,
				memories: group.memories,
				sourceType: null
			));
		}

		foreach (var source in sources)
		{
			// A source sharing a title with a folder, a group or an earlier source is dropped.
			if (indexes.ContainsKey(source.memoryTitle))
				continue;

			var title =
				source.type == "file" ? source.subtitle : source.memoryTitle.Split('/').Last();

			var (iconName, color) =
				source.type switch
				{
					"website" => ("Globe", ColorMitra.mitraPeach),
					"file" => ("Paperclip", ColorMitra.mitraPlum),
					"image" => ("Photo", ColorMitra.mitraLavender),
					"audio" => ("Waveform", ColorMitra.mitraAccent),
					"video" => ("Play", ColorMitra.mitraLavender),
					_ => ("Paperclip", ColorMitra.mitraPlum)
				};

			// The url becomes fileURL for file, audio and video, imageURL for image, and sourceURL
			// for every type.
			var hasFile = source.type is "file" or "audio" or "video";

			indexes[source.memoryTitle] = nodes.Count;

			nodes.Add(new GraphNode(
				id: source.memoryTitle,
				title: title,
				radius: 20.0.s(),
				color: color,
				iconName: iconName,
				isFolder: false,
				memoryCount: 1,
				imageURL: source.type == "image" ? uri(source.url) : null,
				fileURL: hasFile ? uri(source.url) : null,
				sourceURL: uri(source.url),
				usesCustomIcon: true,
				memories: [],
				sourceType: source.type
			));
		}

		// "a/b/c" is linked from "a/b"; since every prefix is a folder node, every title with a
		// slash finds its parent.
		foreach (var (path, index) in indexes)
		{
			var segments = path.Split('/');
			if (segments.Length <= 1)
				continue;

			var parentPath = string.Join("/", segments[..^1]);
			if (indexes.TryGetValue(parentPath, out var parent))
				edges.Add(new GraphEdge (parent, index));
		}

		layoutTree(nodes, edges);

		return (nodes, edges);
	}

	/// <summary>
	/// Disposición radial tipo árbol: cada padre reparte su franja angular
	/// (ángulo proporcional a la suma de los pesos de sus
	/// descendientes, profundidad incluida) entre sus hijos, de raíz a hoja,
	/// anillo a anillo. Cuando hay varios árboles (p.ej. múltiples raíces),
	/// cada uno ocupa un sector angular proporcional a su peso.
	/// </summary>
	static void layoutTree(
		List<GraphNode> nodes,
		List<GraphEdge> edges)
	{
		var count = nodes.Count;
		if (count == 0)
			return;

		var children = new Dictionary<int, List<int>>();
		var hasParent = new HashSet<int>();

		foreach (var (p, c) in edges)
		{
			if (!children.TryGetValue(p, out var list))
				children[p] = list = [];

			list.Add(c);
			hasParent.Add(c);
		}

		foreach (var list in children.Values)
			list.Sort((a, b) => compare(nodes[a].title, nodes[b].title));

		// Roots are nodes that are not the child in any edge.
		var roots =
			Enumerable.Range(0, count)
				.Where(index => !hasParent.Contains(index))
				.ToList();

		roots.Sort((a, b) => compare(nodes[a].title, nodes[b].title));

		if (roots.Count == 0)
			return;

		List<int> kidsOf(int index) =>
			children.GetValueOrDefault(index) ?? [];

		int maxDepth(int index) =>
			kidsOf(index).Count == 0
				? 0
				: 1 + kidsOf(index).Max(maxDepth);

		// A leaf weighs 1/depth, so deeper leaves claim less angle; an inner node weighs the sum
		// over its children. A depth-1 folder with two leaves weighs 0.5 + 0.5 = 1.0.
		double weight(
			int index,
			double depth) =>
				kidsOf(index).Count != 0
					? kidsOf(index).Sum(kid => weight(kid, depth + 1.0))
					: 1.0 / depth;

		var perRing = 80.0.s();
		var minRing = 130.0.s();

		// A single root sits at the centre, so only its children share the circle, counted from
		// depth 1.
		var totalWeight = roots.Count == 1
			? kidsOf(roots[0]).Sum(kid => weight(kid, 1.0))
			: roots.Sum(root => weight(root, 1.0));

		// The first ring's circumference gives perRing per unit of weight, floored at minRing:
		// weight 10 gives 80·10/2π ≈ 127, so 130 (before .s() scaling).
		var ring = Math.Max(minRing, totalWeight > 0.0
			? perRing * totalWeight / (2.0 * Math.PI)
			: minRing);

		// The centre is pushed out by at least three rings so the deepest ring stays in positive
		// coordinates.
		var margin = (Math.Max(roots.Max(maxDepth), 1) + 2) * ring;
		var center = new Point (margin, margin);

		var span = 2.0 * Math.PI;
		// Sectors are laid out from angle -π/2 with increasing angle.
		var start = -Math.PI / 2.0;

		if (roots.Count == 1)
		{
			nodes[roots[0]].position = center;

			var kids0 = kidsOf(roots[0]);
			if (kids0.Count == 0)
				return;

			var totalWeight0 = kids0.Sum(kid => weight(kid, 1.0));
			var cursor0 = start;

			foreach (var kid in kids0)
			{
				var sweep = span * weight(kid, 1.0) / totalWeight0;
				place(kid, cursor0, sweep, 1.0);
				cursor0 += sweep;
			}

			return;
		}

		var cursor = start;

		foreach (var root in roots)
		{
			var sweep = span * weight(root, 1.0) / totalWeight;
			place(root, cursor, sweep, 1.0);
			cursor += sweep;
		}

		// Puts the node at the middle angle of its sector at radius depth·ring, then splits the
		// sector among its children by their weight one level deeper.
		void place(
			int index,
			double start,
			double sweep,
			double depth)
		{
			var angle = start + sweep / 2.0;
			var radius = depth * ring;

			nodes[index].position =
				new Point (
					center.X + (radius * Math.Cos(angle)),
					center.Y + (radius * Math.Sin(angle)));

			var kids = kidsOf(index);
			if (kids.Count == 0)
				return;

			var totalWeight =
				kids.Sum(kid => weight(kid, depth + 1.0));

			var cursor = start;

			foreach (var kid in kids)
			{
				var arc = sweep * weight(kid, depth + 1.0) / totalWeight;
				place(kid, cursor, arc, depth + 1.0);
				cursor += arc;
			}
		}

	}
}
