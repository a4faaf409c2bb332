using System;
using System.IO;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Graphics.Internal.Android;
using _android = Android.Graphics;

namespace Zebra.Sdk.Graphics
{
	/// <summary>
	/// Factory for creating <see cref="ZebraImageI"/> from platform-specific image objects.
	/// </summary>
	public class ZebraImageFactory
	{
		/// <summary>
		/// Private constructor to prevent instantiation of this factory.
		/// </summary>
		private ZebraImageFactory() { }

		/// <summary>
		/// Gets a ZebraImageI from the <see cref="PlatformGraphics"/> source object.
		/// </summary>
		/// <param name="image">The platform-specific source object</param>
		/// <returns>A ZebraImageI from the given platform-specific source object</returns>
		public static ZebraImageI GetImage(_android.Bitmap image)
		{
			// Each overload builds a new ZebraImage, so load errors come from its constructor.
			return new ZebraImage(image);
		}

		/// <summary>
		/// Gets a ZebraImageI from the path to a local image on the device.  On Android and iOS, this is typically
		/// where an image was stored through the camera application.
		/// </summary>
		/// <param name="fullPath">String that points to an absolute location on the phone</param>
		/// <returns>ZebraImageI from the given file path</returns>
		/// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given path</exception>
		public static ZebraImageI GetImage(String fullPath)
		{
			return new ZebraImage(fullPath);
		}

		/// <summary>
		/// Gets a ZebraImageI from an image's data stream.  On Windows phone, this could come from a file
		/// stored in IsolatedStorage, for instance.
		/// </summary>
		/// <param name="imageData">Stream of image data</param>
		/// <returns>ZebraImageI from the given image data</returns>
		/// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given data</exception>
		public static ZebraImageI GetImage(Stream imageData)
		{
			// The stream stays owned by the caller; this factory does not dispose it.
			return new ZebraImage(imageData);
		}
	}
}
