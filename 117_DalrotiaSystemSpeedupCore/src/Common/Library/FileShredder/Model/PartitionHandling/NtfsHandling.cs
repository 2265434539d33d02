using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling
{
	public static partial class NtfsHandling
	{
		public const uint FSCTL_GET_NTFS_FILE_RECORD = 0x00090068;

		/// <summary>
		/// This function will overwrite empty space within the NTFS tree to remove old records 
		/// from it.  The method used here is recreating the folders and let the NTFS tree maintenance
		/// overwrites the old record fields with the new records. 
		///
		/// http://msdn.microsoft.com/en-us/library/bb470211.aspx
		/// http://support.microsoft.com/default.aspx?scid=KB;EN-US;158588
		/// </summary>
		public static unsafe bool CleanMFT(DriveInfo drive, DeletionMethod deletionMethod)
		{
			// open overall drive
			var winError = 0;
			// Opens the root directory only to send volume-level FSCTLs.
			using (var handleDrive = Native.CreateFile(
				drive.RootDirectory.FullName,                     // sample: @"C:\"
				Native.FileAccess.Read,                           // we need only read access to the attributes
				Native.FileShare.Read | Native.FileShare.Write,   // share read and write
				IntPtr.Zero,                                      //security, standard
				Native.FileMode.Open,                             // open existing
				Native.FileAttributes.BackupSemantics,            // backup semantics, required to open a directory
				IntPtr.Zero                                       //use for copy from existing handles
				)
			)
			{
				if (handleDrive.IsInvalid)
				{
					winError = Marshal.GetLastWin32Error();
					return (winError == 0);
				}
				// get volume informations
				uint dwBytesReturned = 0;
				NTFS_FILE_RECORD_INPUT_BUFFER nfrib = new NTFS_FILE_RECORD_INPUT_BUFFER();
				FreeSpaceHandling.NTFS_VOLUME_DATA_BUFFER nvdb = new FreeSpaceHandling.NTFS_VOLUME_DATA_BUFFER();
				if (!Native.DeviceIoControl(handleDrive, FreeSpaceHandling.FSCTL_GET_NTFS_VOLUME_DATA, IntPtr.Zero, 0, (IntPtr)(&nvdb), (uint)sizeof(FreeSpaceHandling.NTFS_VOLUME_DATA_BUFFER),
					ref dwBytesReturned, IntPtr.Zero))
				{
					// DeviceIoControl: error get NTFS volume data
					winError = Marshal.GetLastWin32Error();
					return (winError == 0);
				}
				// The record number found is the target that new records must reach.
				winError = FreeSpaceHandling.SearchLastUnusedRecordNumber(handleDrive, &nfrib, ref nvdb);
				if (winError != 0) return false;

				DirectoryInfo dummyDirectory = null;
				try
				{
					// generate a cutom DirectorySecurity object to avoid redirection from the system to its default redirection on ACLs
					var descriptor = "O:BAG:BAD:P(A;CIOI;FA;;;SY)(A;CIOI;FA;;;BA)";
					var rsd = new RawSecurityDescriptor(descriptor);
					// 1024 bytes is taken as large enough for this short descriptor; GetBinaryForm
					// throws if it is not.
					var rawsd = new byte[1024];
					rsd.GetBinaryForm(rawsd, 0);

					var security = new DirectorySecurity();
					security.SetSecurityDescriptorBinaryForm(rawsd);

					// create working directory
					var dummyDirName = Path.Combine(drive.RootDirectory.FullName, "clean_mft_dir.sfw");
					dummyDirectory = Directory.CreateDirectory(dummyDirName, security);
					var oldestRecordNumber = nfrib.FileReferenceNumber;
					var recordNumber = OverwriteNextRecord(handleDrive, dummyDirectory.FullName, nvdb.BytesPerFileRecordSegment, deletionMethod);

					// make more directory and files until we are at the end of the NTFS Master File Table
					// of enought space is overwritten
					while (recordNumber < oldestRecordNumber || 0 == recordNumber)
					{
						recordNumber = OverwriteNextRecord(handleDrive, dummyDirectory.FullName, nvdb.BytesPerFileRecordSegment, deletionMethod);
					}
				}
				catch
				{
					// Any exception counts as failure, but the working directory is still deleted
					// in finally.
					winError = -1;
				}
				finally
				{
					if (dummyDirectory != null)
					{
						if (dummyDirectory.Exists)
						{
							// delete dummy directory
							dummyDirectory.Delete(true);
						}
					}
				}
			}
			return (winError == 0);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct ATTRIBUTE_COMMON_HEADER
		{
			public uint AttrType;
			public uint AttrLength;
		};
	}
}
