/*
 * Declares the phone, browser and Mitra Link rows as sealed subtypes, each exposed through one
 * shared static instance.
 */
namespace IxvoTia;

partial record ConnectorListRow
{
    public static readonly ConnectorListRow phone = new Phone();
    public sealed record Phone : ConnectorListRow;

    public static readonly ConnectorListRow browser = new Browser();
    public sealed record Browser : ConnectorListRow;

    public static readonly ConnectorListRow mitraLink = new MitraLink();
    public sealed record MitraLink : ConnectorListRow;
}
