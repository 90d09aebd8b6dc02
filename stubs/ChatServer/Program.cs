// Stand-in for the chat server, not the real one: it listens on 127.0.0.1 only, serves one zone,
// SimpleChat, and speaks the packets of the Sfs2X stand-in in stubs/Sfs2X.
// Usage: ChatServer [port] [room or room:password]...
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ChatServer
{
    class Session
    {
        public StreamWriter Writer;
        public User User;
        public Room Room;
    }

    static class Program
    {
        const string Zone = "SimpleChat";
        const int StartRoomMaxUsers = 20;

        // All state is kept under this lock, and packets are written under it too.
        static readonly object sync = new object();
        static readonly List<Session> loggedIn = new List<Session>();
        static readonly List<Room> rooms = new List<Room>();
        static readonly Dictionary<Room, string> passwords = new Dictionary<Room, string>();
        static readonly Dictionary<Room, Session> creators = new Dictionary<Room, Session>();
        static int lastUserId, lastRoomId;

        static void Main(string[] args)
        {
            int port = 9933;
            int first = args.Length > 0 && int.TryParse(args[0], out port) ? 1 : 0;
            if (first == 0)
                port = 9933;
            foreach (string arg in args.Skip(first))
            {
                int colon = arg.IndexOf(':');
                Room room = AddRoom(colon < 0 ? arg : arg.Substring(0, colon), StartRoomMaxUsers);
                if (colon >= 0)
                {
                    room.IsPasswordProtected = true;
                    passwords[room] = arg.Substring(colon + 1);
                }
            }
            if (rooms.Count == 0)
                AddRoom("The Lobby", StartRoomMaxUsers);

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Stand-in chat server listening on 127.0.0.1:{0}, zone {1}, rooms: {2}", port, Zone,
                string.Join(", ", rooms.Select(r => r.IsPasswordProtected ? r.Name + " (password)" : r.Name)));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static Room AddRoom(string name, int maxUsers)
        {
            Room room = new Room { Id = ++lastRoomId, Name = name, MaxUsers = maxUsers };
            rooms.Add(room);
            return room;
        }

        static void Serve(TcpClient client)
        {
            Session session = new Session { Writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
            StreamReader reader = new StreamReader(client.GetStream());
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (sync) Handle(session, Packet.Parse(line));
            }
            catch (IOException) { }
            lock (sync)
            {
                if (loggedIn.Remove(session))
                    Leave(session);
            }
            client.Close();
        }

        static void Handle(Session session, Packet packet)
        {
            if (packet.Cmd == LoginRequest.Command)
            {
                // An empty user name is refused here with LOGIN_ERROR, unlike SmartFoxServer 2X,
                // which gives such a login a guest name. A name that is already logged in is
                // refused too.
                string name = packet.Args["userName"];
                if (packet.Args["zoneName"] != Zone)
                    Error(session, SFSEvent.LOGIN_ERROR, "1", "Zone " + packet.Args["zoneName"] + " does not exist");
                else if (name == "" || session.User != null || loggedIn.Any(s => s.User.Name == name))
                    Error(session, SFSEvent.LOGIN_ERROR, "2", "User name '" + name + "' is empty or already logged in");
                else
                {
                    session.User = new User { Id = ++lastUserId, Name = name };
                    loggedIn.Add(session);
                    Send(session, new Packet { Cmd = SFSEvent.LOGIN, Rooms = new List<Room>(rooms), Users = { session.User } });
                }
            }
            else if (session.User == null)
                return;
            else if (packet.Cmd == JoinRoomRequest.Command)
            {
                // A password-protected room is always refused with ROOM_JOIN_ERROR, because
                // JoinRoomRequest carries no password in this stub. The Sfs2X server lets in a
                // user who gives the room's password.
                Room room = rooms.Find(r => r.Name == packet.Args["roomName"]);
                if (room == null)
                    Error(session, SFSEvent.ROOM_JOIN_ERROR, "3", "Room '" + packet.Args["roomName"] + "' does not exist");
                else if (room == session.Room)
                    Error(session, SFSEvent.ROOM_JOIN_ERROR, "4", "Room '" + room.Name + "' is already joined");
                else if (room.IsPasswordProtected)
                    Error(session, SFSEvent.ROOM_JOIN_ERROR, "5", "Room '" + room.Name + "' needs a password");
                else if (room.UserCount >= room.MaxUsers)
                    Error(session, SFSEvent.ROOM_JOIN_ERROR, "6", "Room '" + room.Name + "' is full");
                else
                    Join(session, room);
            }
            else if (packet.Cmd == CreateRoomRequest.Command)
            {
                string name = packet.Args["name"];
                if (name == "" || rooms.Any(r => r.Name == name))
                    Error(session, SFSEvent.ROOM_CREATION_ERROR, "7", "Room name '" + name + "' is empty or taken");
                else
                {
                    // Only name, maxUsers and autoJoin are read. The group is not sent, and a
                    // created room never gets a password, while the Sfs2X server keeps both from
                    // the room settings.
                    Room room = AddRoom(name, int.Parse(packet.Args["maxUsers"]));
                    creators[room] = session;
                    SendAll(loggedIn, Event(SFSEvent.ROOM_ADD, room));
                    if (bool.Parse(packet.Args["autoJoin"]))
                        Join(session, room);
                }
            }
            else if (packet.Cmd == PublicMessageRequest.Command && session.Room != null)
            {
                Packet message = Event(SFSEvent.PUBLIC_MESSAGE, session.Room, session.User);
                message.Args["message"] = packet.Args["message"];
                SendAll(InRoom(session.Room), message);
            }
        }

        /// <summary>
        /// Moves a user from its room, if any, to the given one.
        /// </summary>
        static void Join(Session session, Room room)
        {
            Leave(session);
            session.Room = room;
            room.UserList.Add(session.User);
            Send(session, Event(SFSEvent.ROOM_JOIN, room));
            SendAll(InRoom(room).Where(s => s != session), Event(SFSEvent.USER_ENTER_ROOM, room, session.User));
            SendAll(loggedIn, Event(SFSEvent.USER_COUNT_CHANGE, room));
        }

        /// <summary>
        /// Takes a user out of its room, and removes the created rooms that are left empty by creators who
        /// have left the zone.
        /// </summary>
        static void Leave(Session session)
        {
            Room room = session.Room;
            if (room != null)
            {
                room.UserList.Remove(session.User);
                session.Room = null;
                SendAll(InRoom(room).Append(session), Event(SFSEvent.USER_EXIT_ROOM, room, session.User));
                SendAll(loggedIn, Event(SFSEvent.USER_COUNT_CHANGE, room));
            }
            foreach (Room empty in creators.Keys.Where(r => r.UserCount == 0 && !loggedIn.Contains(creators[r])).ToList())
            {
                rooms.Remove(empty);
                creators.Remove(empty);
                SendAll(loggedIn, Event(SFSEvent.ROOM_REMOVE, empty));
            }
        }

        static IEnumerable<Session> InRoom(Room room) => loggedIn.Where(s => s.Room == room);

        static Packet Event(string cmd, Room room, User user = null)
        {
            Packet packet = new Packet { Cmd = cmd, Rooms = { room } };
            if (user != null)
                packet.Users.Add(user);
            return packet;
        }

        static void Error(Session session, string cmd, string code, string message)
        {
            Send(session, new Packet { Cmd = cmd, Args = { ["errorCode"] = code, ["errorMessage"] = message } });
        }

        static void SendAll(IEnumerable<Session> sessions, Packet packet)
        {
            foreach (Session session in sessions.ToList())
                Send(session, packet);
        }

        static void Send(Session session, Packet packet)
        {
            try { session.Writer.WriteLine(packet.ToLine()); }
            catch (IOException) { }
        }
    }
}
