#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace LiveKit.Proto {

  #region Enums
  /// <summary>
  /// Test scenario kinds; an unset kind reads as SimulateSignalReconnect.
  /// </summary>
  public enum SimulateScenarioKind {
    [pbr::OriginalName("SIMULATE_SIGNAL_RECONNECT")] SimulateSignalReconnect = 0,
    [pbr::OriginalName("SIMULATE_SPEAKER")] SimulateSpeaker = 1,
    [pbr::OriginalName("SIMULATE_NODE_FAILURE")] SimulateNodeFailure = 2,
    [pbr::OriginalName("SIMULATE_SERVER_LEAVE")] SimulateServerLeave = 3,
    [pbr::OriginalName("SIMULATE_MIGRATION")] SimulateMigration = 4,
    [pbr::OriginalName("SIMULATE_FORCE_TCP")] SimulateForceTcp = 5,
    [pbr::OriginalName("SIMULATE_FORCE_TLS")] SimulateForceTls = 6,
    [pbr::OriginalName("SIMULATE_FULL_RECONNECT")] SimulateFullReconnect = 7,
    [pbr::OriginalName("SIMULATE_DISCONNECT_SIGNAL_ON_RESUME")] SimulateDisconnectSignalOnResume = 8,
  }

  /// <summary>
  /// The SOXR_ words stay in the C# names because they don't match the enum name's prefix; the
  /// values run 0 to 5.
  /// </summary>
  public enum SoxFlagBits {
    [pbr::OriginalName("SOXR_ROLLOFF_SMALL")] SoxrRolloffSmall = 0,
    [pbr::OriginalName("SOXR_ROLLOFF_MEDIUM")] SoxrRolloffMedium = 1,
    [pbr::OriginalName("SOXR_ROLLOFF_NONE")] SoxrRolloffNone = 2,
    [pbr::OriginalName("SOXR_HIGH_PREC_CLOCK")] SoxrHighPrecClock = 3,
    [pbr::OriginalName("SOXR_DOUBLE_PRECISION")] SoxrDoublePrecision = 4,
    [pbr::OriginalName("SOXR_VR")] SoxrVr = 5,
  }

  /// <summary>
  /// Recipes ascend from quick at 0 to very high at 4; an unset recipe means quick.
  /// </summary>
  public enum SoxQualityRecipe {
    [pbr::OriginalName("SOXR_QUALITY_QUICK")] SoxrQualityQuick = 0,
    [pbr::OriginalName("SOXR_QUALITY_LOW")] SoxrQualityLow = 1,
    [pbr::OriginalName("SOXR_QUALITY_MEDIUM")] SoxrQualityMedium = 2,
    [pbr::OriginalName("SOXR_QUALITY_HIGH")] SoxrQualityHigh = 3,
    [pbr::OriginalName("SOXR_QUALITY_VERYHIGH")] SoxrQualityVeryhigh = 4,
  }

  /// <summary>
  /// Two sample layouts; an unset value reads as SoxrDatatypeInt16I.
  /// </summary>
  public enum SoxResamplerDataType {
    [pbr::OriginalName("SOXR_DATATYPE_INT16I")] SoxrDatatypeInt16I = 0,
    [pbr::OriginalName("SOXR_DATATYPE_INT16S")] SoxrDatatypeInt16S = 1,
  }

  /// <summary>
  /// STATE_ doesn't match the enum name, so it stays in the C# names; an unset state is
  /// StateUnknown.
  /// </summary>
  public enum StreamState {
    [pbr::OriginalName("STATE_UNKNOWN")] StateUnknown = 0,
    [pbr::OriginalName("STATE_ACTIVE")] StateActive = 1,
    [pbr::OriginalName("STATE_PAUSED")] StatePaused = 2,
  }

  /// <summary>
  /// The C# names drop the SUBSCRIBE_DATA_TRACK_ERROR_CODE_ prefix that OriginalName keeps, so JSON
  /// writes Timeout as SUBSCRIBE_DATA_TRACK_ERROR_CODE_TIMEOUT.
  /// </summary>
  public enum SubscribeDataTrackErrorCode {
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_INVALID_HANDLE")] InvalidHandle = 1,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_UNPUBLISHED")] Unpublished = 2,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_TIMEOUT")] Timeout = 3,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_DISCONNECTED")] Disconnected = 4,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_PROTOCOL_ERROR")] ProtocolError = 5,
    [pbr::OriginalName("SUBSCRIBE_DATA_TRACK_ERROR_CODE_INTERNAL")] Internal = 6,
  }

  /// <summary>
  /// An unset track kind reads as KindUnknown.
  /// </summary>
  public enum TrackKind {
    [pbr::OriginalName("KIND_UNKNOWN")] KindUnknown = 0,
    [pbr::OriginalName("KIND_AUDIO")] KindAudio = 1,
    [pbr::OriginalName("KIND_VIDEO")] KindVideo = 2,
  }

  /// <summary>
  /// Screen share (3) and its audio (4) are separate sources; SourceUnknown is the unset value.
  /// </summary>
  public enum TrackSource {
    [pbr::OriginalName("SOURCE_UNKNOWN")] SourceUnknown = 0,
    [pbr::OriginalName("SOURCE_CAMERA")] SourceCamera = 1,
    [pbr::OriginalName("SOURCE_MICROPHONE")] SourceMicrophone = 2,
    [pbr::OriginalName("SOURCE_SCREENSHARE")] SourceScreenshare = 3,
    [pbr::OriginalName("SOURCE_SCREENSHARE_AUDIO")] SourceScreenshareAudio = 4,
  }

  /// <summary>
  /// Pixel layouts numbered 0 to 10; an unset buffer type reads as Rgba, so any other layout must
  /// be set explicitly.
  /// </summary>
  public enum VideoBufferType {
    [pbr::OriginalName("RGBA")] Rgba = 0,
    [pbr::OriginalName("ABGR")] Abgr = 1,
    [pbr::OriginalName("ARGB")] Argb = 2,
    [pbr::OriginalName("BGRA")] Bgra = 3,
    [pbr::OriginalName("RGB24")] Rgb24 = 4,
    [pbr::OriginalName("I420")] I420 = 5,
    [pbr::OriginalName("I420A")] I420A = 6,
    [pbr::OriginalName("I422")] I422 = 7,
    [pbr::OriginalName("I444")] I444 = 8,
    [pbr::OriginalName("I010")] I010 = 9,
    [pbr::OriginalName("NV12")] Nv12 = 10,
  }

  /// <summary>
  /// Vp8 at zero is the unset codec; Av1 is 2 and comes before Vp9 at 3.
  /// </summary>
  public enum VideoCodec {
    [pbr::OriginalName("VP8")] Vp8 = 0,
    [pbr::OriginalName("H264")] H264 = 1,
    [pbr::OriginalName("AV1")] Av1 = 2,
    [pbr::OriginalName("VP9")] Vp9 = 3,
    [pbr::OriginalName("H265")] H265 = 4,
  }

  /// <summary>
  /// Encoder backends; auto at zero is the unset value.
  /// </summary>
  public enum VideoEncoderBackend {
    [pbr::OriginalName("ENCODER_BACKEND_AUTO")] EncoderBackendAuto = 0,
    [pbr::OriginalName("ENCODER_BACKEND_SOFTWARE")] EncoderBackendSoftware = 1,
    [pbr::OriginalName("ENCODER_BACKEND_HARDWARE")] EncoderBackendHardware = 2,
    [pbr::OriginalName("ENCODER_BACKEND_NVENC")] EncoderBackendNvenc = 3,
    [pbr::OriginalName("ENCODER_BACKEND_VAAPI")] EncoderBackendVaapi = 4,
    [pbr::OriginalName("ENCODER_BACKEND_VIDEOTOOLBOX")] EncoderBackendVideotoolbox = 5,
    [pbr::OriginalName("ENCODER_BACKEND_PRE_ENCODED")] EncoderBackendPreEncoded = 6,
  }

  /// <summary>
  /// The VIDEO_QUALITY_ prefix is dropped, leaving Low, Medium and High; Low is the unset value.
  /// </summary>
  public enum VideoQuality {
    [pbr::OriginalName("VIDEO_QUALITY_LOW")] Low = 0,
    [pbr::OriginalName("VIDEO_QUALITY_MEDIUM")] Medium = 1,
    [pbr::OriginalName("VIDEO_QUALITY_HIGH")] High = 2,
  }

  /// <summary>
  /// Dropping the VIDEO_ROTATION_ prefix leaves bare digits, so each name gets a leading
  /// underscore. The value is an index, not degrees: _90 is 1 and _270 is 3, and degrees equal the
  /// value times 90.
  /// </summary>
  public enum VideoRotation {
    [pbr::OriginalName("VIDEO_ROTATION_0")] _0 = 0,
    [pbr::OriginalName("VIDEO_ROTATION_90")] _90 = 1,
    [pbr::OriginalName("VIDEO_ROTATION_180")] _180 = 2,
    [pbr::OriginalName("VIDEO_ROTATION_270")] _270 = 3,
  }

  /// <summary>
  /// Native or encoded video source; native is the unset value.
  /// </summary>
  public enum VideoSourceType {
    [pbr::OriginalName("VIDEO_SOURCE_NATIVE")] VideoSourceNative = 0,
    [pbr::OriginalName("VIDEO_SOURCE_ENCODED")] VideoSourceEncoded = 1,
  }

  /// <summary>
  /// Video stream kinds; VideoStreamNative at zero is the unset value.
  /// </summary>
  public enum VideoStreamType {
    [pbr::OriginalName("VIDEO_STREAM_NATIVE")] VideoStreamNative = 0,
    [pbr::OriginalName("VIDEO_STREAM_WEBGL")] VideoStreamWebgl = 1,
    [pbr::OriginalName("VIDEO_STREAM_HTML")] VideoStreamHtml = 2,
  }

  #endregion

}
#endregion Designer generated code
