// Stand-in for the Sfs2X client API (Sfs2X.SmartFox): a client that talks to the stand-in server in
// stubs/ChatServer over TCP and raises its events on its own reading thread.
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Sfs2X
{
    public class SmartFox
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        // One object per room and per user id, updated in place from what the server sends.
        private readonly List<Room> rooms = new List<Room>();
        private readonly Dictionary<int, User> users = new Dictionary<int, User>();
        /// <summary>
        /// The socket is made once per client and closed by Disconnect or by a lost connection.
        /// Calling Connect again on the same object therefore raises a failed CONNECTION in this
        /// stub, while the Sfs2X client can connect again.
        /// </summary>
        private readonly TcpClient client = new TcpClient();
        private StreamWriter writer;
        private bool disconnecting;

        public User MySelf { get; private set; }

        public Room LastJoinedRoom { get; private set; }

        public List<Room> RoomList
        {
            get { lock (sync) return new List<Room>(rooms); }
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            lock (sync)
            {
                listeners.TryGetValue(eventType, out EventListenerDelegate listening);
                listeners[eventType] = listening + listener;
            }
        }

        /// <summary>
        /// Connects on a thread of its own, raises CONNECTION, then reads the server's packets until
        /// the connection closes and raises CONNECTION_LOST.
        /// </summary>
        public void Connect(string host, int port)
        {
            new Thread(() => Run(host, port)) { IsBackground = true }.Start();
        }

        public void Send(IRequest request)
        {
            lock (sync)
            {
                try { writer?.WriteLine(request.ToPacket().ToLine()); }
                catch (IOException) { }
            }
        }

        public void Disconnect()
        {
            disconnecting = true;
            if (client.Connected)
                client.Client.Shutdown(SocketShutdown.Both);
            client.Close();
        }

        private void Run(string host, int port)
        {
            StreamReader reader;
            try
            {
                client.Connect(host, port);
                reader = new StreamReader(client.GetStream());
                lock (sync) writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            }
            catch (Exception e)
            {
                Raise(SFSEvent.CONNECTION, new Dictionary<string, object> { ["success"] = false, ["errorMessage"] = e.Message });
                return;
            }
            Raise(SFSEvent.CONNECTION, new Dictionary<string, object> { ["success"] = true });
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    Handle(Packet.Parse(line));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            lock (sync) writer = null;
            client.Close();
            Raise(SFSEvent.CONNECTION_LOST, new Dictionary<string, object> { ["reason"] = disconnecting ? "manual" : "unknown" });
        }

        private void Handle(Packet packet)
        {
            Dictionary<string, object> args = packet.Args.ToDictionary(a => a.Key, a => (object)a.Value);
            lock (sync)
            {
                List<Room> packetRooms = packet.Rooms.Select(Track).ToList();
                User user = packet.Users.Select(Track).FirstOrDefault();
                Room room = packetRooms.Count == 1 ? packetRooms[0] : null;
                if (room != null)
                    args["room"] = room;
                if (user != null)
                    args["user"] = user;
                // USER_COUNT_CHANGE has no case here, so its event carries only 'room', without
                // the uCount and sCount values that the Sfs2X client adds.
                switch (packet.Cmd)
                {
                    case SFSEvent.LOGIN:
                        MySelf = user;
                        user.IsItMe = true;
                        break;
                    case SFSEvent.ROOM_JOIN:
                        LastJoinedRoom = room;
                        break;
                    case SFSEvent.ROOM_REMOVE:
                        rooms.Remove(room);
                        break;
                    case SFSEvent.PUBLIC_MESSAGE:
                        args["sender"] = user;
                        break;
                }
            }
            Raise(packet.Cmd, args);
        }

        private Room Track(Room sent)
        {
            Room room = rooms.Find(r => r.Id == sent.Id);
            if (room == null)
                rooms.Add(room = sent);
            room.Name = sent.Name;
            room.MaxUsers = sent.MaxUsers;
            room.IsPasswordProtected = sent.IsPasswordProtected;
            room.UserList = sent.UserList.Select(Track).ToList();
            return room;
        }

        private User Track(User sent)
        {
            if (!users.TryGetValue(sent.Id, out User user))
                users[sent.Id] = user = sent;
            return user;
        }

        private void Raise(string eventType, Dictionary<string, object> args)
        {
            EventListenerDelegate listener;
            lock (sync) listeners.TryGetValue(eventType, out listener);
            listener?.Invoke(new BaseEvent(args));
        }
    }
}
