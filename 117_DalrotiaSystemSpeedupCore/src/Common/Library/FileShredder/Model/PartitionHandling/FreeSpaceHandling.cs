/*
 * Wipes a volume's free space by moving a hidden, delete-on-close file onto free cluster runs and
 * overwriting it there. It also holds a helper that searches NTFS file records. Clean gathers
 * sizes, creates and fills the file, and finds its largest extent with GetLargestExtend.
 * TraverseBitmap then walks the volume bitmap in chunks, ProcessBitmapBlock splits each chunk into
 * free runs, and MoveFile moves and overwrites the extent run by run. One MoveData value, captured
 * by Clean's lambdas, carries the volume, file, extent and restart cluster across these calls, and
 * NotifyListeners turns cluster counts into progress.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling
{
	public static class FreeSpaceHandling
	{
		/// <summary>
		/// Output of FSCTL_GET_RETRIEVAL_POINTERS with room for exactly one extent (NextVcn, Lcn),
		/// so each call reports one extent and ERROR_MORE_DATA signals that more follow; sequential
		/// layout pads the int count to 8 bytes before StartingVcn.
		/// </summary>
		private struct RetrievalPointersBuffer
		{
			public readonly int ExtentCount;
			public readonly long StartingVcn;
			public readonly long NextVcn;
			public readonly long Lcn;
		}

		private struct StartingVcnInputBuffer
		{
			public long StartingVcn;
		}

		/// <summary>
		/// Input for FSCTL_MOVE_FILE: the file handle, the first file cluster (VCN) to move, the
		/// target volume cluster (LCN) and how many clusters to move.
		/// </summary>
		private struct MoveFileData
		{
			public IntPtr File;
			public long StartingVcn;
			public long StartingLcn;
			public uint ClusterCount;
		}

		private struct StartingLcnInputBuffer
		{
			public long StartingLcn;
		}

		/// <summary>
		/// Output of FSCTL_GET_VOLUME_BITMAP: a 16-byte header (first LCN covered, clusters from
		/// there to the volume end) followed by a fixed bitmap with one bit per cluster, so one
		/// call covers at most 8 × 0x00200000 = 16,777,216 clusters.
		/// </summary>
		private struct VolumeBitmapBuffer
		{
			public long StartingLcn;
			public long BitmapSize;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = VolumeBitmapBufferSize)]
			public byte[] Buffer;
		}

		/// <summary>
		/// Called once per bitmap chunk with its number of valid bits and the LCN it was requested
		/// from; returning false aborts the traversal, and a non-zero restartOffset makes the next
		/// request start at that LCN.
		/// </summary>
		private delegate bool TraverseOnBlockDelegate(ref VolumeBitmapBuffer bitmap, uint bitmapClusterCount,
			long offset, ref long restartOffset);

		/// <summary>
		/// Public so NtfsHandling can fill it through FSCTL_GET_NTFS_VOLUME_DATA and pass it to
		/// SearchLastUnusedRecordNumber, which reads MftValidDataLength and
		/// BytesPerFileRecordSegment.
		/// </summary>
		public struct NTFS_VOLUME_DATA_BUFFER
		{
			public long VolumeSerialNumber;
			public long NumberSectors;
			public long TotalClusters;
			public long FreeClusters;
			public long TotalReserved;
			public uint BytesPerSector;
			public uint BytesPerCluster;
			public uint BytesPerFileRecordSegment;
			public uint ClustersPerFileRecordSegment;
			public long MftValidDataLength;
			public long MftStartLcn;
			public long Mft2StartLcn;
			public long MftZoneStart;
			public long MftZoneEnd;
		}

		/// <summary>
		/// State shared by Clean's callbacks and MoveFile: the dummy file's extent (FileVcn,
		/// FileClusterCount), the current free run (VolumeLcn, VolumeFreeClusterCount) and
		/// RestartLcn, which MoveFile sets to tell the bitmap walk where to resume.
		/// </summary>
		private struct MoveData
		{
			public DeletionMethod Method;
			public SafeFileHandle Volume;
			public FileStream File;
			public long FileVcn;
			public uint FileClusterCount;
			public long VolumeLcn;
			public uint VolumeFreeClusterCount;
			public long RestartLcn;
			public uint ClusterSize;
		}

		private const int FSCTL_GET_RETRIEVAL_POINTERS = 0x00090073;
		private const int FSCTL_MOVE_FILE = 0x00090074;
		private const int FSCTL_GET_VOLUME_BITMAP = 0x0009006F;
		private const int ERROR_HANDLE_EOF = 0x000000026;
		private const int ERROR_MORE_DATA = 0x0000000EA;
		private const int ERROR_ACCESS_DENIED = 0x000000005;
		private const int NO_ERROR = 0x000000000;
		private const int DefClustersPerRound = 0x01000000;
		private const int VolumeBitmapBufferSize = 0x00200000;

		public const uint FSCTL_GET_NTFS_VOLUME_DATA = 0x00090064;
		public const uint FSCTL_GET_NTFS_FILE_RECORD = 0x00090068;

		[DllImport("advapi32.dll", EntryPoint = "ConvertStringSecurityDescriptorToSecurityDescriptor",
			SetLastError = true)]
		private static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
			string StringSecurityDescriptor,
			uint StringSDRevision,
			out IntPtr SecurityDescriptor,
			out UIntPtr SecurityDescriptorSize
		);

		/// <summary>
		/// Used space is total minus the value taken as free, e.g. 500 GB total and 120 GB free
		/// give 380 GB; the outputs stay untouched when the call fails.
		/// </summary>
		private static bool TryGetDiskUsage(char partition, ref long totalSpace, ref long freeSpace, ref long usedSpace)
		{
			var totalBytes = 0UL;
			var freeBytesAvailable = 0UL;
			var totalFreeBytes = 0UL;

			if (Native.GetDiskFreeSpaceEx(VolumeHandling.GetDevicePath(partition, true), out totalFreeBytes,
				out totalBytes, out freeBytesAvailable))
			{
				totalSpace = (long) totalBytes;
				freeSpace = (long) freeBytesAvailable;
				usedSpace = (long) (totalBytes - freeBytesAvailable);
				return true;
			}
			return false;
		}

		private static bool TryGetFreeSpace(char partition, ref long freeSpace)
		{
			long totalBytes = 0;
			long freeSize = 0;

			return TryGetDiskUsage(partition, ref totalBytes, ref freeSpace, ref freeSize);
		}

		private static bool TryGetTotalSize(char partition, ref long totalSize)
		{
			long freeBytes = 0;
			long freeSize = 0;

			return TryGetDiskUsage(partition, ref totalSize, ref freeBytes, ref freeSize);
		}

		/// <summary>
		/// Moves the dummy file's extent onto the current free run piece by piece and overwrites it
		/// there. Each piece is at most FileClusterCount clusters; e.g. a 300-cluster run at LCN
		/// 1000 with a 128-cluster extent moves 128 to LCN 1000, 128 to 1128, then 44 to 1256,
		/// leaving VolumeFreeClusterCount at 0.
		/// </summary>
		private static bool MoveFile(ref MoveData data)
		{
			var success = data.File.SafeFileHandle != null;

			if (!success)
				return false;

			var file = new MoveFileData
			{
				File = data.File.SafeFileHandle.DangerousGetHandle(),
				StartingVcn = data.FileVcn,
				StartingLcn = 0,
				ClusterCount = 0
			};
			// One unmanaged copy of MoveFileData is reused for every piece; only StartingLcn and
			// ClusterCount change before each re-marshal.
			var size = Marshal.SizeOf(typeof(MoveFileData));
			var mem = Marshal.AllocHGlobal(size);

			try
			{
				var left = data.VolumeFreeClusterCount;
				uint processed = 0;

				do
				{
					var clusters = Math.Min(left - processed, data.FileClusterCount);

					file.StartingLcn = data.VolumeLcn;
					file.ClusterCount = clusters;
					Marshal.StructureToPtr(file, mem, false);

					uint numBytesReturned = 0;

					if (!Native.DeviceIoControl(data.Volume, FSCTL_MOVE_FILE,
						mem, (uint) size, IntPtr.Zero, NO_ERROR, ref numBytesReturned, IntPtr.Zero))
					{
						// Access denied means the target clusters cannot take the move; the
						// cluster after the run goes back to the caller as RestartLcn and the rest
						// of the run is skipped, which still counts as success.
						if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
						{
							data.RestartLcn = data.VolumeLcn + data.VolumeFreeClusterCount;
							break;
						}

						success = false;
						break;
					}

					try
					{
						// Passes the moved clusters' byte offset, FileVcn × ClusterSize, and byte
						// length, clusters × ClusterSize; e.g. VCN 16 with 4096-byte clusters and
						// 128 clusters gives offset 65,536 and 524,288 bytes. Flush(true) pushes
						// the data to disk before the extent moves again.
						data.Method.OverwriteWithPasses(data.File, data.FileVcn * data.ClusterSize,
							data.File.Length, clusters * data.ClusterSize,
							PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
						data.File.Flush(true);
					}
					catch
					{
						// An overwrite exception stops this run and makes MoveFile, and in turn
						// the traversal, report failure.
						success = false;
						break;
					}

					processed += clusters;
					data.VolumeLcn += clusters;
					data.VolumeFreeClusterCount -= clusters;
				} while (data.VolumeFreeClusterCount > 0);
			}
			finally
			{
				Marshal.FreeHGlobal(mem);
			}

			return success;
		}

		/// <summary>
		/// Walks the file's extents one FSCTL_GET_RETRIEVAL_POINTERS call at a time, feeding each
		/// NextVcn back as the next StartingVcn, and keeps the longest extent, e.g. extents VCN
		/// 0–16 and 16–256 leave VCN 16 with 240 clusters. ERROR_HANDLE_EOF ends the walk, other
		/// errors except ERROR_MORE_DATA throw Win32Exception, and false means no extent was found.
		/// </summary>
		private static bool GetLargestExtend(SafeFileHandle dummyFile, ref long dummyVcn, ref uint dummyClusterCount)
		{
			// input buffer
			var input = new StartingVcnInputBuffer
			{
				StartingVcn = 0
			};
			var inputSize = Marshal.SizeOf(typeof(StartingVcnInputBuffer));
			var inputMem = Marshal.AllocHGlobal(inputSize);

			Marshal.StructureToPtr(input, inputMem, false);

			// output buffer
			var output = new RetrievalPointersBuffer();
			var outputSize = Marshal.SizeOf(typeof(RetrievalPointersBuffer));
			var outputMem = Marshal.AllocHGlobal(outputSize);

			Marshal.StructureToPtr(output, outputMem, false);

			try
			{
				int lastError;

				do
				{
					uint numBytesReturned = 0;

					Native.DeviceIoControl(dummyFile, FSCTL_GET_RETRIEVAL_POINTERS,
						inputMem, (uint) inputSize,
						outputMem, (uint) outputSize,
						ref numBytesReturned, IntPtr.Zero);
					// The call's return value is ignored; the outcome is judged by the last Win32
					// error alone.
					lastError = Marshal.GetLastWin32Error();

					switch (lastError)
					{
						case ERROR_HANDLE_EOF:
							break;
						case NO_ERROR:
						case ERROR_MORE_DATA:
							input =
								(StartingVcnInputBuffer)
								Marshal.PtrToStructure(inputMem, typeof(StartingVcnInputBuffer));
							output =
								(RetrievalPointersBuffer)
								Marshal.PtrToStructure(outputMem, typeof(RetrievalPointersBuffer));
							input.StartingVcn = output.NextVcn;
							Marshal.StructureToPtr(input, inputMem, false);
							var extendClusterCount = output.NextVcn - output.StartingVcn;

							if (extendClusterCount > dummyClusterCount)
							{
								dummyClusterCount = (uint) extendClusterCount;
								dummyVcn = output.StartingVcn;
							}
							break;
						default:
							throw new Win32Exception(lastError);
					}
				} while (lastError != ERROR_HANDLE_EOF);
			}
			finally
			{
				Marshal.FreeHGlobal(outputMem);
				Marshal.FreeHGlobal(inputMem);
			}

			return dummyClusterCount != 0;
		}

		/// <summary>
		/// Fetches the volume bitmap in chunks from LCN 0 and hands each to onBlock until the next
		/// start reaches totalNumberOfClusters; returns false if a request fails with anything but
		/// ERROR_MORE_DATA or if onBlock returns false.
		/// </summary>
		private static bool TraverseBitmap(SafeFileHandle volume, uint totalNumberOfClusters,
			TraverseOnBlockDelegate onBlock)
		{
			var success = true;

			// volume bitmap buffer
			var size = Marshal.SizeOf(typeof(VolumeBitmapBuffer));
			var mem = Marshal.AllocHGlobal(size);

			try
			{
				uint startingClusterOfIteration = 0;

				do
				{
					// input buffer
					var inputBuffer = new StartingLcnInputBuffer
					{
						StartingLcn = startingClusterOfIteration
					};
					var inputMemorySize = Marshal.SizeOf(typeof(StartingLcnInputBuffer));
					var inputMemory = Marshal.AllocHGlobal(inputMemorySize);
					Marshal.StructureToPtr(inputBuffer, inputMemory, false);

					uint numBytesReturned = 0;

					var ret = Native.DeviceIoControl(volume, FSCTL_GET_VOLUME_BITMAP,
						inputMemory, (uint) inputMemorySize,
						mem, (uint) size,
						ref numBytesReturned, IntPtr.Zero);
					var lastError = Marshal.GetLastWin32Error();

					if (!ret && lastError != 0 && lastError != ERROR_MORE_DATA)
					{
						success = false;
						break;
					}

					var bitmap =
						(VolumeBitmapBuffer) Marshal.PtrToStructure(mem, typeof(VolumeBitmapBuffer));

					Marshal.FreeHGlobal(inputMemory);

					// Valid bits are the bytes returned minus the 16-byte header, times 8; e.g.
					// 1,040 bytes give 8,192 clusters, cut to BitmapSize when the volume ends
					// sooner.
					var clusters = ((uint) numBytesReturned - sizeof(long) * 2) * 8;

					// we might have data the real volume cannot take, use real cluster size
					if (clusters > bitmap.BitmapSize)
						clusters = (uint) bitmap.BitmapSize;

					long restartOffset = 0;

					if (!onBlock.Invoke(ref bitmap, clusters, startingClusterOfIteration, ref restartOffset))
					{
						success = false;
						break;
					}

					// A restart from onBlock re-requests the bitmap at that LCN; otherwise the
					// next chunk starts right after this one's bits.
					if (restartOffset != 0)
						startingClusterOfIteration = (uint) restartOffset;
					else
						startingClusterOfIteration = (uint) inputBuffer.StartingLcn + clusters;
				} while (startingClusterOfIteration < totalNumberOfClusters);
			}
			finally
			{
				Marshal.FreeHGlobal(mem);
			}

			return success;
		}

		private delegate bool BitmapOnBlockDelegate(long freeLcnStart, uint freeClustersCount, ref long restartOffset);

		/// <summary>
		/// Scans from the requested offset, taken relative to the chunk's StartingLcn; bit i%8 of
		/// byte i/8 is cluster StartingLcn + i, and a set bit means in use. A run of clear bits
		/// goes to onBlock when a set bit ends it or the chunk ends; e.g. bits 1,0,0,0,1 at
		/// StartingLcn 100 report LCN 101 with 3 clusters. A non-zero restartOffset stops the scan.
		/// </summary>
		private static bool ProcessBitmapBlock(ref VolumeBitmapBuffer bitmap, uint bitmapLength, long offset,
			ref long restartOffset, BitmapOnBlockDelegate onBlock)
		{
			long freeLcnStart = 0;
			uint freeClustersCount = 0;

			for (var i = (uint) (offset - bitmap.StartingLcn); i < bitmapLength; ++i)
			{
				var bitPosition = bitmap.Buffer[i/8];
				var marginFactor = 1 << (int) (i%8);

				if ((bitPosition & marginFactor) != 0)
				{
					if (freeClustersCount > 0)
					{
						if (onBlock.Invoke(freeLcnStart, freeClustersCount, ref restartOffset) == false)
							return false;

						// Reset before the restart check so the trailing report below is not
						// repeated after a break.
						freeClustersCount = 0;

						if (restartOffset != 0)
							break;
					}
				}
				else
				{
					if (freeClustersCount == 0)
						freeLcnStart = bitmap.StartingLcn + i;

					++freeClustersCount;
				}

			}
			if (freeClustersCount != 0)
			{
				if (onBlock.Invoke(freeLcnStart, freeClustersCount, ref restartOffset) == false)
					return false;
			}

			return true;
		}

		/// <summary>
		/// The file is hidden, unshared and delete-on-close, so it disappears once its handles
		/// close; the 1-byte stream buffer sends writes straight to the handle.
		/// </summary>
		private static bool TryCreateDummyFile(string fileName, out SafeFileHandle handle, out FileStream stream)
		{
			stream = null;
			handle = Native.CreateFile(fileName,
				Native.FileAccess.GenericAll,
				Native.FileShare.None,
				IntPtr.Zero,
				Native.FileMode.Create,
				Native.FileAttributes.Hidden | Native.FileAttributes.SequentialScan |
				Native.FileAttributes.DeleteOnClose,
				IntPtr.Zero);

			if (handle.IsInvalid)
				return false;

			stream = new FileStream(handle, System.IO.FileAccess.ReadWrite, 1);
			return true;
		}


		/// <summary>
		/// Overwrites the partition's free clusters in a fixed order: read sizes, create and write
		/// the dummy file so it owns allocated clusters, find its largest extent, then walk the
		/// bitmap moving that extent onto free runs. Any failure returns false, and the finally
		/// block closes the volume and stream.
		/// </summary>
		public static bool Clean(char partition, DeletionMethod deletionMethod,
			DeletionMethod.ProgressEventHandler progress)
		{
			var volume = VolumeHandling.Open(partition, Native.FileAccess.GenericAll);

			if (volume.IsInvalid || deletionMethod == null)
			{
				Log.Error(LogModule.FileShredder, string.Format("Invalid arguments for partition {0}", partition));

				return false;
			}

			FileStream stream = null;

			try
			{
				long freeSpace = 0;
				uint clusterSize = 0;
				long diskSize = 0;

				if (!TryGetFreeSpace(partition, ref freeSpace) ||
				    !VolumeHandling.TryGetClusterSize(partition, ref clusterSize) ||
				    !TryGetTotalSize(partition, ref diskSize))
				{
					Log.Error(LogModule.FileShredder, string.Format("Failed to get drive information for {0}", partition));

					return false;
				}

				var dummyFile = string.Format(@"\\.\{0}:\shred.sfw", partition);

				// The smaller of 1 MiB and the free space; writing it gives the file the clusters
				// that GetLargestExtend looks for.
				var largerThan1MB = Math.Min(0x100000, freeSpace);

				SafeFileHandle file;

				if (!TryCreateDummyFile(dummyFile, out file, out stream))
				{
					Log.Error(LogModule.FileShredder, @"Failed to create dummy file """ + dummyFile + @"""");

					return false;
				}

				deletionMethod.OverwriteWithPasses(stream, 0, largerThan1MB, long.MaxValue,
					PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
				stream.Flush(true);

				long fileVcn = 0;
				uint fileClusterCount = 0;

				if (!GetLargestExtend(file, ref fileVcn, ref fileClusterCount))
				{
					Log.Error(LogModule.FileShredder, "Failed to get largest extend");

					return false;
				}

				var data = new MoveData
				{
					Method = deletionMethod,
					Volume = volume,
					File = stream,
					FileVcn = fileVcn,
					FileClusterCount = fileClusterCount,
					VolumeLcn = 0,
					VolumeFreeClusterCount = 0,
					RestartLcn = 0,
					ClusterSize = clusterSize
				};
				// Total cluster count by integer division, e.g. 500,000,000,000 bytes with
				// 4096-byte clusters give 122,070,312; it seeds the progress countdown and bounds
				// the traversal.
				long remainingClusters = diskSize/clusterSize; 
				var processedClusters = 0L;

				if (
					!TraverseBitmap(volume, (uint) (diskSize/clusterSize), (ref VolumeBitmapBuffer bitmap, uint bitmapLength, long offset, ref long restartOffset) => {

						// Counts the free clusters handled in this chunk so the remainder can be
						// reported afterwards.
						processedClusters = 0;

						var returnValue = ProcessBitmapBlock(ref bitmap, bitmapLength, offset, ref restartOffset,
							(long freeLcnStart, uint freeClustersCount, ref long restartOffset2) => {

								data.VolumeFreeClusterCount = freeClustersCount;
								data.VolumeLcn = freeLcnStart;
								data.RestartLcn = restartOffset2;

								var returnVal1 = MoveFile(ref data);

								// Hands MoveFile's access-denied restart point back, so
								// ProcessBitmapBlock stops and TraverseBitmap resumes after the
								// run.
								restartOffset2 = data.RestartLcn;
								processedClusters += freeClustersCount;

								NotifyListeners(freeClustersCount, 1, 0, ref remainingClusters, diskSize, clusterSize, progress);

								return returnVal1;

							});

						// Reports the chunk's in-use clusters as done too; e.g. 8,192 bits with
						// 3,000 free report 3,000 through runs and then 5,192, so the countdown
						// spans the whole volume.
						NotifyListeners(bitmapLength - processedClusters, 1, 0, ref remainingClusters, diskSize, clusterSize, progress);

						return returnValue;
					}))
				{
					Log.Error(LogModule.FileShredder, "Failed to traverse bitmap");

					return false;
				}

			}
			finally
			{
				volume.Close();

				if (stream != null)
					stream.Close();
			}

			return true;
		}

		/// <summary>
		/// Subtracts fileClusters minus remainingClusters from the running counter and reports it
		/// in bytes; callers here pass 0, so 1,000 left minus 300 gives 700 clusters, or 2,867,200
		/// bytes at 4096 per cluster. Logging happens even without a handler.
		/// </summary>
		private static void NotifyListeners(long fileClusters, int passes, long remainingClusters,
			ref long progressRemainingClusters, long diskSize, uint clusterSize,
			DeletionMethod.ProgressEventHandler progress)
		{
			Log.Verbose(LogModule.FileShredder,
				String.Format("FileClusters: {0}\t Passes: {1}\t RemainingClusters: {2}", fileClusters, passes, remainingClusters));

			if (progress != null)
			{
				progressRemainingClusters -= fileClusters - remainingClusters;

				var remainingBytes = progressRemainingClusters*clusterSize;

				progress.Invoke(diskSize, 0, remainingBytes);
			}
		}

		/// <summary>
		/// Picks the drive whose root path contains "X:\" and dispatches by DriveFormat: NTFS to
		/// NtfsHandling.CleanMFT, FAT and FAT32 to FatHandling.CleanDirectoryEntries; other formats
		/// or no match do nothing.
		/// </summary>
		public static void CleanFileTable(char partition, DeletionMethod deletionMethod)
		{
		var drive = DriveInfo.GetDrives().FirstOrDefault(dr=>dr.RootDirectory.FullName.Contains($"{partition}:\\"));

		switch (drive?.DriveFormat)
			{
				case "NTFS":
					NtfsHandling.CleanMFT(drive, deletionMethod);
					break;
				case "FAT":
				case "FAT32":
					FatHandling.CleanDirectoryEntries(drive);
					break;
            }
			return;
		}

		/// <summary>
		/// Walks MFT record numbers down from the last one covered by MftValidDataLength, e.g.
		/// 262,144,000 valid bytes with 1,024-byte records start at 255,999. It stops at the first
		/// request whose returned record number differs and leaves that number in pnfrib for the
		/// caller. Returns 0 on that mismatch, the Win32 error if a request fails, and 13 if every
		/// number down to 16 matched.
		/// </summary>
		public static unsafe int SearchLastUnusedRecordNumber(SafeFileHandle driveHandle, NTFS_FILE_RECORD_INPUT_BUFFER* pnfrib, ref NTFS_VOLUME_DATA_BUFFER nvdb)
		{
			uint dwBytesReturned = 0;
			var winError = NO_ERROR;

			// Room for the fixed output header plus one file record segment; the fixed statement
			// pins it for the pointer-based calls.
			var file_record_buffer = new byte[sizeof(NTFS_FILE_RECORD_OUTPUT_BUFFER) + nvdb.BytesPerFileRecordSegment];
			fixed (byte* file_record_buffer_ptr = &file_record_buffer[0])
			{
				var pnfrob = (NTFS_FILE_RECORD_OUTPUT_BUFFER*)file_record_buffer_ptr;
				pnfrib->FileReferenceNumber = (ulong)nvdb.MftValidDataLength / nvdb.BytesPerFileRecordSegment - 1;
				// Reduce extra work by starting from the end of the Master File Table
				do
				{
					if (!Native.DeviceIoControl(driveHandle, FSCTL_GET_NTFS_FILE_RECORD, (IntPtr)pnfrib, (uint)sizeof(NTFS_FILE_RECORD_INPUT_BUFFER),
						(IntPtr)pnfrob, (uint)file_record_buffer.Length, ref dwBytesReturned, IntPtr.Zero))
					{
						// DeviceIoControl: error reading NTFS file record
						winError = Marshal.GetLastWin32Error();
						return winError;
					}
					if (pnfrib->FileReferenceNumber != pnfrob->FileReferenceNumber.FileRecordNumber)
						return winError; // record number did not match

					// next record number!
					pnfrib->FileReferenceNumber--;

				} while (pnfrib->FileReferenceNumber >= 16); //first 16 records are for NTFS/MFT internal use
				winError = 13; // unused MFT record not found!
			}

			return winError;
		}
	}
}
