using System.Windows;
using belreren.Pages.VideoPlayer;

namespace belreren
{
    /// <summary>The program: one window holding the player page.</summary>
    public partial class App : Application
    {
        /// <summary>Shows the player with the command line's files and addresses.</summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            new Main { Content = new LocalPlayer(e.Args) }.Show();
        }
    }
}
