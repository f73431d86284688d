namespace Acheron;

/// <summary>
/// Ways a view can be presented modally. Members have implicit values in declaration order, so
/// adding entries anywhere but the end renumbers later ones.
/// </summary>
public enum ModalPresentationStyle
{
    /// <summary>A presentation style that partially covers the underlying content.</summary>
    pageSheet,

    /// <summary>
    /// A presentation style where the view is presented by itself and does not reveal the presenting view at all underneath it.
    /// </summary>
    fullScreen,

    /// <summary>A presentation style that covers the screen while leaving the views underneath in place.</summary>
    overFullScreen,

    /// <summary>
    /// A presentation style that presents the view in a popover anchored to a view.
    /// </summary>
    popover,
}
