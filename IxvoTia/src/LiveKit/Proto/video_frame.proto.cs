#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace LiveKit.Proto {

  /// <summary>Holder for reflection information generated from video_frame.proto</summary>
  public static class VideoFrameReflection {

    #region Descriptor
    /// <summary>File descriptor for video_frame.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The runtime runs the static constructor before any static member of this class is first
      // accessed, so this getter does not see the field unassigned in normal use. If that
      // constructor throws, for example on malformed Base64 or a descriptor the library rejects,
      // this getter does not return null: the first read and every later read throw
      // TypeInitializationException, wrapping the original error. There is no retry within the
      // same process.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned in exactly one place, the static constructor, and read only through Descriptor; the
    /// shown code has no other write. The field is not readonly, so that write-once rule depends on
    /// the code keeping that single assignment. The runtime runs a type initializer at most once
    /// and makes other threads wait until it finishes. Concurrent first reads therefore all observe
    /// the same fully built instance rather than a partial one.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The steps depend on each other's data. The Base64 text must be decoded to bytes before
    /// FromGeneratedCode can parse it, and the two imported descriptors must exist before this
    /// file's descriptor can resolve types it borrows from them. An explicit static constructor
    /// also keeps the class from being marked beforefieldinit. The work therefore happens lazily,
    /// at the first touch of Descriptor, rather than at some earlier point the runtime chooses.
    /// </summary>
    static VideoFrameReflection() {
      // string.Concat joins the literal pieces into one Base64 text before decoding, so the split
      // into pieces carries no meaning of its own. The bytes are only valid as a whole and must be
      // replaced as one unit, never piece by piece. Convert.FromBase64String throws
      // FormatException for characters outside the Base64 alphabet or for text whose length,
      // ignoring whitespace, is not a multiple of four. The decoded bytes form the serialized
      // FileDescriptorProto that FromGeneratedCode parses, so they must agree with the type table
      // passed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChF2aWRlb19mcmFtZS5wcm90bxINbGl2ZWtpdC5wcm90bxoMaGFuZGxlLnBy",
            "b3RvGgt0cmFjay5wcm90byLAAQoVTmV3VmlkZW9TdHJlYW1SZXF1ZXN0EhQK",
            "DHRyYWNrX2hhbmRsZRgBIAIoBBIsCgR0eXBlGAIgAigOMh4ubGl2ZWtpdC5w",
            "cm90by5WaWRlb1N0cmVhbVR5cGUSLgoGZm9ybWF0GAMgASgOMh4ubGl2ZWtp",
            "dC5wcm90by5WaWRlb0J1ZmZlclR5cGUSGAoQbm9ybWFsaXplX3N0cmlkZRgE",
            "IAEoCBIZChFxdWV1ZV9zaXplX2ZyYW1lcxgFIAEoDSJJChZOZXdWaWRlb1N0",
            "cmVhbVJlc3BvbnNlEi8KBnN0cmVhbRgBIAIoCzIfLmxpdmVraXQucHJvdG8u",
            "T3duZWRWaWRlb1N0cmVhbSKEAgohVmlkZW9TdHJlYW1Gcm9tUGFydGljaXBh",
            "bnRSZXF1ZXN0EhoKEnBhcnRpY2lwYW50X2hhbmRsZRgBIAIoBBIsCgR0eXBl",
            "GAIgAigOMh4ubGl2ZWtpdC5wcm90by5WaWRlb1N0cmVhbVR5cGUSMAoMdHJh",
            "Y2tfc291cmNlGAMgAigOMhoubGl2ZWtpdC5wcm90by5UcmFja1NvdXJjZRIu",
            "CgZmb3JtYXQYBCABKA4yHi5saXZla2l0LnByb3RvLlZpZGVvQnVmZmVyVHlw",
            "ZRIYChBub3JtYWxpemVfc3RyaWRlGAUgASgIEhkKEXF1ZXVlX3NpemVfZnJh",
            "bWVzGAYgASgNIlUKIlZpZGVvU3RyZWFtRnJvbVBhcnRpY2lwYW50UmVzcG9u",
            "c2USLwoGc3RyZWFtGAEgAigLMh8ubGl2ZWtpdC5wcm90by5Pd25lZFZpZGVv",
            "U3RyZWFtIpYBChVOZXdWaWRlb1NvdXJjZVJlcXVlc3QSLAoEdHlwZRgBIAIo",
            "DjIeLmxpdmVraXQucHJvdG8uVmlkZW9Tb3VyY2VUeXBlEjgKCnJlc29sdXRp",
            "b24YAiACKAsyJC5saXZla2l0LnByb3RvLlZpZGVvU291cmNlUmVzb2x1dGlv",
            "bhIVCg1pc19zY3JlZW5jYXN0GAMgASgIIkkKFk5ld1ZpZGVvU291cmNlUmVz",
            "cG9uc2USLwoGc291cmNlGAEgAigLMh8ubGl2ZWtpdC5wcm90by5Pd25lZFZp",
            "ZGVvU291cmNlItcBChhDYXB0dXJlVmlkZW9GcmFtZVJlcXVlc3QSFQoNc291",
            "cmNlX2hhbmRsZRgBIAIoBBIuCgZidWZmZXIYAiACKAsyHi5saXZla2l0LnBy",
            "b3RvLlZpZGVvQnVmZmVySW5mbxIUCgx0aW1lc3RhbXBfdXMYAyACKAMSLgoI",
            "cm90YXRpb24YBCACKA4yHC5saXZla2l0LnByb3RvLlZpZGVvUm90YXRpb24S",
            "LgoIbWV0YWRhdGEYBSABKAsyHC5saXZla2l0LnByb3RvLkZyYW1lTWV0YWRh",
            "dGEiGwoZQ2FwdHVyZVZpZGVvRnJhbWVSZXNwb25zZSI8ChZFbmNvZGVkVmlk",
            "ZW9CdWZmZXJJbmZvEhAKCGRhdGFfcHRyGAEgAigEEhAKCGRhdGFfbGVuGAIg",
            "AigEIrMCCh9DYXB0dXJlRW5jb2RlZFZpZGVvRnJhbWVSZXF1ZXN0EhUKDXNv",
            "dXJjZV9oYW5kbGUYASACKAQSNQoGYnVmZmVyGAIgAigLMiUubGl2ZWtpdC5w",
            "cm90by5FbmNvZGVkVmlkZW9CdWZmZXJJbmZvEigKBWNvZGVjGAMgAigOMhku",
            "bGl2ZWtpdC5wcm90by5WaWRlb0NvZGVjEjMKCmZyYW1lX3R5cGUYBCACKA4y",
            "Hy5saXZla2l0LnByb3RvLkVuY29kZWRGcmFtZVR5cGUSDQoFd2lkdGgYBSAC",
            "KA0SDgoGaGVpZ2h0GAYgAigNEhQKDHRpbWVzdGFtcF91cxgHIAIoAxIuCght",
            "ZXRhZGF0YRgIIAEoCzIcLmxpdmVraXQucHJvdG8uRnJhbWVNZXRhZGF0YSI0",
            "CiBDYXB0dXJlRW5jb2RlZFZpZGVvRnJhbWVSZXNwb25zZRIQCghhY2NlcHRl",
            "ZBgBIAIoCCI+CiVUYWtlRW5jb2RlZFZpZGVvU291cmNlRmVlZGJhY2tSZXF1",
            "ZXN0EhUKDXNvdXJjZV9oYW5kbGUYASACKAQiRwoSRW5jb2RlZFJhdGVDb250",
            "cm9sEhoKEnRhcmdldF9iaXRyYXRlX2JwcxgBIAIoBBIVCg1mcmFtZXJhdGVf",
            "ZnBzGAIgAigBIn0KJlRha2VFbmNvZGVkVmlkZW9Tb3VyY2VGZWVkYmFja1Jl",
            "c3BvbnNlEhoKEmtleWZyYW1lX3JlcXVlc3RlZBgBIAIoCBI3CgxyYXRlX2Nv",
            "bnRyb2wYAiABKAsyIS5saXZla2l0LnByb3RvLkVuY29kZWRSYXRlQ29udHJv",
            "bCKHAQoTVmlkZW9Db252ZXJ0UmVxdWVzdBIOCgZmbGlwX3kYASABKAgSLgoG",
            "YnVmZmVyGAIgAigLMh4ubGl2ZWtpdC5wcm90by5WaWRlb0J1ZmZlckluZm8S",
            "MAoIZHN0X3R5cGUYAyACKA4yHi5saXZla2l0LnByb3RvLlZpZGVvQnVmZmVy",
            "VHlwZSJlChRWaWRlb0NvbnZlcnRSZXNwb25zZRIPCgVlcnJvchgBIAEoCUgA",
            "EjEKBmJ1ZmZlchgCIAEoCzIfLmxpdmVraXQucHJvdG8uT3duZWRWaWRlb0J1",
            "ZmZlckgAQgkKB21lc3NhZ2UiRAoPVmlkZW9SZXNvbHV0aW9uEg0KBXdpZHRo",
            "GAEgAigNEg4KBmhlaWdodBgCIAIoDRISCgpmcmFtZV9yYXRlGAMgAigBIoMC",
            "Cg9WaWRlb0J1ZmZlckluZm8SLAoEdHlwZRgBIAIoDjIeLmxpdmVraXQucHJv",
            "dG8uVmlkZW9CdWZmZXJUeXBlEg0KBXdpZHRoGAIgAigNEg4KBmhlaWdodBgD",
            "IAIoDRIQCghkYXRhX3B0chgEIAIoBBIOCgZzdHJpZGUYBiABKA0SQAoKY29t",
            "cG9uZW50cxgHIAMoCzIsLmxpdmVraXQucHJvdG8uVmlkZW9CdWZmZXJJbmZv",
            "LkNvbXBvbmVudEluZm8aPwoNQ29tcG9uZW50SW5mbxIQCghkYXRhX3B0chgB",
            "IAIoBBIOCgZzdHJpZGUYAiACKA0SDAoEc2l6ZRgDIAIoDSJvChBPd25lZFZp",
            "ZGVvQnVmZmVyEi0KBmhhbmRsZRgBIAIoCzIdLmxpdmVraXQucHJvdG8uRmZp",
            "T3duZWRIYW5kbGUSLAoEaW5mbxgCIAIoCzIeLmxpdmVraXQucHJvdG8uVmlk",
            "ZW9CdWZmZXJJbmZvIkwKDUZyYW1lTWV0YWRhdGESFgoOdXNlcl90aW1lc3Rh",
            "bXAYASABKAQSEAoIZnJhbWVfaWQYAiABKA0SEQoJdXNlcl9kYXRhGAMgASgM",
            "Ij8KD1ZpZGVvU3RyZWFtSW5mbxIsCgR0eXBlGAEgAigOMh4ubGl2ZWtpdC5w",
            "cm90by5WaWRlb1N0cmVhbVR5cGUibwoQT3duZWRWaWRlb1N0cmVhbRItCgZo",
            "YW5kbGUYASACKAsyHS5saXZla2l0LnByb3RvLkZmaU93bmVkSGFuZGxlEiwK",
            "BGluZm8YAiACKAsyHi5saXZla2l0LnByb3RvLlZpZGVvU3RyZWFtSW5mbyKf",
            "AQoQVmlkZW9TdHJlYW1FdmVudBIVCg1zdHJlYW1faGFuZGxlGAEgAigEEjsK",
            "DmZyYW1lX3JlY2VpdmVkGAIgASgLMiEubGl2ZWtpdC5wcm90by5WaWRlb0Zy",
            "YW1lUmVjZWl2ZWRIABIsCgNlb3MYAyABKAsyHS5saXZla2l0LnByb3RvLlZp",
            "ZGVvU3RyZWFtRU9TSABCCQoHbWVzc2FnZSK7AQoSVmlkZW9GcmFtZVJlY2Vp",
            "dmVkEi8KBmJ1ZmZlchgBIAIoCzIfLmxpdmVraXQucHJvdG8uT3duZWRWaWRl",
            "b0J1ZmZlchIUCgx0aW1lc3RhbXBfdXMYAiACKAMSLgoIcm90YXRpb24YAyAC",
            "KA4yHC5saXZla2l0LnByb3RvLlZpZGVvUm90YXRpb24SLgoIbWV0YWRhdGEY",
            "BCABKAsyHC5saXZla2l0LnByb3RvLkZyYW1lTWV0YWRhdGEiEAoOVmlkZW9T",
            "dHJlYW1FT1MiNgoVVmlkZW9Tb3VyY2VSZXNvbHV0aW9uEg0KBXdpZHRoGAEg",
            "AigNEg4KBmhlaWdodBgCIAIoDSI/Cg9WaWRlb1NvdXJjZUluZm8SLAoEdHlw",
            "ZRgBIAIoDjIeLmxpdmVraXQucHJvdG8uVmlkZW9Tb3VyY2VUeXBlIm8KEE93",
            "bmVkVmlkZW9Tb3VyY2USLQoGaGFuZGxlGAEgAigLMh0ubGl2ZWtpdC5wcm90",
            "by5GZmlPd25lZEhhbmRsZRIsCgRpbmZvGAIgAigLMh4ubGl2ZWtpdC5wcm90",
            "by5WaWRlb1NvdXJjZUluZm8qOwoKVmlkZW9Db2RlYxIHCgNWUDgQABIICgRI",
            "MjY0EAESBwoDQVYxEAISBwoDVlA5EAMSCAoESDI2NRAEKkIKEEVuY29kZWRG",
            "cmFtZVR5cGUSFQoRRU5DT0RFRF9GUkFNRV9LRVkQABIXChNFTkNPREVEX0ZS",
            "QU1FX0RFTFRBEAEqbAoNVmlkZW9Sb3RhdGlvbhIUChBWSURFT19ST1RBVElP",
            "Tl8wEAASFQoRVklERU9fUk9UQVRJT05fOTAQARIWChJWSURFT19ST1RBVElP",
            "Tl8xODAQAhIWChJWSURFT19ST1RBVElPTl8yNzAQAyqBAQoPVmlkZW9CdWZm",
            "ZXJUeXBlEggKBFJHQkEQABIICgRBQkdSEAESCAoEQVJHQhACEggKBEJHUkEQ",
            "AxIJCgVSR0IyNBAEEggKBEk0MjAQBRIJCgVJNDIwQRAGEggKBEk0MjIQBxII",
            "CgRJNDQ0EAgSCAoESTAxMBAJEggKBE5WMTIQCipZCg9WaWRlb1N0cmVhbVR5",
            "cGUSFwoTVklERU9fU1RSRUFNX05BVElWRRAAEhYKElZJREVPX1NUUkVBTV9X",
            "RUJHTBABEhUKEVZJREVPX1NUUkVBTV9IVE1MEAIqRAoPVmlkZW9Tb3VyY2VU",
            "eXBlEhcKE1ZJREVPX1NPVVJDRV9OQVRJVkUQABIYChRWSURFT19TT1VSQ0Vf",
            "RU5DT0RFRBABQhCqAg1MaXZlS2l0LlByb3Rv"));
      // Reading HandleReflection.Descriptor and TrackReflection.Descriptor runs those classes'
      // static constructors first, so the dependencies are built before this file is linked to
      // them. The library matches the outer table by position: the six enum types align with the
      // file's enums in order, and the 28 message entries with its top-level messages. Reordering
      // either list, or adding a message without an entry, therefore misbinds types. Property
      // names pair with fields in declaration order. The oneof array names Message for
      // VideoConvertResponse and VideoStreamEvent. VideoBufferInfo nests an entry for
      // ComponentInfo, while CaptureVideoFrameResponse and VideoStreamEOS pass null property
      // names.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::LiveKit.Proto.HandleReflection.Descriptor, global::LiveKit.Proto.TrackReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::LiveKit.Proto.VideoCodec), typeof(global::LiveKit.Proto.EncodedFrameType), typeof(global::LiveKit.Proto.VideoRotation), typeof(global::LiveKit.Proto.VideoBufferType), typeof(global::LiveKit.Proto.VideoStreamType), typeof(global::LiveKit.Proto.VideoSourceType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.NewVideoStreamRequest), global::LiveKit.Proto.NewVideoStreamRequest.Parser, new[]{ "TrackHandle", "Type", "Format", "NormalizeStride", "QueueSizeFrames" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.NewVideoStreamResponse), global::LiveKit.Proto.NewVideoStreamResponse.Parser, new[]{ "Stream" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoStreamFromParticipantRequest), global::LiveKit.Proto.VideoStreamFromParticipantRequest.Parser, new[]{ "ParticipantHandle", "Type", "TrackSource", "Format", "NormalizeStride", "QueueSizeFrames" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoStreamFromParticipantResponse), global::LiveKit.Proto.VideoStreamFromParticipantResponse.Parser, new[]{ "Stream" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.NewVideoSourceRequest), global::LiveKit.Proto.NewVideoSourceRequest.Parser, new[]{ "Type", "Resolution", "IsScreencast" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.NewVideoSourceResponse), global::LiveKit.Proto.NewVideoSourceResponse.Parser, new[]{ "Source" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.CaptureVideoFrameRequest), global::LiveKit.Proto.CaptureVideoFrameRequest.Parser, new[]{ "SourceHandle", "Buffer", "TimestampUs", "Rotation", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.CaptureVideoFrameResponse), global::LiveKit.Proto.CaptureVideoFrameResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.EncodedVideoBufferInfo), global::LiveKit.Proto.EncodedVideoBufferInfo.Parser, new[]{ "DataPtr", "DataLen" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.CaptureEncodedVideoFrameRequest), global::LiveKit.Proto.CaptureEncodedVideoFrameRequest.Parser, new[]{ "SourceHandle", "Buffer", "Codec", "FrameType", "Width", "Height", "TimestampUs", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.CaptureEncodedVideoFrameResponse), global::LiveKit.Proto.CaptureEncodedVideoFrameResponse.Parser, new[]{ "Accepted" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.TakeEncodedVideoSourceFeedbackRequest), global::LiveKit.Proto.TakeEncodedVideoSourceFeedbackRequest.Parser, new[]{ "SourceHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.EncodedRateControl), global::LiveKit.Proto.EncodedRateControl.Parser, new[]{ "TargetBitrateBps", "FramerateFps" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.TakeEncodedVideoSourceFeedbackResponse), global::LiveKit.Proto.TakeEncodedVideoSourceFeedbackResponse.Parser, new[]{ "KeyframeRequested", "RateControl" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoConvertRequest), global::LiveKit.Proto.VideoConvertRequest.Parser, new[]{ "FlipY", "Buffer", "DstType" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoConvertResponse), global::LiveKit.Proto.VideoConvertResponse.Parser, new[]{ "Error", "Buffer" }, new[]{ "Message" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoResolution), global::LiveKit.Proto.VideoResolution.Parser, new[]{ "Width", "Height", "FrameRate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoBufferInfo), global::LiveKit.Proto.VideoBufferInfo.Parser, new[]{ "Type", "Width", "Height", "DataPtr", "Stride", "Components" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoBufferInfo.Types.ComponentInfo), global::LiveKit.Proto.VideoBufferInfo.Types.ComponentInfo.Parser, new[]{ "DataPtr", "Stride", "Size" }, null, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedVideoBuffer), global::LiveKit.Proto.OwnedVideoBuffer.Parser, new[]{ "Handle", "Info" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.FrameMetadata), global::LiveKit.Proto.FrameMetadata.Parser, new[]{ "UserTimestamp", "FrameId", "UserData" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoStreamInfo), global::LiveKit.Proto.VideoStreamInfo.Parser, new[]{ "Type" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedVideoStream), global::LiveKit.Proto.OwnedVideoStream.Parser, new[]{ "Handle", "Info" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoStreamEvent), global::LiveKit.Proto.VideoStreamEvent.Parser, new[]{ "StreamHandle", "FrameReceived", "Eos" }, new[]{ "Message" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoFrameReceived), global::LiveKit.Proto.VideoFrameReceived.Parser, new[]{ "Buffer", "TimestampUs", "Rotation", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoStreamEOS), global::LiveKit.Proto.VideoStreamEOS.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoSourceResolution), global::LiveKit.Proto.VideoSourceResolution.Parser, new[]{ "Width", "Height" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.VideoSourceInfo), global::LiveKit.Proto.VideoSourceInfo.Parser, new[]{ "Type" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedVideoSource), global::LiveKit.Proto.OwnedVideoSource.Parser, new[]{ "Handle", "Info" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
