/*
 * Wraps a voice record, using its id and update time as identity.
 */
using Acheron;

namespace IxvoTia;

public class Voice : Observed
{
  public VoiceStruct raw;

  public Voice(VoiceStruct raw)
  {
    this.raw = raw;
  }

  public override string iden => raw.id;
  public override Date updatedAt => raw.updatedAt;
}
