/*
 * Exposes a single shared AppResources object through an instance property.
 */
using System.Windows;
using System.Windows.Controls;
using SimpleChat.Resources;

namespace SimpleChat
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Static, so all instances return this same object.
        /// </summary>
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
