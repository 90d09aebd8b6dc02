using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SimpleChat
{
    /// <summary>
    /// The application: it starts on the login page.
    /// </summary>
    sealed partial class App : Application
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            // ChatPage goes back to the login page through this Frame, as the window's content.
            Frame rootFrame = Window.Current.Content as Frame;
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                Window.Current.Content = rootFrame;
            }

            if (rootFrame.Content == null)
            {
                rootFrame.Navigate(typeof(LoginPage), e.Arguments);
            }

            Window.Current.Activate();
        }
    }
}
