/*
 * Callback contract for an attachment deck cell, reporting a tap at an attachment index or a size
 * change, plus the attachment kinds.
 */
using Microsoft.UI.Xaml;
using Image = Microsoft.UI.Xaml.Controls.Image;

namespace IxvoTia;

public interface AttachmentDeckCellDelegate
{
    void attachmentCell(AttachmentDeckCell cell, int didTapAttachmentAt);
    void attachmentCellDidResize(AttachmentDeckCell cell);
}

public enum AttachmentKind
{
    image = 0,
    video = 1,
    audio = 2,
    pdf = 3,
    document = 4,
    spreadsheet = 5,
    presentation = 6,
    archive = 7,
    code = 8,
    text = 9,
    other = 10,
}
