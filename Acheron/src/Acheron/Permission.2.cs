/*
 * Nests a three-value Status enum inside a static class, so callers write Permission.Status.
 */
namespace Acheron;

public static class Permission {
    public enum Status {
        notDetermined,
        denied,
        granted
    }
}
