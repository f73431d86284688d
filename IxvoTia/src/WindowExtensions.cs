/*
 * Declares SetWindowIcon, a Window extension method hidden from editor completion by
 * EditorBrowsable(Never); its body is empty, so calling it leaves the window as it was.
 */
using Windows.System;
using Uno.UI.Xaml.Input;

using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Security.Cryptography;
using Acheron;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Collections.Concurrent;
using System.Numerics;
using Uno.UI;
using Microsoft.UI.Xaml.Media;
using System.Threading.Channels;
using System.Text.Json;
using System.Net.Mime;
using NAudio.Wave;

namespace IxvoTia
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class WindowExtensions
	{
		public static void SetWindowIcon(this Microsoft.UI.Xaml.Window window)
		{}
	}
}
