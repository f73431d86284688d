#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace LiveKit.Proto {

  /// <summary>Holder for reflection information generated from data_track.proto</summary>
  public static class DataTrackReflection {

    #region Descriptor
    /// <summary>File descriptor for data_track.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this getter triggers the static constructor, so the field is never returned before
      // it has been assigned. If construction threw, for example with a FormatException from a
      // damaged chunk, every later read throws TypeInitializationException rather than returning
      // null. Only the static constructor assigns the field, so every read in the process returns
      // the same descriptor object.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once, by the static constructor below, and read only through Descriptor. It is not
    /// declared readonly, but no code shown here assigns it anywhere else, so it can be treated as
    /// fixed once the type is initialized.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor at most once and under its own lock, so concurrent first
    /// readers of Descriptor all see the same fully built descriptor. The steps must stay in this
    /// order: the bytes are decoded before FromGeneratedCode can parse them.
    /// HandleReflection.Descriptor is read while building the arguments, which forces that class to
    /// initialize first. As a result, the dependency descriptor exists when cross-file type
    /// references inside the serialized bytes are resolved.
    /// </summary>
    static DataTrackReflection() {
      // string.Concat joins the chunks into one string before decoding, so where the chunks are
      // split has no meaning. Editing any chunk by hand changes the decoded bytes. Invalid base64
      // makes FromBase64String throw FormatException, which surfaces as a
      // TypeInitializationException on every use of this class. Valid but altered bytes make
      // FromGeneratedCode fail, or leave it out of step with the CLR type table below. Any change
      // to the message layout needs the bytes, this table and the message classes to change
      // together.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChBkYXRhX3RyYWNrLnByb3RvEg1saXZla2l0LnByb3RvGgxoYW5kbGUucHJv",
            "dG8irgEKDURhdGFUcmFja0luZm8SDAoEbmFtZRgBIAIoCRILCgNzaWQYAiAC",
            "KAkSEQoJdXNlc19lMmVlGAMgAigIEjAKBnNjaGVtYRgEIAEoCzIgLmxpdmVr",
            "aXQucHJvdG8uRGF0YVRyYWNrU2NoZW1hSWQSPQoOZnJhbWVfZW5jb2RpbmcY",
            "BSABKAsyJS5saXZla2l0LnByb3RvLkRhdGFUcmFja0ZyYW1lRW5jb2Rpbmci",
            "OQoORGF0YVRyYWNrRnJhbWUSDwoHcGF5bG9hZBgBIAIoDBIWCg51c2VyX3Rp",
            "bWVzdGFtcBgCIAEoBCJSCg5EYXRhVHJhY2tFcnJvchIvCgRjb2RlGAEgAigO",
            "MiEubGl2ZWtpdC5wcm90by5EYXRhVHJhY2tFcnJvckNvZGUSDwoHbWVzc2Fn",
            "ZRgCIAIoCSJgChVQdWJsaXNoRGF0YVRyYWNrRXJyb3ISNgoEY29kZRgBIAIo",
            "DjIoLmxpdmVraXQucHJvdG8uUHVibGlzaERhdGFUcmFja0Vycm9yQ29kZRIP",
            "CgdtZXNzYWdlGAIgAigJImoKGkxvY2FsRGF0YVRyYWNrVHJ5UHVzaEVycm9y",
            "EjsKBGNvZGUYASACKA4yLS5saXZla2l0LnByb3RvLkxvY2FsRGF0YVRyYWNr",
            "VHJ5UHVzaEVycm9yQ29kZRIPCgdtZXNzYWdlGAIgAigJImQKF1N1YnNjcmli",
            "ZURhdGFUcmFja0Vycm9yEjgKBGNvZGUYASACKA4yKi5saXZla2l0LnByb3Rv",
            "LlN1YnNjcmliZURhdGFUcmFja0Vycm9yQ29kZRIPCgdtZXNzYWdlGAIgAigJ",
            "IpEBChBEYXRhVHJhY2tPcHRpb25zEgwKBG5hbWUYASACKAkSMAoGc2NoZW1h",
            "GAIgASgLMiAubGl2ZWtpdC5wcm90by5EYXRhVHJhY2tTY2hlbWFJZBI9Cg5m",
            "cmFtZV9lbmNvZGluZxgDIAEoCzIlLmxpdmVraXQucHJvdG8uRGF0YVRyYWNr",
            "RnJhbWVFbmNvZGluZyKHAQoXUHVibGlzaERhdGFUcmFja1JlcXVlc3QSIAoY",
            "bG9jYWxfcGFydGljaXBhbnRfaGFuZGxlGAEgAigEEjAKB29wdGlvbnMYAiAC",
            "KAsyHy5saXZla2l0LnByb3RvLkRhdGFUcmFja09wdGlvbnMSGAoQcmVxdWVz",
            "dF9hc3luY19pZBgDIAEoBCIsChhQdWJsaXNoRGF0YVRyYWNrUmVzcG9uc2US",
            "EAoIYXN5bmNfaWQYASACKAQiogEKGFB1Ymxpc2hEYXRhVHJhY2tDYWxsYmFj",
            "axIQCghhc3luY19pZBgBIAIoBBIzCgV0cmFjaxgCIAEoCzIiLmxpdmVraXQu",
            "cHJvdG8uT3duZWRMb2NhbERhdGFUcmFja0gAEjUKBWVycm9yGAMgASgLMiQu",
            "bGl2ZWtpdC5wcm90by5QdWJsaXNoRGF0YVRyYWNrRXJyb3JIAEIICgZyZXN1",
            "bHQicAoTT3duZWRMb2NhbERhdGFUcmFjaxItCgZoYW5kbGUYASACKAsyHS5s",
            "aXZla2l0LnByb3RvLkZmaU93bmVkSGFuZGxlEioKBGluZm8YAiACKAsyHC5s",
            "aXZla2l0LnByb3RvLkRhdGFUcmFja0luZm8iYgocTG9jYWxEYXRhVHJhY2tU",
            "cnlQdXNoUmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQSLAoFZnJhbWUY",
            "AiACKAsyHS5saXZla2l0LnByb3RvLkRhdGFUcmFja0ZyYW1lIlkKHUxvY2Fs",
            "RGF0YVRyYWNrVHJ5UHVzaFJlc3BvbnNlEjgKBWVycm9yGAIgASgLMikubGl2",
            "ZWtpdC5wcm90by5Mb2NhbERhdGFUcmFja1RyeVB1c2hFcnJvciI4CiBMb2Nh",
            "bERhdGFUcmFja0lzUHVibGlzaGVkUmVxdWVzdBIUCgx0cmFja19oYW5kbGUY",
            "ASACKAQiOQohTG9jYWxEYXRhVHJhY2tJc1B1Ymxpc2hlZFJlc3BvbnNlEhQK",
            "DGlzX3B1Ymxpc2hlZBgBIAIoCCI2Ch5Mb2NhbERhdGFUcmFja1VucHVibGlz",
            "aFJlcXVlc3QSFAoMdHJhY2tfaGFuZGxlGAEgAigEIiEKH0xvY2FsRGF0YVRy",
            "YWNrVW5wdWJsaXNoUmVzcG9uc2UijQEKFE93bmVkUmVtb3RlRGF0YVRyYWNr",
            "Ei0KBmhhbmRsZRgBIAIoCzIdLmxpdmVraXQucHJvdG8uRmZpT3duZWRIYW5k",
            "bGUSKgoEaW5mbxgCIAIoCzIcLmxpdmVraXQucHJvdG8uRGF0YVRyYWNrSW5m",
            "bxIaChJwdWJsaXNoZXJfaWRlbnRpdHkYAyACKAkiRQoUT3duZWREYXRhVHJh",
            "Y2tTdHJlYW0SLQoGaGFuZGxlGAEgAigLMh0ubGl2ZWtpdC5wcm90by5GZmlP",
            "d25lZEhhbmRsZSIwChlEYXRhVHJhY2tTdWJzY3JpYmVPcHRpb25zEhMKC2J1",
            "ZmZlcl9zaXplGAEgASgNIjkKIVJlbW90ZURhdGFUcmFja0lzUHVibGlzaGVk",
            "UmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQiOgoiUmVtb3RlRGF0YVRy",
            "YWNrSXNQdWJsaXNoZWRSZXNwb25zZRIUCgxpc19wdWJsaXNoZWQYASACKAgi",
            "PAoeUmVtb3RlRGF0YVRyYWNrUGlwZWxpbmVPcHRpb25zEhoKEm1heF9wYXJ0",
            "aWFsX2ZyYW1lcxgBIAEoDSKAAQooUmVtb3RlRGF0YVRyYWNrU2V0UGlwZWxp",
            "bmVPcHRpb25zUmVxdWVzdBIUCgx0cmFja19oYW5kbGUYASACKAQSPgoHb3B0",
            "aW9ucxgCIAIoCzItLmxpdmVraXQucHJvdG8uUmVtb3RlRGF0YVRyYWNrUGlw",
            "ZWxpbmVPcHRpb25zIisKKVJlbW90ZURhdGFUcmFja1NldFBpcGVsaW5lT3B0",
            "aW9uc1Jlc3BvbnNlImwKGVN1YnNjcmliZURhdGFUcmFja1JlcXVlc3QSFAoM",
            "dHJhY2tfaGFuZGxlGAEgAigEEjkKB29wdGlvbnMYAiACKAsyKC5saXZla2l0",
            "LnByb3RvLkRhdGFUcmFja1N1YnNjcmliZU9wdGlvbnMiUQoaU3Vic2NyaWJl",
            "RGF0YVRyYWNrUmVzcG9uc2USMwoGc3RyZWFtGAEgAigLMiMubGl2ZWtpdC5w",
            "cm90by5Pd25lZERhdGFUcmFja1N0cmVhbSIzChpEYXRhVHJhY2tTdHJlYW1S",
            "ZWFkUmVxdWVzdBIVCg1zdHJlYW1faGFuZGxlGAEgAigEIlMKG0RhdGFUcmFj",
            "a1N0cmVhbVJlYWRSZXNwb25zZRI0Cgllb3NfZXZlbnQYASABKAsyIS5saXZl",
            "a2l0LnByb3RvLkRhdGFUcmFja1N0cmVhbUVPUyKwAQoURGF0YVRyYWNrU3Ry",
            "ZWFtRXZlbnQSFQoNc3RyZWFtX2hhbmRsZRgBIAIoBBJFCg5mcmFtZV9yZWNl",
            "aXZlZBgCIAEoCzIrLmxpdmVraXQucHJvdG8uRGF0YVRyYWNrU3RyZWFtRnJh",
            "bWVSZWNlaXZlZEgAEjAKA2VvcxgDIAEoCzIhLmxpdmVraXQucHJvdG8uRGF0",
            "YVRyYWNrU3RyZWFtRU9TSABCCAoGZGV0YWlsIkwKHERhdGFUcmFja1N0cmVh",
            "bUZyYW1lUmVjZWl2ZWQSLAoFZnJhbWUYASACKAsyHS5saXZla2l0LnByb3Rv",
            "LkRhdGFUcmFja0ZyYW1lIksKEkRhdGFUcmFja1N0cmVhbUVPUxI1CgVlcnJv",
            "chgBIAEoCzImLmxpdmVraXQucHJvdG8uU3Vic2NyaWJlRGF0YVRyYWNrRXJy",
            "b3Ii+AMKF0RhdGFUcmFja1NjaGVtYUVuY29kaW5nElQKCndlbGxfa25vd24Y",
            "ASABKA4yPi5saXZla2l0LnByb3RvLkRhdGFUcmFja1NjaGVtYUVuY29kaW5n",
            "LldlbGxLbm93blNjaGVtYUVuY29kaW5nSAASEAoGY3VzdG9tGAIgASgJSAAi",
            "6AIKF1dlbGxLbm93blNjaGVtYUVuY29kaW5nEioKJldFTExfS05PV05fU0NI",
            "RU1BX0VOQ09ESU5HX1VOU1BFQ0lGSUVEEAASJwojV0VMTF9LTk9XTl9TQ0hF",
            "TUFfRU5DT0RJTkdfUFJPVE9CVUYQARIpCiVXRUxMX0tOT1dOX1NDSEVNQV9F",
            "TkNPRElOR19GTEFUQlVGRkVSEAISJwojV0VMTF9LTk9XTl9TQ0hFTUFfRU5D",
            "T0RJTkdfUk9TMV9NU0cQAxInCiNXRUxMX0tOT1dOX1NDSEVNQV9FTkNPRElO",
            "R19ST1MyX01TRxAEEicKI1dFTExfS05PV05fU0NIRU1BX0VOQ09ESU5HX1JP",
            "UzJfSURMEAUSJgoiV0VMTF9LTk9XTl9TQ0hFTUFfRU5DT0RJTkdfT01HX0lE",
            "TBAGEioKJldFTExfS05PV05fU0NIRU1BX0VOQ09ESU5HX0pTT05fU0NIRU1B",
            "EAdCCgoIZW5jb2Rpbmci2AMKFkRhdGFUcmFja0ZyYW1lRW5jb2RpbmcSUgoK",
            "d2VsbF9rbm93bhgBIAEoDjI8LmxpdmVraXQucHJvdG8uRGF0YVRyYWNrRnJh",
            "bWVFbmNvZGluZy5XZWxsS25vd25GcmFtZUVuY29kaW5nSAASEAoGY3VzdG9t",
            "GAIgASgJSAAiywIKFldlbGxLbm93bkZyYW1lRW5jb2RpbmcSKQolV0VMTF9L",
            "Tk9XTl9GUkFNRV9FTkNPRElOR19VTlNQRUNJRklFRBAAEiIKHldFTExfS05P",
            "V05fRlJBTUVfRU5DT0RJTkdfUk9TMRABEiEKHVdFTExfS05PV05fRlJBTUVf",
            "RU5DT0RJTkdfQ0RSEAISJgoiV0VMTF9LTk9XTl9GUkFNRV9FTkNPRElOR19Q",
            "Uk9UT0JVRhADEigKJFdFTExfS05PV05fRlJBTUVfRU5DT0RJTkdfRkxBVEJV",
            "RkZFUhAEEiIKHldFTExfS05PV05fRlJBTUVfRU5DT0RJTkdfQ0JPUhAFEiUK",
            "IVdFTExfS05PV05fRlJBTUVfRU5DT0RJTkdfTVNHUEFDSxAGEiIKHldFTExf",
            "S05PV05fRlJBTUVfRU5DT0RJTkdfSlNPThAHQgoKCGVuY29kaW5nIlsKEURh",
            "dGFUcmFja1NjaGVtYUlkEgwKBG5hbWUYASACKAkSOAoIZW5jb2RpbmcYAiAB",
            "KAsyJi5saXZla2l0LnByb3RvLkRhdGFUcmFja1NjaGVtYUVuY29kaW5nIpoB",
            "ChNEZWZpbmVTY2hlbWFSZXF1ZXN0EiAKGGxvY2FsX3BhcnRpY2lwYW50X2hh",
            "bmRsZRgBIAIoBBIzCglzY2hlbWFfaWQYAiACKAsyIC5saXZla2l0LnByb3Rv",
            "LkRhdGFUcmFja1NjaGVtYUlkEhIKCmRlZmluaXRpb24YAyACKAkSGAoQcmVx",
            "dWVzdF9hc3luY19pZBgEIAEoBCIoChREZWZpbmVTY2hlbWFSZXNwb25zZRIQ",
            "Cghhc3luY19pZBgBIAIoBCI3ChREZWZpbmVTY2hlbWFDYWxsYmFjaxIQCghh",
            "c3luY19pZBgBIAIoBBINCgVlcnJvchgCIAEoCSKhAQoQR2V0U2NoZW1hUmVx",
            "dWVzdBIgChhsb2NhbF9wYXJ0aWNpcGFudF9oYW5kbGUYASACKAQSMwoJc2No",
            "ZW1hX2lkGAIgAigLMiAubGl2ZWtpdC5wcm90by5EYXRhVHJhY2tTY2hlbWFJ",
            "ZBIcChRwYXJ0aWNpcGFudF9pZGVudGl0eRgDIAIoCRIYChByZXF1ZXN0X2Fz",
            "eW5jX2lkGAQgASgEIiUKEUdldFNjaGVtYVJlc3BvbnNlEhAKCGFzeW5jX2lk",
            "GAEgAigEIkgKEUdldFNjaGVtYUNhbGxiYWNrEhAKCGFzeW5jX2lkGAEgAigE",
            "EhIKCmRlZmluaXRpb24YAiABKAkSDQoFZXJyb3IYAyABKAkqhwMKEkRhdGFU",
            "cmFja0Vycm9yQ29kZRIhCh1EQVRBX1RSQUNLX0VSUk9SX0NPREVfVU5LTk9X",
            "ThAAEigKJERBVEFfVFJBQ0tfRVJST1JfQ09ERV9JTlZBTElEX0hBTkRMRRAB",
            "Ei4KKkRBVEFfVFJBQ0tfRVJST1JfQ09ERV9EVVBMSUNBVEVfVFJBQ0tfTkFN",
            "RRACEisKJ0RBVEFfVFJBQ0tfRVJST1JfQ09ERV9UUkFDS19VTlBVQkxJU0hF",
            "RBADEiUKIURBVEFfVFJBQ0tfRVJST1JfQ09ERV9CVUZGRVJfRlVMTBAEEi0K",
            "KURBVEFfVFJBQ0tfRVJST1JfQ09ERV9TVUJTQ1JJUFRJT05fQ0xPU0VEEAUS",
            "IwofREFUQV9UUkFDS19FUlJPUl9DT0RFX0NBTkNFTExFRBAGEigKJERBVEFf",
            "VFJBQ0tfRVJST1JfQ09ERV9QUk9UT0NPTF9FUlJPUhAHEiIKHkRBVEFfVFJB",
            "Q0tfRVJST1JfQ09ERV9JTlRFUk5BTBAIKqUEChlQdWJsaXNoRGF0YVRyYWNr",
            "RXJyb3JDb2RlEikKJVBVQkxJU0hfREFUQV9UUkFDS19FUlJPUl9DT0RFX1VO",
            "S05PV04QABIwCixQVUJMSVNIX0RBVEFfVFJBQ0tfRVJST1JfQ09ERV9JTlZB",
            "TElEX0hBTkRMRRABEjAKLFBVQkxJU0hfREFUQV9UUkFDS19FUlJPUl9DT0RF",
            "X0RVUExJQ0FURV9OQU1FEAISKQolUFVCTElTSF9EQVRBX1RSQUNLX0VSUk9S",
            "X0NPREVfVElNRU9VVBADEi4KKlBVQkxJU0hfREFUQV9UUkFDS19FUlJPUl9D",
            "T0RFX0RJU0NPTk5FQ1RFRBAEEi0KKVBVQkxJU0hfREFUQV9UUkFDS19FUlJP",
            "Ul9DT0RFX05PVF9BTExPV0VEEAUSLgoqUFVCTElTSF9EQVRBX1RSQUNLX0VS",
            "Uk9SX0NPREVfSU5WQUxJRF9OQU1FEAYSLworUFVCTElTSF9EQVRBX1RSQUNL",
            "X0VSUk9SX0NPREVfTElNSVRfUkVBQ0hFRBAHEjAKLFBVQkxJU0hfREFUQV9U",
            "UkFDS19FUlJPUl9DT0RFX1BST1RPQ09MX0VSUk9SEAgSKgomUFVCTElTSF9E",
            "QVRBX1RSQUNLX0VSUk9SX0NPREVfSU5URVJOQUwQCRIwCixQVUJMSVNIX0RB",
            "VEFfVFJBQ0tfRVJST1JfQ09ERV9JTlZBTElEX1NDSEVNQRAKKq8CCh5Mb2Nh",
            "bERhdGFUcmFja1RyeVB1c2hFcnJvckNvZGUSMAosTE9DQUxfREFUQV9UUkFD",
            "S19UUllfUFVTSF9FUlJPUl9DT0RFX1VOS05PV04QABI3CjNMT0NBTF9EQVRB",
            "X1RSQUNLX1RSWV9QVVNIX0VSUk9SX0NPREVfSU5WQUxJRF9IQU5ETEUQARI6",
            "CjZMT0NBTF9EQVRBX1RSQUNLX1RSWV9QVVNIX0VSUk9SX0NPREVfVFJBQ0tf",
            "VU5QVUJMSVNIRUQQAhIzCi9MT0NBTF9EQVRBX1RSQUNLX1RSWV9QVVNIX0VS",
            "Uk9SX0NPREVfUVVFVUVfRlVMTBADEjEKLUxPQ0FMX0RBVEFfVFJBQ0tfVFJZ",
            "X1BVU0hfRVJST1JfQ09ERV9JTlRFUk5BTBAEKvACChtTdWJzY3JpYmVEYXRh",
            "VHJhY2tFcnJvckNvZGUSKwonU1VCU0NSSUJFX0RBVEFfVFJBQ0tfRVJST1Jf",
            "Q09ERV9VTktOT1dOEAASMgouU1VCU0NSSUJFX0RBVEFfVFJBQ0tfRVJST1Jf",
            "Q09ERV9JTlZBTElEX0hBTkRMRRABEi8KK1NVQlNDUklCRV9EQVRBX1RSQUNL",
            "X0VSUk9SX0NPREVfVU5QVUJMSVNIRUQQAhIrCidTVUJTQ1JJQkVfREFUQV9U",
            "UkFDS19FUlJPUl9DT0RFX1RJTUVPVVQQAxIwCixTVUJTQ1JJQkVfREFUQV9U",
            "UkFDS19FUlJPUl9DT0RFX0RJU0NPTk5FQ1RFRBAEEjIKLlNVQlNDUklCRV9E",
            "QVRBX1RSQUNLX0VSUk9SX0NPREVfUFJPVE9DT0xfRVJST1IQBRIsCihTVUJT",
            "Q1JJQkVfREFUQV9UUkFDS19FUlJPUl9DT0RFX0lOVEVSTkFMEAZCEKoCDUxp",
            "dmVLaXQuUHJvdG8="));
      // The third argument maps descriptor entries to CLR types by position, not by name. Its
      // first array lists the four top-level enums in declaration order, and null means no
      // extensions. Each message entry gives the type, its static Parser, its property names in
      // field order, its oneof names and its nested enum types. For example,
      // PublishDataTrackCallback lists AsyncId, Track and Error with oneof Result, so it holds at
      // most one of Track and Error. LocalDataTrackUnpublishResponse passes null property names
      // because it has no fields. Reordering entries, or renaming a property without matching the
      // bytes, breaks reflection.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::LiveKit.Proto.HandleReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::LiveKit.Proto.DataTrackErrorCode), typeof(global::LiveKit.Proto.PublishDataTrackErrorCode), typeof(global::LiveKit.Proto.LocalDataTrackTryPushErrorCode), typeof(global::LiveKit.Proto.SubscribeDataTrackErrorCode), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackInfo), global::LiveKit.Proto.DataTrackInfo.Parser, new[]{ "Name", "Sid", "UsesE2Ee", "Schema", "FrameEncoding" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackFrame), global::LiveKit.Proto.DataTrackFrame.Parser, new[]{ "Payload", "UserTimestamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackError), global::LiveKit.Proto.DataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.PublishDataTrackError), global::LiveKit.Proto.PublishDataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackTryPushError), global::LiveKit.Proto.LocalDataTrackTryPushError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.SubscribeDataTrackError), global::LiveKit.Proto.SubscribeDataTrackError.Parser, new[]{ "Code", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackOptions), global::LiveKit.Proto.DataTrackOptions.Parser, new[]{ "Name", "Schema", "FrameEncoding" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.PublishDataTrackRequest), global::LiveKit.Proto.PublishDataTrackRequest.Parser, new[]{ "LocalParticipantHandle", "Options", "RequestAsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.PublishDataTrackResponse), global::LiveKit.Proto.PublishDataTrackResponse.Parser, new[]{ "AsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.PublishDataTrackCallback), global::LiveKit.Proto.PublishDataTrackCallback.Parser, new[]{ "AsyncId", "Track", "Error" }, new[]{ "Result" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedLocalDataTrack), global::LiveKit.Proto.OwnedLocalDataTrack.Parser, new[]{ "Handle", "Info" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackTryPushRequest), global::LiveKit.Proto.LocalDataTrackTryPushRequest.Parser, new[]{ "TrackHandle", "Frame" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackTryPushResponse), global::LiveKit.Proto.LocalDataTrackTryPushResponse.Parser, new[]{ "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackIsPublishedRequest), global::LiveKit.Proto.LocalDataTrackIsPublishedRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackIsPublishedResponse), global::LiveKit.Proto.LocalDataTrackIsPublishedResponse.Parser, new[]{ "IsPublished" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackUnpublishRequest), global::LiveKit.Proto.LocalDataTrackUnpublishRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.LocalDataTrackUnpublishResponse), global::LiveKit.Proto.LocalDataTrackUnpublishResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedRemoteDataTrack), global::LiveKit.Proto.OwnedRemoteDataTrack.Parser, new[]{ "Handle", "Info", "PublisherIdentity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.OwnedDataTrackStream), global::LiveKit.Proto.OwnedDataTrackStream.Parser, new[]{ "Handle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackSubscribeOptions), global::LiveKit.Proto.DataTrackSubscribeOptions.Parser, new[]{ "BufferSize" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.RemoteDataTrackIsPublishedRequest), global::LiveKit.Proto.RemoteDataTrackIsPublishedRequest.Parser, new[]{ "TrackHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.RemoteDataTrackIsPublishedResponse), global::LiveKit.Proto.RemoteDataTrackIsPublishedResponse.Parser, new[]{ "IsPublished" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.RemoteDataTrackPipelineOptions), global::LiveKit.Proto.RemoteDataTrackPipelineOptions.Parser, new[]{ "MaxPartialFrames" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.RemoteDataTrackSetPipelineOptionsRequest), global::LiveKit.Proto.RemoteDataTrackSetPipelineOptionsRequest.Parser, new[]{ "TrackHandle", "Options" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.RemoteDataTrackSetPipelineOptionsResponse), global::LiveKit.Proto.RemoteDataTrackSetPipelineOptionsResponse.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.SubscribeDataTrackRequest), global::LiveKit.Proto.SubscribeDataTrackRequest.Parser, new[]{ "TrackHandle", "Options" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.SubscribeDataTrackResponse), global::LiveKit.Proto.SubscribeDataTrackResponse.Parser, new[]{ "Stream" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackStreamReadRequest), global::LiveKit.Proto.DataTrackStreamReadRequest.Parser, new[]{ "StreamHandle" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackStreamReadResponse), global::LiveKit.Proto.DataTrackStreamReadResponse.Parser, new[]{ "EosEvent" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackStreamEvent), global::LiveKit.Proto.DataTrackStreamEvent.Parser, new[]{ "StreamHandle", "FrameReceived", "Eos" }, new[]{ "Detail" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackStreamFrameReceived), global::LiveKit.Proto.DataTrackStreamFrameReceived.Parser, new[]{ "Frame" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackStreamEOS), global::LiveKit.Proto.DataTrackStreamEOS.Parser, new[]{ "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackSchemaEncoding), global::LiveKit.Proto.DataTrackSchemaEncoding.Parser, new[]{ "WellKnown", "Custom" }, new[]{ "Encoding" }, new[]{ typeof(global::LiveKit.Proto.DataTrackSchemaEncoding.Types.WellKnownSchemaEncoding) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackFrameEncoding), global::LiveKit.Proto.DataTrackFrameEncoding.Parser, new[]{ "WellKnown", "Custom" }, new[]{ "Encoding" }, new[]{ typeof(global::LiveKit.Proto.DataTrackFrameEncoding.Types.WellKnownFrameEncoding) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DataTrackSchemaId), global::LiveKit.Proto.DataTrackSchemaId.Parser, new[]{ "Name", "Encoding" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DefineSchemaRequest), global::LiveKit.Proto.DefineSchemaRequest.Parser, new[]{ "LocalParticipantHandle", "SchemaId", "Definition", "RequestAsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DefineSchemaResponse), global::LiveKit.Proto.DefineSchemaResponse.Parser, new[]{ "AsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.DefineSchemaCallback), global::LiveKit.Proto.DefineSchemaCallback.Parser, new[]{ "AsyncId", "Error" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.GetSchemaRequest), global::LiveKit.Proto.GetSchemaRequest.Parser, new[]{ "LocalParticipantHandle", "SchemaId", "ParticipantIdentity", "RequestAsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.GetSchemaResponse), global::LiveKit.Proto.GetSchemaResponse.Parser, new[]{ "AsyncId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::LiveKit.Proto.GetSchemaCallback), global::LiveKit.Proto.GetSchemaCallback.Parser, new[]{ "AsyncId", "Definition", "Error" }, null, null, null, null)
          }));
    }

    #endregion

  }
}

#endregion Designer generated code
