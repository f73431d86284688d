namespace IxvoTia;

/// <summary>
/// Identifier helpers for the identity providers used to sign users in.
/// </summary>
public static class FirebaseSignInProviderExtensions
{
    /// <summary>
    /// The identifier is the enum member name, so it matches the strings accepted by from only
    /// while members are named in lowercase.
    /// </summary>
    extension(Firebase.SignInProvider provider)
    {
        /// <summary>The provider identifier as text.</summary>
        public string rawValue => provider.ToString();
    }

    /// <summary>The provider matching the identifier, if any.</summary>
    public static Firebase.SignInProvider? from(string raw) => raw switch {
        "phone" => Firebase.SignInProvider.phone,
        "google" => Firebase.SignInProvider.google,
        "apple" => Firebase.SignInProvider.apple,
        _ => null,
    };
}
