using System;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SimpleChat
{
    /// <summary>
    /// Dialog shown by ChatPage in a popup to ask for the settings of a new room.
    /// </summary>
    public sealed partial class CreateRoomPage : Page
    {
        /// <summary>
        /// Raised by both the 'create' and the 'cancel' buttons.
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreateRoomPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The name of the room to create. It stays empty unless the 'create' button was clicked.
        /// </summary>
        public string RoomName { get; private set; } = string.Empty;

        /// <summary>
        /// The group of the room to create.
        /// </summary>
        public string RoomGroup
        {
            get { return TextBoxRoomGroup.Text; }
        }

        /// <summary>
        /// The maximum number of users of the room to create. The slider moves in whole steps.
        /// </summary>
        public int RoomMaxUsers
        {
            get { return (int)SliderRoomMaxUsers.Value; }
        }

        /// <summary>
        /// Occurs when the 'create' button is clicked.
        /// </summary>
        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            RoomName = TextBoxRoomName.Text;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the 'cancel' button is clicked.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
