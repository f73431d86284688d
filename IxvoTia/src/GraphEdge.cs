namespace IxvoTia
{
	/// <summary>
	/// Una arista del grafo, del nodo padre al nodo hijo.
	/// </summary>
	public readonly record struct GraphEdge(int from, int to);
}
