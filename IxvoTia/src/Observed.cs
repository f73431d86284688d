/*
 * Base for server-backed records: two records are equal only when both identifier and update time
 * match, so a newer copy of a record differs.
 */
using Acheron;

namespace IxvoTia;

public abstract class Observed :
  IEquatable<Observed>
{
  public bool syncPending;

  public abstract string iden { get; }
  public abstract Date updatedAt { get; }

  public bool Equals (Observed other)
  {
    return other is not null && other.iden == iden && other.updatedAt == updatedAt;
  }

  public override bool Equals (object other)
  {
    return other is Observed o && Equals (o);
  }

  public override int GetHashCode ()
  {
    // Hashing only the identifier keeps equal objects hashing alike, since equality requires
    // matching identifiers.
    return iden.GetHashCode ();
  }
}
