/*
 * Saves, reads and deletes a user's unsent message strings by delegating to DataStorage, where
 * each message is an entry named "message" under that user's "unsentMessages" property.
 * CreateUnsentMessagesStorage builds one over the default settings file in the app data directory.
 * The internal constructor accepts any path.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator
{
 public class UnsentMessagesStorage : IUnsentMessagesStorage
 {
     private readonly DataStorage dataStorage;

     private UnsentMessagesStorage()
         : this(OeProductInfo.Instance.MakeFullPathInAppDataDirectory(DataStorage.DefaultSettingsFileName))
     {
     }

     /// <summary>
     /// All three operations use this property and entry pair, so changing either makes previously
     /// saved messages unreachable.
     /// </summary>
     private readonly string propertyName = "unsentMessages";
     private readonly string entryName = "message";

     internal UnsentMessagesStorage(string storagePath)
     {
         dataStorage = new DataStorage(storagePath);
     }

     public static IUnsentMessagesStorage CreateUnsentMessagesStorage()
     {
         return new UnsentMessagesStorage();
     }

     public void SaveUnsentMessage(string userId, string unsentMessage)
     {
         dataStorage.AddUserPropertyEntry(userId, propertyName, entryName, unsentMessage);
     }

     public List<string> GetUnsentMessages(string userId)
     {
         return dataStorage.GetAllUserPropertyEntries(userId, propertyName, entryName);
     }

     /// <summary>
     /// The message is identified by its text, so pass the same string that was saved or read back.
     /// </summary>
     public void DeleteUnsentMessage(string userId, string unsentMessage)
     {
         dataStorage.RemoveUserPropertyEntry(userId, propertyName, entryName, unsentMessage);
     }
 }
}
