/*
 * Declares the entry points into a native defragmenter library, for starting a run on one volume
 * with stage, progress and log callbacks, stopping it, and reading statistics as text.
 */
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;


namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
	internal class MyDefragNative
	{
		/// <summary>
		/// Members are numbered by position, so reordering them changes the stage values exchanged
		/// with the native library.
		/// </summary>
		public enum StageType
		{
			Start,
			MoveDownFill,
			FastFill,
			ForcedFill,
			DefragmentFull,
			DefragmentFast,
			MoveToEndOfDisk,
			MoveUpToZone,
			LoadListOfUnmovableFiles,
			ScanForContiguousFragments,
			AnalyzeVolume,
			ImportListFromFile,
			DoSortedPlacement,
			ImportListFromProgramHints,
			AnalyzeNtfsVolume2,
			End
		}

		/// <summary>
		/// The callback delegates are handed to native code, so they must stay referenced for the
		/// whole run or the garbage collector may reclaim them.
		/// </summary>
		[DllImport(@"Dalrotia.SystemSpeedup.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl,
			CharSet = CharSet.Unicode)]
		public static extern bool Start(char volume, DefragmenterMode mode, int debugLevel, OnNextStageHandler stageCB,
			OnProgressHandler progressCB, OnLogHandler logCB);

		[DllImport(@"Dalrotia.SystemSpeedup.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl,
			CharSet = CharSet.Unicode)]
		public static extern int Stop();

		[DllImport(@"Dalrotia.SystemSpeedup.Core.Defrag.dll", CallingConvention = CallingConvention.Cdecl,
			CharSet = CharSet.Unicode)]
		public static extern void GetStatistics(
			[MarshalAs(UnmanagedType.LPWStr)] string Input,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder Output,
			uint OutputLength);
	}
}
