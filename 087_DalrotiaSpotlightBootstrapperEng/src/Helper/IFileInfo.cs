/*
 * Read-only file metadata: name, full path, byte length and last write time.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	public interface IFileInfo
	{
		string Name { get; }

		string FullName { get; }

		long Length { get; }

		DateTime LastWriteTime { get; }
	}
}
