using Acheron;
using Uno.Extensions;
using Uno.Foundation.Logging;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

/// <summary>
/// Un nodo en el grafo de conocimiento.
/// </summary>
/// <param name="iconName">
/// Es el nombre del icono a usar. Habrá de ser un nombre válido en Phosphor.
/// </param>
/// <param name="imageURL">
/// Puede cargarse desde una URL https.
/// </param>
/// <param name="fileURL">
/// Puede cargarse desde una URL file.
/// </param>
/// <param name="sourceURL">
/// La URL original de la fuente, p.ej. la web de origen.
/// </param>
/// <param name="isFolder">
/// Si es true, este nodo representa una carpeta, y no tiene memorias propias.
/// </param>
/// <param name="memoryCount">
/// Número de memorias asociadas a este nodo. P.ej si es una carpeta, el número
/// de memorias que contiene esa carpeta.
/// </param>
/// <param name="memories">
/// Lista de memorias asociadas a este nodo. Si es una carpeta, estará vacía.
/// </param>
public class GraphNode
{
	/// <summary>
	/// Fixed at construction; only position and velocity change after a node is built.
	/// </summary>
	public readonly string id;
	public readonly string title;
	/// <summary>
	/// Left at the origin by the constructor; GraphDataBuilder.layoutTree assigns it once every
	/// node and edge exists.
	/// </summary>
	public Point position;
	public Point velocity;
	public readonly double radius;
	public readonly Color color;
	public readonly string iconName;
	public readonly bool isFolder;
	public readonly int memoryCount;
	public readonly Uri? imageURL;
	public readonly Uri? fileURL;
	public readonly Uri? sourceURL;
	public readonly bool usesCustomIcon;
	public readonly IReadOnlyList<string> memories;
	public readonly string? sourceType;

	public GraphNode(
		string id,
		string title,
		double radius,
		Color color,
		string iconName,
		bool isFolder,
		int memoryCount,
		Uri? imageURL,
		Uri? fileURL,
		Uri? sourceURL,
		bool usesCustomIcon,
		IReadOnlyList<string> memories,
		string? sourceType)
	{
		this.id = id;
		this.title = title;
		this.radius = radius;
		this.color = color;
		this.iconName = iconName;
		this.isFolder = isFolder;
		// Folders count every title beneath them plus the memories of a group with the same path;
		// source nodes always count 1.
		this.memoryCount
		= memoryCount;
		this.imageURL = imageURL;
		this.fileURL = fileURL;
		this.sourceURL = sourceURL;
		this.usesCustomIcon = usesCustomIcon;
		this.memories = memories;
		// Null for folder and memory-group nodes; only source nodes carry their type here.
		this.sourceType = sourceType;
	}
}
