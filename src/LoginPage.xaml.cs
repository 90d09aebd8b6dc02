using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;

using System;

using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SimpleChat
{
    /// <summary>
    /// Login page used to connect to the SmartFox server and log in to its zone.
    /// </summary>
    public sealed partial class LoginPage : Page
    {
        private string userName;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoginPage()
        {
            this.InitializeComponent();

            // The user name box starts empty, so the 'connect' button starts disabled.
            ButtonConnect.IsEnabled = false;
        }

        /// <summary>
        /// Occurs when the user name box's text changes. Used to enable/disable the 'connect' button
        /// </summary>
        private void TextBoxUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Allow connecting only if the user name box is not empty.
            ButtonConnect.IsEnabled = TextBoxUserName.Text.Length > 0;
        }

        /// <summary>
        /// Occurs when the 'connect' button is clicked.
        /// </summary>
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            int port;
            if (!int.TryParse(TextBoxServerPort.Text, out port))
            {
                TextBlockError.Text = "The server port must be a number";
                return;
            }

            TextBlockError.Text = string.Empty;
            // The name is kept here because the listeners below run off the UI thread.
            userName = TextBoxUserName.Text;

            // * A new SmartFox client for each connection, so that the listeners of an earlier ChatPage go with the old one *
            PagesSharedData.smartfox = new SmartFox();
            PagesSharedData.smartfox.AddEventListener(SFSEvent.CONNECTION, OnSmartFoxConnection);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.LOGIN, OnSmartFoxLogin);
            PagesSharedData.smartfox.AddEventListener(SFSEvent.LOGIN_ERROR, OnSmartFoxLoginError);
            PagesSharedData.smartfox.Connect(TextBoxServerAddress.Text, port);
        }

        #region Private Methods

        /// <summary>
        /// Show an error in the error line
        /// </summary>
        /// <param name="message">Error to display</param>
        private async void ShowError(string message)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                TextBlockError.Text = message;
            });
        }

        #endregion

        #region SmartFox Event Listeners
        /// <summary>
        /// Occurs when the connection attempt ends.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private void OnSmartFoxConnection(BaseEvent evt)
        {
            if ((bool)evt.Params["success"])
            {
                // * Log in to the SimpleChat zone as a guest *
                PagesSharedData.smartfox.Send(new LoginRequest(userName, "", "SimpleChat"));
            }
            else
            {
                ShowError(string.Format("Unable to connect due to the following error: {0}", evt.Params["errorMessage"]));
            }
        }

        /// <summary>
        /// Occurs when the client has logged in.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private async void OnSmartFoxLogin(BaseEvent evt)
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // ChatPage reads MySelf and joins The Lobby as it is constructed.
                Frame.Navigate(typeof(ChatPage));
            });
        }

        /// <summary>
        /// Occurs when the client is unable to log in.
        /// </summary>
        /// <param name="evt">An event object containing all the parameters returned by the server</param>
        private void OnSmartFoxLoginError(BaseEvent evt)
        {
            ShowError(string.Format("Unable to log in due to the following error: {0} (code {1})", evt.Params["errorMessage"], evt.Params["errorCode"]));
            PagesSharedData.smartfox.Disconnect();
        }
        #endregion
    }
}
