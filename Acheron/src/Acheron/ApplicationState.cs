/*
 * Lists the three states an application can be in: active, inactive, or background.
 */
namespace Acheron;

public enum ApplicationState {
    active,
    inactive,
    background
}
