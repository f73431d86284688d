/*
 * An immutable value that pairs a link preview's title with its image.
 */
using Acheron;
using Microsoft.UI;

namespace IxvoTia;

public sealed record AssistantLinkPreview(string title, Image image);
