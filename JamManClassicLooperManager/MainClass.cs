/*
 * Initializes GTK, shows the main window, then runs the event loop until it quits.
 */
using Gtk;

namespace JamManClassicLooperManager
{
	class MainClass
	{
    public MainClass ()
    {
    }

    public static void Main (string[] args)
    {
      Application.Init ();
      MainWindow win = new MainWindow ();
      win.Show ();
      Application.Run ();
    }
	}
}
