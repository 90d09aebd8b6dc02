using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

using System;
using System.Collections.Generic;
using System.Linq;

using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace SimpleChat
{
    /// <summary>
    /// Main chat page used to chat and join chat rooms.
    /// </summary>
    public sealed partial class ChatPage : Page
    {
        private Room roomJoined;
        private Popup popup;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ChatPage()
        {
            this.InitializeComponent();

            // The field stays null until the server confirms a join, so no room is marked "(you)"
            // before then.
            roomJoined = null;
            InitializeUserInterface();

            // * Add all the SmartFox event listeners, that will handle all the responses from the SmartFox server in order to update the UI accordingly *

            PagesSharedData.smartfox.AddEventListener(SFSEvent.ROOM_JOIN, OnSmartFoxRoomJoin);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnSmartFoxRoomJoinError);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.ROOM_ADD, OnSmartFoxRoomAdd);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.ROOM_REMOVE, OnSmartFoxRoomRemove);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnSmartFoxRoomCreationError);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnSmartFoxUserEnterRoom);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnSmartFoxUserExitRoom);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.USER_COUNT_CHANGE, OnSmartFoxUserCountChange);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnSmartFoxPublicMessage);
            // Every listener must be registered before the join request below, so the ROOM_JOIN
            // reply cannot arrive unhandled.
            PagesSharedData.smartfox.AddEventListener(SFSEvent.CONNECTION_LOST, OnSmartFoxConnectionLost);

            // Join the public lobby (the server will auto-join the user on login but we want a callback so we can update the chat lobby UI
            JoinRoom("The Lobby");
        }

        /// <summary>
        /// Invoked when this page is about to be displayed in a Frame. 
        /// <param name="e">Event data that describes how this page was reached.
        /// This parameter is typically used to configure the page.</param>
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Occurs when the message box's text changes. Used to enable/disable the 'send message' button
        /// </summary>
        private void TextBoxChatMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Allow sending a chat message only if the message box is not empty.
            ButtonSendChatMessage.IsEnabled = false;
            // An empty box leaves the button disabled, so an empty message cannot be sent.
            if (TextBoxChatMessage.Text.Length > 0)
            {
                ButtonSendChatMessage.IsEnabled = true;
            }
        }

        /// <summary>
        /// Occurs when the 'send message' button is clicked.
        /// </summary>
        private void ButtonSendChatMessage_Click(object sender, RoutedEventArgs e)
        {
            // * Send a message request *
            PublicMessageRequest request = new PublicMessageRequest(TextBoxChatMessage.Text);
            // The message is not shown locally here. It appears when the server delivers it back
            // as PUBLIC_MESSAGE, labelled "You say:".
            PagesSharedData.smartfox.Send(request);

            // Clean message box text
            TextBoxChatMessage.Text = string.Empty;
        }

        /// <summary>
        /// Occurs when the 'disconnect' button is clicked.
        /// </summary>
        private void ButtonDisconnectSmartFoxServer_Click(object sender, RoutedEventArgs e)
        {
            // Only the message list is cleared here. Navigation back to the login page is left to
            // OnSmartFoxConnectionLost.
            CleanChatMessages();
            PagesSharedData.smartfox.Disconnect();
        }

        /// <summary>
        /// Occurs when the 'create room' button is clicked
        /// </summary>
        private void ButtonCreateRoom_Click(object sender, RoutedEventArgs e)
        {  
            // The dialog is already open: a second popup would take the field that its close reads back.
            if (popup != null)
            {
                return;
            }

            CreateRoomPage createRoomPage = new CreateRoomPage();
            createRoomPage.CloseRequested += OnCreateRoomPageCloseRequested;
            // The popup is kept in a field because OnCreateRoomPageCloseRequested reads the dialog
            // values back from its Child.
            popup = new Popup();
            popup.Child = createRoomPage;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Occurs when a new selection is made in the chat room list.
        /// </summary>
        private void ListBoxChatRooms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = ListBoxChatRooms.SelectedItem as ListBoxItem;
            if (item == null || (item.Tag as Room).Id == roomJoined?.Id)
            {
                // No room is selected (its item was removed), or the client have alread joined the selected room, return.
                // Until the first join is confirmed roomJoined is null and matches no room.
                return;
            }
            
            JoinRoom((item.Tag as Room).Name);
        }

        #region Private Methods

        /// <summary>
        /// Init UI elements
        /// </summary>
        private void InitializeUserInterface()
        {
            // MySelf is read here, so the client must already be logged in when this page is
            // constructed.
            TextBlockLoggedInUserName.Text = string.Format("Logged-in as {0}", PagesSharedData.smartfox.MySelf.Name);
            ButtonSendChatMessage.IsEnabled = false;

            // Populate the available chat rooms list.
            PopulateRoomsList();
        }

        /// <summary>
        /// Clean chat messages list box
        /// </summary>
        private void CleanChatMessages()
        {
            ListBoxChatMessages.Items.Clear();
        }

        /// <summary>
        /// Join the specified room
        /// </summary>
        /// <param name="roomName"></param>
        private void JoinRoom(string roomName)
        {
            // Send a join request
            JoinRoomRequest request = new JoinRoomRequest(roomName);
            PagesSharedData.smartfox.Send(request);
        }

        /// <summary>
        /// Populate the available chat rooms list.
        /// </summary>
        private void PopulateRoomsList()
        {
            // The list is cleared first so that repeated calls do not duplicate rooms.
            ListBoxChatRooms.Items.Clear();

            ListBoxItem item;
            foreach (Room room in PagesSharedData.smartfox.RoomList)
            {
                item = new ListBoxItem();
                item.Content = GetRoomLabel(room);
                item.Tag = room;
                ListBoxChatRooms.Items.Add(item);
            }
        }

        /// <summary>
        /// Get a String label with room name, users count, indicator if the room has password, and if the room is the one the client joined
        /// </summary>
        private string GetRoomLabel(Room room)
        {
            // The "(you)" mark uses reference equality with roomJoined, not Id. Empty parts still
            // leave their separating spaces, so a room gives "The Lobby (3/20 users) * (you)", or
            // "The Lobby (3/20 users)  " with two trailing spaces.
            return string.Format("{0} ({1}/{2} users) {3} {4}", room.Name, room.UserCount, room.MaxUsers, (room.IsPasswordProtected) ? "*" : string.Empty, room == this.roomJoined ? "(you)" : string.Empty);
        }

        /// <summary>
        /// Get a string label for a user
        /// </summary>
        private string GetUserLabel(User user)
        {
            // The current user gets a "(you)" suffix. Other users keep a trailing space.
            return string.Format("{0} {1}", user.Name, (user.IsItMe) ? "(you)" : string.Empty);
        }

        /// <summary>
        /// Update the room label of the room the client is joined. Call this method when a room is join or a room the client is joined is updated.
        /// </summary>
        private void UpdateJoinedRoom(Room room)
        {
            // The field must be set before the labels are rebuilt, since GetRoomLabel compares
            // against it. Every item is relabelled so the room that was left loses its "(you)"
            // mark.
            this.roomJoined = room;

            foreach (ListBoxItem item in ListBoxChatRooms.Items)
            {
                item.Content = GetRoomLabel(item.Tag as Room);
            }
        }

        /// <summary>
        /// Populate a specified room users list
        /// </summary>
        private void PopulateUsersList(Room room)
        {
            // The list is rebuilt on every join, so users of the previously joined room are
            // dropped.
            ListBoxChatUsers.Items.Clear();

            ListBoxItem item;
            foreach (User user in room.UserList)
            {
                item = new ListBoxItem();
                item.Content = GetUserLabel(user);
                item.Tag = user;
                ListBoxChatUsers.Items.Add(item);
            }
        }

        #endregion

        #region SmartFox Event Listeners
        /// <summary>
        /// Occurs when the client has joined a room.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxRoomJoin(BaseEvent evt)
        {
            // As fas as I can tell this is the only clean way you can modify the XAML from within an event listener
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The room is read inside the callback, which runs on the UI thread, because every
                // step that follows updates XAML controls.
                Room room = evt.Params["room"] as Room;

                // Set the joined room label.
                UpdateJoinedRoom(room);

                ShowChatMessage(string.Format("You joined the room '{0}'", room.Name), null);

                // Set the focus on the message box so the user can start chatting straight away
                TextBoxChatMessage.Focus(FocusState.Programmatic);

                // Populate the users list.
                PopulateUsersList(room);
            });
        }

        /// <summary>
        /// Occurs when the client is unable to join a rooom.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxRoomJoinError(BaseEvent evt)
        {
            string errorMessage = evt.Params["errorMessage"] as string;
            string errorCode = evt.Params["errorCode"] as string;

            // The lambda is async so the dialog is awaited on the UI thread. The error values were
            // read before dispatching.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                var dialog = new MessageDialog(String.Format("Unable to join room due to the following error: {0} (code {1})", errorMessage, errorCode), "Room join error");
                await dialog.ShowAsync();
            });
        }

        /// <summary>
        /// Occurs when a new room was created and we are subscripted to that room from the server.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxRoomAdd(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Room room = evt.Params["room"] as Room;

                ListBoxItem listRoomItem = new ListBoxItem();
                listRoomItem.Content = GetRoomLabel(room);
                listRoomItem.Tag = room;
                // New rooms are appended at the end in the order they arrive, not sorted.
                ListBoxChatRooms.Items.Add(listRoomItem);
            });
        }

        /// <summary>
        /// Occurs when a room we are subscripted to is removed from the server.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxRoomRemove(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Room room = evt.Params["room"] as Room;

                /// Go through the room list box to find the matching room and then remove it from the list not the server
                foreach (ListBoxItem item in ListBoxChatRooms.Items)
                {
                    // Stopping at the first match is required, because removing from Items while
                    // the foreach keeps enumerating would invalidate the enumerator.
                    if ((item.Tag as Room).Id == room.Id)
                    {
                        ListBoxChatRooms.Items.Remove(item);
                        break;
                    }
                }

                // The notice is shown even when no matching item was found in the list.
                ShowChatMessage(string.Format("Room {0} removed", room.Name), null);
            });
        }

        /// <summary>
        /// Occurs when the client is unable to create a new room.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxRoomCreationError(BaseEvent evt)
        {
            string errorMessage = evt.Params["errorMessage"] as string;
            string errorCode = evt.Params["errorCode"] as string;

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
            {
                var dialog = new MessageDialog(String.Format("Unable to create room due to the following error: {0} (code {1})", errorMessage, errorCode), "Room creation error");
                await dialog.ShowAsync();
            });
        }

        /// <summary>
        /// Occurs when an user joins the client joined room.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxUserEnterRoom(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                User user = evt.Params["user"] as User;

                // Add the chat user to the room user list
                ListBoxItem userItem = new ListBoxItem();
                userItem.Content = GetUserLabel(user);
                userItem.Tag = user;
                ListBoxChatUsers.Items.Add(userItem);

                ShowChatMessage(string.Format("User {0} entered the room", user.Name), null);
            });
        }

        /// <summary>
        /// Occurs when a new user leave the joined chat room
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxUserExitRoom(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                User user = evt.Params["user"] as User;
                // The client's own exit is ignored here. Its list is rebuilt by PopulateUsersList
                // when the next ROOM_JOIN arrives.
                if (!user.IsItMe)
                {
                    foreach (ListBoxItem item in ListBoxChatUsers.Items)
                    {
                        if ((item.Tag as User).Id == user.Id)
                        {
                            // The break is required for the same reason: the item is removed from
                            // the collection being enumerated.
                            ListBoxChatUsers.Items.Remove(item);
                            break;
                        }
                    }

                    ShowChatMessage(string.Format("User {0} left the room", user.Name), null);
                }
            });
        }

        /// <summary>
        /// Occurs when an user count change of a room is received.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxUserCountChange(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                Room room = evt.Params["room"] as Room;

                foreach (ListBoxItem item in ListBoxChatRooms.Items)
                {
                    // There is no break, so every item whose room has this Id is relabelled. The
                    // tag is replaced with the object carried by the event.
                    if ((item.Tag as Room).Id == room.Id)
                    {
                        item.Content = GetRoomLabel(room);
                        item.Tag = room;
                    }
                }
            });
        }

        /// <summary>
        /// Occurs when a message from an user is delivered.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private void OnSmartFoxPublicMessage(BaseEvent evt)
        {
            User sender = evt.Params["sender"] as User;
            string message = evt.Params["message"] as string;
            // ShowChatMessage dispatches to the UI thread itself, so this handler needs no
            // dispatcher call of its own.
            ShowChatMessage(message, sender);
        }

        /// <summary>
        /// Occurs when the connection with the server is lost.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxConnectionLost(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // The window content is expected to be the application's root Frame, which is used
                // to navigate back to login.
                Frame rootFrame = Window.Current.Content as Frame;
                rootFrame.Navigate(typeof(LoginPage));
            });
        }

        /// <summary>
        /// Show a new message in the chat messages list box
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="sender">A user object of the sender. Use NULL for system messages.</param>
        private async void ShowChatMessage(string message, User sender)
        {
            // The text is built before dispatching, so this method can be called from any thread.
            // The list is only touched inside the dispatcher callback.
            string log;

            // A null sender marks a system message, which is shown with no prefix.
            if (sender == null)
                log = string.Format("{0}", message);
            else if (sender.IsItMe)
                log = string.Format("You say: {0}", message);
            else
                log = string.Format("{0} say: {1}", sender.Name, message);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = log;
                ListBoxChatMessages.Items.Add(item);
                // Selecting the last item and then clearing the selection moves to the newest
                // message without leaving any item highlighted.
                ListBoxChatMessages.SelectedIndex = ListBoxChatMessages.Items.Count - 1;
                ListBoxChatMessages.SelectedIndex = -1;
            });

        }
        #endregion

        /// <summary>
        /// Occurs when the 'create room' popup's close button is clicked.
        /// </summary>
        /// <param name="sender">Object representing the event's source.</param>
        /// <param name="e">Object containing event data.</param>
        private void OnCreateRoomPageCloseRequested(object sender, EventArgs e)
        {
            CreateRoomPage createRoomPage = popup.Child as CreateRoomPage;

            // An empty name means the dialog was closed without a room to create, so no request is
            // sent.
            if (createRoomPage.RoomName != String.Empty)
            {
                RoomSettings settings = new RoomSettings(createRoomPage.RoomName);
                settings.GroupId = createRoomPage.RoomGroup;
                settings.MaxUsers = createRoomPage.RoomMaxUsers;

                // The true argument asks the server to join the new room, leaving the last joined
                // room. The UI then updates through OnSmartFoxRoomJoin.
                CreateRoomRequest request = new CreateRoomRequest(settings, true, PagesSharedData.smartfox.LastJoinedRoom);
                PagesSharedData.smartfox.Send(request);
            }

            // The popup is closed and released, so a later click on "Create room" builds a fresh
            // one.
            popup.IsOpen = false;
            popup = null;
        }
    }
}
