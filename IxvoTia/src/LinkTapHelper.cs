/*
 * Sends media-sign links to the attachment previewer and every other link to the web presenter.
 */
using System;

namespace IxvoTia;

using Acheron;
using Microsoft.UI.Xaml;

public static class LinkTapHelper
{
    /// Open a URL the way the user expects
    public static void handleTap(Uri url, UIElement? from, string? title = null)
    {
        if (isMediaSignURL(url))
        {
            AttachmentPreview.present(new List<Uri> { url }, 0);
            return;
        }

        MitraWebPresenter.open(url, from, title);
    }

    /// <summary>
    /// AbsolutePath excludes the query; the path may end with or without a trailing slash.
    /// </summary>
    static bool isMediaSignURL(Uri url) =>
        url.AbsolutePath.EndsWith("/media/sign") ||
        url.AbsolutePath.EndsWith("/media/sign/");
}
