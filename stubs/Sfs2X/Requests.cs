// Stand-in for the Sfs2X client API (Sfs2X.Requests): the requests that the app sends.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
        Packet ToPacket();
    }

    public class LoginRequest : IRequest
    {
        public const string Command = "login";
        private readonly string userName, zoneName;

        /// <summary>
        /// The stand-in server has no accounts, so the password is not sent.
        /// </summary>
        public LoginRequest(string userName, string password, string zoneName)
        {
            this.userName = userName;
            this.zoneName = zoneName;
        }

        public Packet ToPacket() => new Packet { Cmd = Command, Args = { ["userName"] = userName, ["zoneName"] = zoneName } };
    }

    public class JoinRoomRequest : IRequest
    {
        public const string Command = "join";
        private readonly string roomName;

        public JoinRoomRequest(string roomName)
        {
            this.roomName = roomName;
        }

        public Packet ToPacket() => new Packet { Cmd = Command, Args = { ["roomName"] = roomName } };
    }

    public class PublicMessageRequest : IRequest
    {
        public const string Command = "message";
        private readonly string message;

        public PublicMessageRequest(string message)
        {
            this.message = message;
        }

        public Packet ToPacket() => new Packet { Cmd = Command, Args = { ["message"] = message } };
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string GroupId { get; set; } = "default";
        public int MaxUsers { get; set; } = 10;
    }

    /// <summary>
    /// A user is in one room at a time, so joining the new room leaves roomToLeave, the room it is in.
    /// </summary>
    public class CreateRoomRequest : IRequest
    {
        public const string Command = "create";
        private readonly RoomSettings settings;
        private readonly bool autoJoin;

        public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave)
        {
            this.settings = settings;
            this.autoJoin = autoJoin;
        }

        public Packet ToPacket() => new Packet { Cmd = Command, Args = { ["name"] = settings.Name, ["maxUsers"] = settings.MaxUsers.ToString(), ["autoJoin"] = autoJoin.ToString() } };
    }
}
