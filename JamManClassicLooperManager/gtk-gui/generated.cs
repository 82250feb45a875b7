// The two designer helpers that every Build() calls.
namespace Stetic
{
	internal class Gui
	{
		private static bool initialized;

		// The project has no icon factories of its own: nothing to register but the first call.
		internal static void Initialize (global::Gtk.Widget iconRenderer)
		{
			// Later calls find the flag already set and do nothing.
			if ((global::Stetic.Gui.initialized == false)) {
				global::Stetic.Gui.initialized = true;
			}
		}
	}

	internal class IconLoader
	{
		// Renders the given stock icon at the given size.
		public static global::Gdk.Pixbuf LoadIcon (global::Gtk.Widget widget, string name, global::Gtk.IconSize size)
		{
			// The null is the style detail string.
			return widget.RenderIcon (name, size, null);
		}
	}
}
