using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// The context menu icons. Each call returns a new Image, because an element can have only one
	/// parent and the same icon is used by several menu items.
	/// </summary>
	internal class ImageHelper
	{
		internal static Image Copy
		{
			get { return CreateImage("copySmall.png"); }
		}

		internal static Image Paste
		{
			get { return CreateImage("pasteSmall.png"); }
		}

		internal static Image Delete
		{
			get { return CreateImage("deleteSmall.png"); }
		}

		static Image CreateImage(string fileName)
		{
			return new Image { Source = new BitmapImage(new Uri("/Normeza.Controls.Scheduler;component/Images/" + fileName, UriKind.Relative)) };
		}
	}
}
