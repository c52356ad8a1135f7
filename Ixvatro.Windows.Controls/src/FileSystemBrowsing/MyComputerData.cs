/*
 * Models the My Computer node: the drive list and icon are built on first read and then cached.
 * GetDrives makes a new list on each call and returns whatever it gathered when drive enumeration
 * fails with an access or I/O error.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Media.Imaging;
using ActiproSoftware.Windows;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
	/// <summary>
	/// Represents the "My Computer" system folder.
	/// </summary>
	public class MyComputerData
	{

		#region Private Fields
		private DeferrableObservableCollection<DriveData> _drives;
		private System.Windows.Media.Imaging.BitmapSource _imageSource;
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a collection of drives.
		/// </summary>
		/// <value>A collection of drives.</value>
		public DeferrableObservableCollection<DriveData> Drives
		{
			get
			{
				// The cached list is never refreshed here, so drives attached later appear only in
				// a new instance.
				if(_drives == null)
					_drives = (DeferrableObservableCollection<DriveData>)GetDrives();
				return _drives;
			}
		}
		

		/// <summary>
		/// Gets the image source associated with this folder.
		/// </summary>
		/// <value>The image source associated with this folder.</value>
		public BitmapSource ImageSource
		{
			get
			{
				// The relative URI is resolved when the image loads; the bitmap is then reused.
				if(_imageSource == null)
					_imageSource = new BitmapImage(new Uri("/Images/Computer.png", UriKind.Relative));
				return _imageSource;
			}
		}
		
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return "My Computer";
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the drives of this computer.
		/// </summary>
		public static IEnumerable GetDrives()
		{
			DeferrableObservableCollection<DriveData> result = new DeferrableObservableCollection<DriveData>();
			try
			{
				// If this call throws, the catch blocks below return the empty list.
				DriveInfo[] driveInfoArray = DriveInfo.GetDrives();
				foreach (DriveInfo driveInfo in driveInfoArray)
					result.Add(new DriveData(driveInfo));
			}
			catch (System.UnauthorizedAccessException)
			{
			}
			catch (System.IO.IOException)
			{
			}
			return result;
		}

		#endregion

	}
}
