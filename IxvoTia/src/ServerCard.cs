/*
 * Wraps a server card record, exposing its id directly and as the Observed identity.
 */
using Acheron;

namespace IxvoTia;

public class ServerCard : Observed
{
  public CardStruct raw;

  public ServerCard(CardStruct raw)
  {
    this.raw = raw;
  }

  public string id => raw.id;
  public override string iden => raw.id;
  public override Date updatedAt => raw.updatedAt;
}
