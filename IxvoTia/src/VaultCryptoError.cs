using System;
using System.Text.Json;

namespace IxvoTia
{
    /// <summary>
    /// Errors raised while reading or writing vault data, with locale-free
    /// diagnostics.
    /// </summary>
    public abstract class VaultCryptoError : Exception
    {
        /// <summary>
        /// The message is a fixed identifier rather than localized text, so diagnostics read the
        /// same in every locale.
        /// </summary>
        protected VaultCryptoError(string message) : base(message)
        {
        }

        /// <summary>The ciphertext is malformed.</summary>
        public sealed class MalformedCyphertext : VaultCryptoError
        {
            public MalformedCyphertext() : base("malformedCyphertext")
            {
            }
        }

        /// <summary>The entry is invalid.</summary>
        public sealed class InvalidEntry : VaultCryptoError
        {
            public InvalidEntry() : base("invalidEntry")
            {
            }
        }

        /// <summary>A keychain call failed with the given status.</summary>
        public sealed class KeychainFailure : VaultCryptoError
        {
            /// <summary>
            /// The status comes from the keychain call that failed.
            /// </summary>
            public readonly int status;

            public KeychainFailure(int status) : base("keychainFailure(" + status + ")") => this.status = status;
        }
    }
}
