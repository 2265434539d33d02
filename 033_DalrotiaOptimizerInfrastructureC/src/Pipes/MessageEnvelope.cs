/*
 * Turns a Message into text of the form "<type name>:<JSON>" with Json.NET and rebuilds it by
 * resolving the prefix back to a Type. Names registered through AdditionalTypes are found
 * directly. Any other name is expected as "<assembly hash>#<type name>" and is looked up in the
 * assemblies remembered from registered types, then cached. Both lookup tables are static and
 * shared across the process. Types from assemblies never registered through AdditionalTypes cannot
 * be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Newtonsoft.Json;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    /// <summary>
    /// Serialized wrapper of a message. Contains type information to allow serialization/deserialization between applications using the same assemblies.
    /// </summary>
    [Serializable]
    public class MessageEnvelope
    {
        /// <summary>
        /// Actual message object. Serialized/deserialized together with its type name.
        /// </summary>
        public Message Message { get; set; }

        /// <summary>
        /// Maps friendly names to types; AdditionalTypes replaces it, and FindOrAdd adds types it
        /// resolves.
        /// </summary>
        private static Dictionary<string, Type> m_additionalTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Keyed by the hash code of an assembly's full name. It is never reset, so assemblies from
        /// earlier AdditionalTypes calls stay known.
        /// </summary>
        private static Dictionary<int, Assembly> m_assemblies = new Dictionary<int, Assembly>();

        /// <summary>
        /// Pre-register types of messages to serialize/deserialize.
        /// </summary>
        /// <param name="additionalTypes"></param>
        public static void AdditionalTypes(Type[] additionalTypes)
        {
            // Each call discards the types registered earlier but keeps the remembered assemblies.
            m_additionalTypes = new Dictionary<string, Type>();
            foreach (var type in additionalTypes)
            {
                // For duplicate friendly names, the first type is kept and the later ones only
                // produce a warning.
                if (!m_additionalTypes.ContainsKey(type.GetFriendlyName()))
                {
                    m_additionalTypes.Add(type.GetFriendlyName(), type);
                    // store assemly from type to not use GetType( ,true) later on, since that will load the assemlby anyway
                    var ass = type.Assembly;
                    if (!m_assemblies.ContainsKey(ass.FullName.GetHashCode()))
                    {
                        m_assemblies[ass.FullName.GetHashCode()] = ass;
                    }
                }
                else
                {
                    Log.Warning(LogModule.dpInfra, "Serializer AdditionalTypes - type already exists: " + type.GetFriendlyName());
                }
            }
        }

        /// <summary>
        /// Example: for "123#Ns.Msg" that is not registered, the hash prefix is 123; if an assembly
        /// was stored under 123, "Ns.Msg" is looked up in it and cached.
        /// </summary>
        private static Type FindOrAdd(string typeName, string msg)
        {
            Type type = null;
            if (m_additionalTypes.ContainsKey(typeName))
            {
                type = m_additionalTypes[typeName];
            }
            else
            {
                // not in dictionary because no known type, then find type in assembly and add to dictionary
                var typeStart = typeName.IndexOf('#');
                // A name without '#' gives an index of -1, so Substring throws
                // ArgumentOutOfRangeException, and a non-numeric prefix makes int.Parse throw
                // FormatException. Deserialize does not catch either of these.
                var assemBlyHash = typeName.Substring(0, typeStart);
                var assemblyHashVal = int.Parse(assemBlyHash);
                if (m_assemblies.ContainsKey(assemblyHashVal))
                {
                    var ass = m_assemblies[assemblyHashVal];
                    var typeStr = typeName.Substring(typeStart + 1);
                    // Assembly.GetType returns null for an unknown name. That type is then not
                    // cached and the envelope's Message stays null.
                    type = ass.GetType(typeStr);
                    if (type != null)
                    {
                        // put type in dictionary for next time
                        m_additionalTypes.Add(type.GetFriendlyName(), type);
                    }
                }
                else
                {
                    Log.Error(LogModule.dpInfra, "Deserialize - seializable type not found: " + typeName + " in " + msg);
                }
            }
            return type;
        }

        /// <summary>
        /// Deserialize json message frame to .Net object using Json.NET.
        /// </summary>
        /// <param name="msg">JsonString in the message envelope format generated with MessageEnvelope.Serialize()</param>
        /// <returns>Deserialized MessageEnvelope object</returns>
        /// <exception cref="InvalidOperationException">message can not be deserialized</exception>
        public static MessageEnvelope Deserialize(string msg)
        {
            var envl = new MessageEnvelope();
            var idx = msg.IndexOf(":");
            // The first colon splits the text, so the type part must be non-empty and at least one
            // character must follow it. For example, "T:{}" gives type "T" and body "{}", and JSON
            // colons after the first do no harm.
            if (idx > 0 && idx < msg.Length - 1)
            {
                var typeName = msg.Substring(0, idx);
                try
                {
                    var type = FindOrAdd(typeName, msg);
                    if (type != null)
                    {
                        envl.Message = (Message)Newtonsoft.Json.JsonConvert.DeserializeObject(msg.Substring(idx + 1), type);
                    }
                }
                catch (System.InvalidOperationException inEx)
                {
                    Log.Error(LogModule.dpInfra, "Exception in serializer.Deserialize");
                    throw inEx;
                }
            }
            else
            {
                Log.Error(LogModule.dpInfra, "Deserialize - invalid message (invalid type specifier): " + msg);
            }
            // The envelope comes back with a null Message for a malformed prefix or an unresolved
            // type, so callers must check Message.
            return envl;
        }
        /// <summary>
        /// Serialize .Net object to Json using Json.NET.
        /// </summary>
        /// <returns>JsonString in the message envelope format</returns>
        /// <exception cref="InvalidOperationException">circular reference</exception>
        /// <exception cref="ArgumentException">recusion limit reached ( > 100 )</exception>
        /// <exception cref="Exception">all other exceptions</exception>
        public string Serialize()
        {
            if (Message == null)
            {
                Log.Error(LogModule.dpInfra, "Serialize - invalid Message");
                // "{}" contains no colon, so Deserialize would reject it as having an invalid type
                // specifier.
                return "{}";
            }
            var type = Message.GetType();
            try
            {
                // The prefix is the friendly name of the runtime type, so the receiver must be
                // able to resolve that same name through FindOrAdd.
                string ret = type.GetFriendlyName() + ":" + Newtonsoft.Json.JsonConvert.SerializeObject(Message);
                return ret;
            }
            catch (InvalidOperationException)
            {
                Log.Error(LogModule.dpInfra, "Exception in _serializer.Serialize - circular reference?");
                throw;
            }
            catch (ArgumentException)
            {
                Log.Error(LogModule.dpInfra, "Exception in _serializer.Serialize - recursion limit reached (100)?");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.dpInfra, "Exception in _serializer.Serialize: " + ex.Message);
                throw;
            }
        }
    }
}
