/*
 * Describes a live call either as a Modal context that carries a Call, or as the one shared Voip
 * instance.
 */
namespace IxvoTia;

public abstract record LiveCallContext
{
    protected LiveCallContext() { }

    public static LiveCallContext modal(Call call) => new Modal(call);

    public sealed record Modal(Call call) : LiveCallContext;
    public sealed record Voip    : LiveCallContext;
 
    /// <summary>
    /// Voip has no fields, so record equality treats every Voip instance as equal to this one.
    /// </summary>
    public static readonly LiveCallContext voip = new Voip();      // singleton
}
