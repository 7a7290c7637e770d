using System;
using System.Collections.Generic;
using customizerDriversLib.Dfu;

namespace ZenteVel.DFU
{
    public class ImageHandler
    {
		/// <summary>
		/// I need to create the DFUImageSet at the last moment.
		/// So I need to hold onto these images.
		/// </summary>
		private DfuImage _appImage;
		private DfuImage _bootloaderImage;

		public DfuImage AppImage { get { return _appImage; } }

		/// <summary>
		/// Only the app image is required. The bootloader image is optional.
		/// </summary>
		public bool IsValid { get { return (_appImage != null); } }

		/// <summary>
		/// Adding again replaces the earlier image.
		/// </summary>
		public void AddAppImage(DfuImage image)
		{
			_appImage = image;
		}

		public void AddBootloaderImage(DfuImage image)
		{
			_bootloaderImage = image;
		}

		public DfuImageSet GetDfuImageSet()
		{
			// This throws the exceptions.
			// There must be an App image present.
			// And if the BLduring is there it is the first image in the series.

			DfuImageSet retVal = null;
			if (_appImage == null)
			{
				// We must have at least app image.
				throw new InvalidOperationException("Application image is required.");
			}

			if (_bootloaderImage == null)
			{
				// We have only the app image.
				retVal = new DfuImageSet(new List<DfuImage> { _appImage });
			}
			else
			{
				// We have both.
				// The bootloader must be first.
				retVal = new DfuImageSet(new List<DfuImage> { _bootloaderImage, _appImage });
			}

			return retVal;
		}
	}
}
