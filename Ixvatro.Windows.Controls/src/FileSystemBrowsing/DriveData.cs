/*
 * Models one drive of the My Computer node, by the drive's name.
 */
using System.IO;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
	/// <summary>
	/// Represents a drive.
	/// </summary>
	public class DriveData
	{
		/// <summary>
		/// Initializes a new instance of the DriveData class.
		/// </summary>
		/// <param name="driveInfo">The drive.</param>
		public DriveData(DriveInfo driveInfo)
		{
			DriveInfo = driveInfo;
		}

		/// <summary>
		/// Gets the drive.
		/// </summary>
		public DriveInfo DriveInfo { get; private set; }

		/// <summary>
		/// Gets the drive's name, such as "C:\".
		/// </summary>
		public string Name
		{
			get
			{
				return DriveInfo.Name;
			}
		}
	}
}
