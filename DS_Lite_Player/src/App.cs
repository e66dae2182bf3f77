using System;
using System.Windows;

namespace DS_Lite_Player
{
    /// <summary>
    /// The player's start: one DorriVioPlayer window, which waits for the editor's commands.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run(new DorriVioPlayer());
        }
    }
}
