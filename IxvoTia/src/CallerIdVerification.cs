/*
 * A closed result type: either a verification code string or a single shared instance meaning
 * already verified.
 */
namespace IxvoTia;

public abstract record CallerIdVerification {
	public sealed record Code(string value) : CallerIdVerification;
	public sealed record AlreadyVerified : CallerIdVerification;

	public static CallerIdVerification code(string value) => new Code(value);
	public static readonly CallerIdVerification alreadyVerified = new AlreadyVerified();
}
