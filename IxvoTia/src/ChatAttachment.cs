/*
 * Record describing a chat attachment; each instance gets a fresh uuid id unless init supplies
 * one.
 */
using System;
using Acheron;

namespace IxvoTia;

public sealed record ChatAttachment(Uri url, ChatAttachment.AttachmentType type, Acheron.Image previewImage, string fileName)
{
	public enum AttachmentType { image, video, audio, file }
	public string id { get; init; } = StringAcheron.uuid();
}
