/*
 * Three call channel kinds, with carrier as the zero value.
 */
using Microsoft.UI.Xaml;
using ContentDialogResult = Microsoft.UI.Xaml.Controls.ContentDialogResult;

namespace IxvoTia;

public enum CallType
{
    carrier = 0,
    whatsApp = 1,
    app = 2,
}
