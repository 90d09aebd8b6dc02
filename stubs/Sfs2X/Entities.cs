// Stand-in for the Sfs2X client API (Sfs2X.Entities, Sfs2X.Entities.Data): rooms, users and the packet
// that the client and the stand-in server exchange, one JSON line each.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sfs2X.Entities
{
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// True for the client's own user; set by the client, never sent.
        /// </summary>
        [JsonIgnore]
        public bool IsItMe { get; internal set; }
    }

    public class Room
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MaxUsers { get; set; }
        public bool IsPasswordProtected { get; set; }
        public List<User> UserList { get; set; } = new List<User>();

        [JsonIgnore]
        public int UserCount => UserList.Count;
    }
}

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// One message on the wire: a request's or an event's name, its string arguments, and the rooms
    /// and users that it concerns, each room with its users.
    /// </summary>
    public class Packet
    {
        public string Cmd { get; set; }
        public Dictionary<string, string> Args { get; set; } = new Dictionary<string, string>();
        public List<Room> Rooms { get; set; } = new List<Room>();
        public List<User> Users { get; set; } = new List<User>();

        public string ToLine() => JsonSerializer.Serialize(this);

        public static Packet Parse(string line) => JsonSerializer.Deserialize<Packet>(line);
    }
}
