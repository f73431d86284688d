/*
 * Wraps a user record; a missing update time reads as the distant past.
 */
using Acheron;

namespace IxvoTia;

public class User : Observed
{
  public DaltaliaUser raw;

  public User(DaltaliaUser raw)
  {
    this.raw = raw;
  }

  public override string iden => raw.user_id;
  public override Date updatedAt => raw.updated_at ?? Date.distantPast;
}
