/*
 * Groups an interval and a timeout integer, copied by value as a struct.
 */
namespace Dalrotia.OE.Communicator
{
	internal struct PollingValues
	{
		internal int Interval;
		internal int Timeout;
	}
}
