/*
 * Declares a four-value enum that selects how a modal is presented.
 */
namespace Acheron;

public enum ModalPresentationStyle
{
    pageSheet,
    fullScreen,
    overFullScreen,
    popover,
}
