/*
 * Maps three conversation settings records to and from string-keyed dictionaries, in both
 * directions. Each toJSON writes only the non-null properties, under camelCase keys, so an unset
 * value is left out rather than written as null. Each fromJSON builds a new record by reading
 * every property through Structs.field and converting it with Structs.boolean, Structs.str or
 * Structs.body. Several of those reads pass both a camelCase and a snake_case name.
 * ConversationConfig holds a TextToSpeech record and calls that record's own toJSON and fromJSON
 * for that property.
 */
using System;
using IxvoTia;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IxvoTia {
    /// <summary>
    /// Optional yes/no markers plus a background audio string for a conversation. Every property is
    /// nullable, so "not set" stays distinct from false. Because this is a record, two instances
    /// compare equal when all their properties match.
    /// </summary>
    public sealed record ConversationFlags {
      public bool? joined { get; set; }
      public bool? mute { get; set; }
      public bool? isVoip { get; set; }
      public bool? isCallback { get; set; }
      public bool? archived { get; set; }
      public bool? isSelfCall { get; set; }
      public string? backgroundAudio { get; set; }

      /// <summary>
      /// Only null is skipped, so a false flag is still written. For example, joined=false,
      /// mute=null and the rest null gives a dictionary with the single entry "joined" = false.
      /// </summary>
      public Dictionary<string, Object> toJSON () {
        var dict = new Dictionary<string, Object>();
        if (joined != null) {
          dict["joined"] = joined;
        }
        if (mute != null) {
          dict["mute"] = mute;
        }
        if (isVoip != null) {
          dict["isVoip"] = isVoip;
        }
        if (isCallback != null) {
          dict["isCallback"] = isCallback;
        }
        if (archived != null) {
          dict["archived"] = archived;
        }
        if (isSelfCall != null) {
          dict["isSelfCall"] = isSelfCall;
        }
        if (backgroundAudio != null) {
          dict["backgroundAudio"] = backgroundAudio;
        }
        return dict;
      }

      /// <summary>
      /// Properties with two names, such as isVoip and is_voip, pass both to Structs.field, so
      /// input in either naming style can fill the property. The output of toJSON always uses the
      /// camelCase name.
      /// </summary>
      public static ConversationFlags fromJSON (Dictionary<string, Object>? atts) {
        return new ConversationFlags {
          joined = Structs.boolean(
            Structs.field(atts, "joined")
          ),
          mute = Structs.boolean(
            Structs.field(atts, "mute")
          ),
          isVoip = Structs.boolean(
            Structs.field(atts, "isVoip", "is_voip")
          ),
          isCallback = Structs.boolean(
            Structs.field(atts, "isCallback", "is_callback")
          ),
          archived = Structs.boolean(
            Structs.field(atts, "archived")
          ),
          isSelfCall = Structs.boolean(
            Structs.field(atts, "isSelfCall", "is_self_call")
          ),
          backgroundAudio = Structs.str(
            Structs.field(atts, "backgroundAudio", "background_audio")
          )
        };
      }
    }

    /// <summary>
    /// Per-conversation settings for language, voice, timezone, recording, personalization and
    /// transfer targets. The speech voice is held as a TextToSpeech record inside this one.
    /// </summary>
    public sealed record ConversationConfig {
      public string? language { get; set; }
      public string? voice { get; set; }
      public string? timezone { get; set; }
      public bool? recording { get; set; }
      public bool? callbacks { get; set; }
      public string? isoLanguage { get; set; }
      public string? messageBackLanguage { get; set; }
      public bool? personalization { get; set; }
      public TextToSpeech? textToSpeech { get; set; }
      public bool? languageLock { get; set; }
      public string? roadKey { get; set; }
      public string? directTransfer { get; set; }
      public string? directTransferName { get; set; }
      public string? directTransferPhone { get; set; }

      public Dictionary<string, Object> toJSON () {
        var dict = new Dictionary<string, Object>();
        if (language != null) {
          dict["language"] = language;
        }
        if (voice != null) {
          dict["voice"] = voice;
        }
        if (timezone != null) {
          dict["timezone"] = timezone;
        }
        if (recording != null) {
          dict["recording"] = recording;
        }
        if (callbacks != null) {
          dict["callbacks"] = callbacks;
        }
        if (isoLanguage != null) {
          dict["isoLanguage"] = isoLanguage;
        }
        if (messageBackLanguage != null) {
          dict["messageBackLanguage"] = messageBackLanguage;
        }
        if (personalization != null) {
          dict["personalization"] = personalization;
        }
        if (textToSpeech != null) {
          // The TextToSpeech record is stored as its own dictionary rather than as the object, so
          // the result holds only dictionaries and plain values. A TextToSpeech with both
          // properties null still produces an empty dictionary here, because only a null reference
          // is skipped.
          dict["textToSpeech"] = textToSpeech.toJSON();
        }
        if (languageLock != null) {
          dict["languageLock"] = languageLock;
        }
        if (roadKey != null) {
          dict["roadKey"] = roadKey;
        }
        if (directTransfer != null) {
          dict["directTransfer"] = directTransfer;
        }
        if (directTransferName != null) {
          dict["directTransferName"] = directTransferName;
        }
        if (directTransferPhone != null) {
          dict["directTransferPhone"] = directTransferPhone;
        }
        return dict;
      }

      /// <summary>
      /// textToSpeech is the only property read with Structs.body, which is given
      /// TextToSpeech.fromJSON to build the record inside this one. The other properties use the
      /// scalar converters.
      /// </summary>
      public static ConversationConfig fromJSON (Dictionary<string, Object>? atts) {
        return new ConversationConfig {
          language = Structs.str(
            Structs.field(atts, "language")
          ),
          voice = Structs.str(
            Structs.field(atts, "voice")
          ),
          timezone = Structs.str(
            Structs.field(atts, "timezone")
          ),
          recording = Structs.boolean(
            Structs.field(atts, "recording")
          ),
          callbacks = Structs.boolean(
            Structs.field(atts, "callbacks")
          ),
          isoLanguage = Structs.str(
            Structs.field(atts, "isoLanguage", "iso_language")
          ),
          messageBackLanguage = Structs.str(
            Structs.field(atts, "messageBackLanguage", "message_back_language")
          ),
          personalization = Structs.boolean(
            Structs.field(atts, "personalization")
          ),
          textToSpeech = Structs.body<TextToSpeech>(
            Structs.field(atts, "textToSpeech", "text_to_speech"),
            TextToSpeech.fromJSON
          ),
          languageLock = Structs.boolean(
            Structs.field(atts, "languageLock", "language_lock")
          ),
          roadKey = Structs.str(
            Structs.field(atts, "roadKey", "road_key")
          ),
          directTransfer = Structs.str(
            Structs.field(atts, "directTransfer", "direct_transfer")
          ),
          directTransferName = Structs.str(
            Structs.field(atts, "directTransferName", "direct_transfer_name")
          ),
          directTransferPhone = Structs.str(
            Structs.field(atts, "directTransferPhone", "direct_transfer_phone")
          ),
        };
      }
    }

    /// <summary>
    /// Voice identifier and provider, held by ConversationConfig.textToSpeech.
    /// </summary>
    public sealed record TextToSpeech {
      public string? voiceId { get; set; }
      public string? provider { get; set; }

      public Dictionary<string, Object> toJSON () {
        var dict = new Dictionary<string, Object>();
        if (voiceId != null) {
          dict["voiceId"] = voiceId;
        }
        if (provider != null) {
          dict["provider"] = provider;
        }
        return dict;
      }

      /// <summary>
      /// voiceId also accepts voice_id as a name, while provider has only one name. Both are
      /// converted with Structs.str.
      /// </summary>
      public static TextToSpeech fromJSON (Dictionary<string, Object>? atts) {
        return new TextToSpeech {
          voiceId = Structs.str(
            Structs.field(atts, "voiceId", "voice_id")
          ),
          provider = Structs.str(
            Structs.field(atts, "provider")
          )
        };
      }
    }

}
