/*
 * Message without payload, used when a request needs only its method name.
 */
using System;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	[Serializable]
	public class EmptyArgs : Message
	{
	}
}
