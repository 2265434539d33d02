/*
 * Message subtype that carries an exception's text as one string.
 */
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public class ExceptionMessage : Message
	{
		public string ExceptionString
		{
			get;
			set;
		}
	}
}
