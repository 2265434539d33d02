/*
 * Declares criteria numbered 0 to 6 for registry checks, and the registry root hives as the Win32
 * predefined HKEY handle values read as signed 32-bit integers.
 */
using System; using System.IO;
namespace Dalrotia.Optimizer.Analyzer {
	
	public enum RegistryCheckCriterion {
		EmptyKey = 0,
		EmptyValue = 1,
		NotCheckValueLocalFileExists = 2,
		NotCheckNameLocalFileExists = 3,
		NotCheckSourceFolder = 4,
		NotCheckTypeIdValid = 5,
		NotCheckAppIdExists = 6
	}

	public enum RegistryHive : int {
		ClassesRoot = -2147483648,
		CurrentUser = -2147483647,
		LocalMachine = -2147483646,
		Users = -2147483645,
		PerformanceData = -2147483644,
		CurrentConfig = -2147483643,
		DynData = -2147483642,
	}

}
