/*
 * Holds the friends-list message ids and builds a descriptor list on first read. The list pairs
 * each id with the payload type it carries: the list command has none, while the success reply and
 * the event both carry a FriendData array.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface
{
    public class FriendsListMessage
    {
        public const string FriendsList = "FRIENDS.LIST";
        public const string FriendsEventList = "FRIENDS.EV_LIST";
        public const string FriendsListSuccess = "FRIENDS.LIST.SUCCESS";
        public const string FriendsListError = "FRIENDS.LIST.ERROR";

        private static List<MessageDescriptor> messageDescriptors;

        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                // The list is built only once, and every read returns that same instance, so a
                // change any caller makes to it is seen by all later callers.
                if( messageDescriptors == null )
                {
                    InitializeMessageDescriptors();
                }

                return messageDescriptors;
            }
        }

        private static void InitializeMessageDescriptors()
        {
            messageDescriptors = new List<MessageDescriptor>() 
                    { 
						// command
						new MessageDescriptor(FriendsList, null),
                        new MessageDescriptor(FriendsListSuccess, typeof(Message<FriendData[]>)),
						new MessageDescriptor(FriendsEventList, typeof(Message<FriendData[]>))
                    };
        }
    }
}
