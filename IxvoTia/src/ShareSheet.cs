using Acheron;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;

namespace IxvoTia;

/// <summary>
/// Opens the system share sheet for a package the caller fills. Where the platform has no share
/// sheet (the Linux desktop), the text or link goes to the clipboard and shared files are shown in
/// their folder, so the person can pass them on.
/// </summary>
public static class ShareSheet
{
    public static void present(Action<DataRequest> fill)
    {
        var manager = DataTransferManager.GetForCurrentView();
        TypedEventHandler<DataTransferManager, DataRequestedEventArgs> handler = null;
        handler = (_, args) =>
        {
            // One request per presentation; the handler leaves before filling so a nested share
            // cannot reach it.
            manager.DataRequested -= handler;
            fill(args.Request);
            if (!DataTransferManager.IsSupported()) handOff(args.Request.Data);
        };
        manager.DataRequested += handler;
        DataTransferManager.ShowShareUI();
    }

    static async void handOff(DataPackage package)
    {
        var view = package.GetView();
        if (view.Contains(StandardDataFormats.StorageItems))
        {
            var items = await view.GetStorageItemsAsync();
            if (items.FirstOrDefault() is IStorageItem item && Path.GetDirectoryName(item.Path) is string folder)
                Workspace.open(folder);
            return;
        }
        if (view.Contains(StandardDataFormats.Text))
            Pasteboard.general.@string = await view.GetTextAsync();
        else if (package.Properties.ContentSourceWebLink is Uri link)
            Pasteboard.general.@string = link.AbsoluteUri;
    }
}
