/*
 * Turns a create-agent failure into what the user sees. `from` maps a backend error string to a
 * `CreateAgentError` case, and the extension members then give that case a localized title, a
 * message, an icon and whether the user may retry. Every switch ends with a catch-all, so
 * `serverError` and any unlisted case get the generic wording and server-error icon.
 */
using Acheron;
using static IxvoTia.DaltaliaAPI;

namespace IxvoTia;

// Foreign-type extensions for `DaltaliaAPI.CreateAgentError`.
public static class CreateAgentErrorExtensions
{
    /// <summary>
    /// Members in this block read like instance properties on any `CreateAgentError` value, for
    /// example `error.title`.
    /// </summary>
    extension(CreateAgentError error)
    {
        public string title
        {
            get
            {
                // The three phone-number cases share one title, and only `message` tells them
                // apart.
                return error switch
                {
                    CreateAgentError.unsupportedCountry => "Not Available Yet".localized,
                    CreateAgentError.blacklisted        => "Unable to Create Account".localized,
                    CreateAgentError.disallowedNumber   => "Unable to Create Account".localized,
                    CreateAgentError.voipNumber         => "Unable to Create Account".localized,
                    _                                   => "Something Went Wrong".localized
                };
            }
        }

        public string message
        {
            get
            {
                // Each message holds its own line break, so the text shows on two lines.
                return error switch
                {
                    CreateAgentError.unsupportedCountry =>
                        "Mitra isn't available in your country yet,\nbut we're expanding soon. Stay tuned!".localized,

                    CreateAgentError.blacklisted =>
                        "This phone number has been permanently\nrestricted from using Mitra.".localized,

                    CreateAgentError.disallowedNumber =>
                        "This phone number is already associated\nwith another Mitra account.".localized,

                    CreateAgentError.voipNumber =>
                        "This appears to be a VoIP or landline number.\nMitra requires a mobile phone number.".localized,

                    _ =>
                        "We couldn't finish setting up your account.\nPlease try again.".localized
                };
            }
        }

        public bool isRetryable
        {
            get
            {
                // Only `serverError` allows a retry. Because `from` maps any unknown backend
                // string to `serverError`, an unrecognized error is also treated as retryable.
                return error == CreateAgentError.serverError;
            }
        }

        public Image icon
        {
            get
            {
                // The icons follow the same grouping as the titles: one for the country case, one
                // for the three number cases, and the server icon otherwise.
                return error switch
                {
                    CreateAgentError.unsupportedCountry => Image.named("GlobeBlocked"),
                    CreateAgentError.blacklisted        => Image.named("PhoneBlocked"),
                    CreateAgentError.disallowedNumber   => Image.named("PhoneBlocked"),
                    CreateAgentError.voipNumber         => Image.named("PhoneBlocked"),
                    _                                   => Image.named("ServerError")
                };
            }
        }
    }

    // Translates a backend error string to a typed enum. Unknown strings fall
    // back to `serverError`.
    public static CreateAgentError from(string errorString)
    {
        // Matching is exact and case-sensitive, so "Blacklisted", "voip-number" or null all give
        // `serverError`.
        return errorString switch
        {
            "unsupported_country" => CreateAgentError.unsupportedCountry,
            "blacklisted"         => CreateAgentError.blacklisted,
            "disallowed_number"   => CreateAgentError.disallowedNumber,
            "voip_number"         => CreateAgentError.voipNumber,
            _                     => CreateAgentError.serverError
        };
    }
}
