/*
 * Lists the two connector environments and gives each one a raw string form.
 */
using System.Runtime.CompilerServices;

namespace IxvoTia;

public enum ConnectorVTSEnvironment {
    production,
    sandbox
}

public static class ConnectorVTSEnvironmentExtensions {
    extension(ConnectorVTSEnvironment environment) {
        // Returns the member name as written, so sandbox yields "sandbox"; an undefined value
        // yields its number as digits.
        public string rawValue => environment.ToString();
    }
}
