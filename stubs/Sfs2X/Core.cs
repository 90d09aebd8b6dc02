// Stand-in for the Sfs2X client API (Sfs2X.Core): the events that the client raises.
using System.Collections.Generic;

namespace Sfs2X.Core
{
    /// <summary>
    /// The event names, used both as listener keys and as the command of the server's packets.
    /// </summary>
    public static class SFSEvent
    {
        public const string CONNECTION = nameof(CONNECTION);
        public const string CONNECTION_LOST = nameof(CONNECTION_LOST);
        public const string LOGIN = nameof(LOGIN);
        public const string LOGIN_ERROR = nameof(LOGIN_ERROR);
        public const string ROOM_JOIN = nameof(ROOM_JOIN);
        public const string ROOM_JOIN_ERROR = nameof(ROOM_JOIN_ERROR);
        public const string ROOM_ADD = nameof(ROOM_ADD);
        public const string ROOM_REMOVE = nameof(ROOM_REMOVE);
        public const string ROOM_CREATION_ERROR = nameof(ROOM_CREATION_ERROR);
        public const string USER_ENTER_ROOM = nameof(USER_ENTER_ROOM);
        public const string USER_EXIT_ROOM = nameof(USER_EXIT_ROOM);
        public const string USER_COUNT_CHANGE = nameof(USER_COUNT_CHANGE);
        public const string PUBLIC_MESSAGE = nameof(PUBLIC_MESSAGE);
    }

    /// <summary>
    /// An event raised by the client, with its parameters by name.
    /// </summary>
    public class BaseEvent
    {
        public BaseEvent(Dictionary<string, object> parameters)
        {
            Params = parameters;
        }

        public Dictionary<string, object> Params { get; }
    }

    public delegate void EventListenerDelegate(BaseEvent evt);
}
