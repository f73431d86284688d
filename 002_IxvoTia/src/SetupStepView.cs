using WinSize = Windows.Foundation.Size;
