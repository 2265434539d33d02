/*
 * Wraps one Message and converts it to and from the text form "TypeName:json", using Json.NET for
 * the body and a static table from short type name to type for the way back. The table has to be
 * filled through AdditionalTypes before Deserialize can resolve anything.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Newtonsoft.Json;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	[Serializable]
	public class MessageEnvelope
	{
		private static Dictionary<string, Type> m_additionalTypes
		{
			get;
			set;
		}

		public Message Message
		{
			get;
			set;
		}

		/// <summary>
		/// Replaces the whole table; keys are short names, so when two types share a name the first
		/// one wins and the other is only logged.
		/// </summary>
		public static void AdditionalTypes(Type[] additionalTypes)
		{
			m_additionalTypes = new Dictionary<string, Type>();
			foreach (Type type in additionalTypes)
			{
				if (!m_additionalTypes.ContainsKey(type.Name))
				{
					m_additionalTypes.Add(type.Name, type);
				}
				else
				{
					Log.Warning(LogModule.PipeClient, "Serializer AdditionalTypes - type already exists: " + type.Name);
				}
			}
		}

		public static MessageEnvelope Deserialize(string msg)
		{
			MessageEnvelope messageEnvelope = new MessageEnvelope();
			// The type name is the text before the first ':', and both it and the body must be
			// non-empty; a bad prefix or unknown name logs and returns an envelope whose Message
			// is null.
			int num = msg.IndexOf(":");
			if (num > 0 && num < msg.Length - 1)
			{
				string text = msg.Substring(0, num);
				if (m_additionalTypes.ContainsKey(text))
				{
					try
					{
						Type type = m_additionalTypes[text];
						messageEnvelope.Message = (Message)JsonConvert.DeserializeObject(msg.Substring(num + 1), type);
						return messageEnvelope;
					}
					catch (InvalidOperationException ex)
					{
						Log.Error(LogModule.PipeClient, "Exception in serializer.Deserialize");
						throw ex;
					}
				}
				Log.Error(LogModule.PipeClient, "Deserialize - serializable type not found: " + text + " in " + msg);
			}
			else
			{
				Log.Error(LogModule.PipeClient, "Deserialize - invalid message (invalid type specifier): " + msg);
			}
			return messageEnvelope;
		}

		public string Serialize()
		{
			if (Message == null)
			{
				Log.Error(LogModule.PipeClient, "Serialize - invalid Message");
				// This placeholder has no ':' and is rejected by Deserialize.
				return "{}";
			}
			Type type = Message.GetType();
			try
			{
				string str = JsonConvert.SerializeObject(Message);
				// Example: an EmptyArgs message becomes "EmptyArgs:" followed by its JSON.
				return type.Name + ":" + str;
			}
			catch (InvalidOperationException)
			{
				Log.Error(LogModule.PipeClient, "Exception in _serializer.Serialize - circular reference?");
				throw;
			}
			catch (ArgumentException)
			{
				Log.Error(LogModule.PipeClient, "Exception in _serializer.Serialize - recursion limit reached (100)?");
				throw;
			}
			catch (Exception ex3)
			{
				Log.Error(LogModule.PipeClient, "Exception in _serializer.Serialize: " + ex3.Message);
				throw;
			}
		}
	}
}
