/*
 * Extension helpers that turn Message objects into envelope strings and back, and keep
 * MessageEnvelope's name-to-type table filled with [Serializable] types. The static constructor
 * registers this assembly's public ones on first use of the class, and RegisterAdditionalTypes
 * merges in another assembly's.
 */
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public static class ContractExtensions
	{
		public static Type[] m_additionalTypes
		{
			get;
			set;
		}

		static ContractExtensions()
		{
			try
			{
				m_additionalTypes = (from t in getSerializableTypes(Assembly.GetAssembly(typeof(ContractExtensions)))
				where t.IsPublic
				select t).ToArray();
				MessageEnvelope.AdditionalTypes(m_additionalTypes.ToArray());
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.PipeClient, "CreateXml " + ex.Message);
				throw;
			}
		}

		public static void RegisterAdditionalTypes(this Assembly asm)
		{
			// Union drops types already present; unlike the constructor this also adds non-public
			// types, and the whole set is passed again because AdditionalTypes rebuilds its table
			// from scratch.
			m_additionalTypes = (from t in m_additionalTypes.Union(getSerializableTypes(asm))
			select t).ToArray();
			MessageEnvelope.AdditionalTypes(m_additionalTypes);
		}

		private static Type[] getSerializableTypes(Assembly asm)
		{
			return (from t in asm.GetTypes()
			where t.GetCustomAttributes(typeof(SerializableAttribute), inherit: true).Any()
			select t).ToArray();
		}

		/// <summary>
		/// On failure the exception text is returned in place of the serialized message instead of
		/// being thrown.
		/// </summary>
		public static string CreateXml(this Message message)
		{
			try
			{
				MessageEnvelope message2 = new MessageEnvelope
				{
					Message = message
				};
				return message2.Serialize();
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.PipeClient, "CreateXml " + ex.Message);
				return ex.ToString();
			}
		}

		/// <summary>
		/// Null or empty input maps to NotConnected. A reply of the wrong type that is an Error
		/// response throws inside the try and, like any other cast or parse failure, comes back as
		/// a new T with Error; a null message casts to null and is returned as null.
		/// </summary>
		public static T CreateResponse<T>(this string xml) where T : DefaultResponse, new()
		{
			if (xml == null || "".Equals(xml))
			{
				Log.Error(LogModule.PipeClient, "CreateResponse null/empty xml data <" + typeof(T).FullName + ">");
				T result = Activator.CreateInstance<T>();
				result.Response = EResponse.NotConnected;
				return result;
			}
			try
			{
				Message message = MessageEnvelope.Deserialize(xml).Message;
				if (!(message is T))
				{
					Log.Error(LogModule.PipeClient, "Communication Error (Response type mismatch)! Client/Server version? " + xml);
					if (message is DefaultResponse && (message as DefaultResponse).Response == EResponse.Error)
					{
						throw new Exception("Communication Error (Response type mismatch)! Client/Server version? " + xml);
					}
				}
				return (T)message;
			}
			catch (Exception)
			{
				Log.Error(LogModule.PipeClient, "CreateResponse Deserialize error <" + typeof(T).FullName + ">: " + xml);
				T result2 = Activator.CreateInstance<T>();
				result2.Response = EResponse.Error;
				return result2;
			}
		}

		public static MessageEnvelope Wrap(this string xml)
		{
			return MessageEnvelope.Deserialize(xml);
		}
	}
}
