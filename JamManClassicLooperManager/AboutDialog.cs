/*
 * Builds and runs a modal About box that shows the program's name, author, version, build date and
 * support address, plus a donation note and button. The constructor lays out the widgets in Build
 * and only then fills the version and build-date labels from the running assembly, which is why
 * Build must run first. The build date comes from reading the link timestamp in the assembly
 * file's PE header. Clicking Donate hands a web address to the desktop's opener and records the
 * click, so the caller can read DonateClicked after the dialog closes.
 */
using System;
using Gtk;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace JamManClassicLooperManager
{
	public class AboutDialog : Gtk.Dialog
	{
		private Gtk.Table table3;
		private Gtk.Label ctrlSoftwareAuthor;
		private Gtk.Label ctrlSoftwareBuildDate;
		private Gtk.Label ctrlSoftwareSupportLink;
		private Gtk.Label ctrlSoftwareTitle;
		private Gtk.Label ctrlSoftwareVersion;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.Label label3;
		private Gtk.Label label4;
		private Gtk.Label label5;
		private Gtk.Table table4;
		private Gtk.Button ctrlDonate;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView ctrlDonateNote;
		private Gtk.Button ctrlOK;
		
		/// <summary>
		/// Becomes true only after the opener process starts without throwing, and nothing sets it
		/// back to false.
		/// </summary>
		private bool mDonateClicked = false;
		
		/// <summary>
		/// Build has to come first: DisplayVersionBuildInfo writes into labels that Build creates,
		/// and with them still null the catch there would hide the failure and nothing would be
		/// updated.
		/// </summary>
		public AboutDialog()
		{
			this.Build();
			DisplayVersionBuildInfo();
		}
		
		/// <summary>
		/// Any exception, from reflection or from reading the assembly file, is swallowed, and the
		/// labels keep the design-time text set in Build ("1.0" and "2012").
		/// </summary>
		private void DisplayVersionBuildInfo()
		{
			try
			{
				this.ctrlSoftwareVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				DateTime buildDate = RetrieveLinkerTimestamp();
				// DateTime.ToString uses the current culture's short date and long time format.
				this.ctrlSoftwareBuildDate.Text = buildDate.ToString();
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Read-only for callers, so they can tell whether the opener was launched while the dialog
		/// was shown.
		/// </summary>
		public bool DonateClicked
		{
			get { return mDonateClicked; }
		}
		
		/// <summary>
		/// Reads the first 2048 bytes of the assembly file, follows the DOS header's pointer to the
		/// PE header, and turns the 32-bit seconds-since-1970 link time stored there into a local
		/// DateTime.
		/// </summary>
		private DateTime RetrieveLinkerTimestamp()
		{
	        string filePath = Assembly.GetCallingAssembly().Location;
	        // Offset of the e_lfanew field in the DOS header, which holds the file offset of the
	        // "PE\0\0" signature.
	        const int c_PeHeaderOffset = 60;
	        // Skips the 4-byte signature, the 2-byte machine field and the 2-byte section count to
	        // reach the TimeDateStamp field of the COFF header.
	        const int c_LinkerTimestampOffset = 8;
	        // The PE header has to start within this window; if e_lfanew plus 8 lands past byte
	        // 2044, BitConverter throws and DisplayVersionBuildInfo's catch leaves the label
	        // unchanged.
	        byte[] b = new byte[2048];
	        Stream s = null;
	 
	        try
	        {
	            s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
	            s.Read(b, 0, 2048);
	        }
	        finally
	        {
	            // The check is needed because the constructor can throw before s is assigned; the
	            // exception still propagates after the finally block.
	            if (s != null)
	            {
	                s.Close();
	            }
	        }

	        int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
	        // Example: if e_lfanew is 128, the timestamp is read from bytes 136 to 139,
	        // little-endian; a value of 86400 gives 2 January 1970 00:00 before the offset is
	        // added.
	        int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
	        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
	        dt = dt.AddSeconds(secondsSince1970);
	        // The stamp is UTC, so the local zone's offset at that moment is added, for example +1
	        // hour in a UTC+1 zone.
	        dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(dt));
		
	        return dt;
		}
		
		/// <summary>
		/// Opens the address through xdg-open instead of starting the URL directly; any failure,
		/// such as xdg-open not being installed, is swallowed and leaves DonateClicked false.
		/// </summary>
		protected void OnCtrlDonateClicked (object sender, EventArgs e)
		{
			try
			{
				string url = @"https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID";
				
				Process process = new Process();
				process.EnableRaisingEvents = false;
				// Mono 6.8 never falls back to xdg-open itself: hand the target to it
				process.StartInfo.FileName = "xdg-open";
				// The quotes keep the whole address, including its '?', '&' and '=' characters,
				// together as one argument for the argument parser.
				process.StartInfo.Arguments = "\"" + url + "\"";
				process.Start();
				
				// Set after Start returns, so it records that the opener launched, not that a page
				// was shown.
				mDonateClicked = true;
			}
			catch {}
		}

		/// <summary>
		/// Only closes the dialog with Ok and does not destroy it; the caller owns its lifetime.
		/// </summary>
		protected void OnCtrlOKClicked (object sender, EventArgs e)
		{
			this.Respond(Gtk.ResponseType.Ok);
		}
		
		/// <summary>
		/// Creates all widgets and places them, shows them, and wires the click handlers last, so
		/// no handler runs while the layout is still being built.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "JamManClassicLooperManager.AboutDialog";
			this.Title = Mono.Unix.Catalog.GetString("About");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.Resizable = false;
			this.AllowGrow = false;
			
			Gtk.VBox dialogBox = this.VBox;
			dialogBox.Name = "dialog1_VBox";
			dialogBox.BorderWidth = 2;
			
			// Five rows by two columns: captions sit in column 0 and values in column 1, with row
			// 0 for the name, 1 for the version, 2 for the build date, 3 for the author and 4 for
			// the support address.
			this.table3 = new Gtk.Table(5, 2, false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = 6;
			this.table3.ColumnSpacing = 6;
			
			this.ctrlSoftwareAuthor = new Gtk.Label();
			this.ctrlSoftwareAuthor.Name = "ctrlSoftwareAuthor";
			this.ctrlSoftwareAuthor.Xalign = 0F;
			this.ctrlSoftwareAuthor.LabelProp = Mono.Unix.Catalog.GetString("Sam Porter");
			this.ctrlSoftwareAuthor.Selectable = true;
			this.table3.Add(this.ctrlSoftwareAuthor);
			// Attach values are cell edges, so TopAttach 3 with BottomAttach 4 puts the widget in
			// row 3, one row high.
			Gtk.Table.TableChild authorCell = (Gtk.Table.TableChild)this.table3[this.ctrlSoftwareAuthor];
			authorCell.TopAttach = 3;
			authorCell.BottomAttach = 4;
			authorCell.LeftAttach = 1;
			authorCell.RightAttach = 2;
			authorCell.XOptions = Gtk.AttachOptions.Fill;
			authorCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlSoftwareBuildDate = new Gtk.Label();
			this.ctrlSoftwareBuildDate.Name = "ctrlSoftwareBuildDate";
			this.ctrlSoftwareBuildDate.Xalign = 0F;
			this.ctrlSoftwareBuildDate.LabelProp = Mono.Unix.Catalog.GetString("2012");
			this.ctrlSoftwareBuildDate.Selectable = true;
			this.table3.Add(this.ctrlSoftwareBuildDate);
			Gtk.Table.TableChild buildDateCell = (Gtk.Table.TableChild)this.table3[this.ctrlSoftwareBuildDate];
			buildDateCell.TopAttach = 2;
			buildDateCell.BottomAttach = 3;
			buildDateCell.LeftAttach = 1;
			buildDateCell.RightAttach = 2;
			buildDateCell.XOptions = Gtk.AttachOptions.Fill;
			buildDateCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlSoftwareSupportLink = new Gtk.Label();
			this.ctrlSoftwareSupportLink.Name = "ctrlSoftwareSupportLink";
			this.ctrlSoftwareSupportLink.Xalign = 0F;
			this.ctrlSoftwareSupportLink.LabelProp = Mono.Unix.Catalog.GetString("http://www.looper-support.example/contact.aspx");
			this.ctrlSoftwareSupportLink.Selectable = true;
			this.table3.Add(this.ctrlSoftwareSupportLink);
			Gtk.Table.TableChild supportCell = (Gtk.Table.TableChild)this.table3[this.ctrlSoftwareSupportLink];
			supportCell.TopAttach = 4;
			supportCell.BottomAttach = 5;
			supportCell.LeftAttach = 1;
			supportCell.RightAttach = 2;
			supportCell.XOptions = Gtk.AttachOptions.Fill;
			supportCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlSoftwareTitle = new Gtk.Label();
			this.ctrlSoftwareTitle.Name = "ctrlSoftwareTitle";
			this.ctrlSoftwareTitle.Xalign = 0F;
			this.ctrlSoftwareTitle.LabelProp = Mono.Unix.Catalog.GetString("JamMan \"Classic\" Looper Manager");
			this.ctrlSoftwareTitle.Selectable = true;
			this.table3.Add(this.ctrlSoftwareTitle);
			// TopAttach and BottomAttach are left at their defaults of 0 and 1, which puts the
			// title in row 0.
			Gtk.Table.TableChild titleCell = (Gtk.Table.TableChild)this.table3[this.ctrlSoftwareTitle];
			titleCell.LeftAttach = 1;
			titleCell.RightAttach = 2;
			titleCell.XOptions = Gtk.AttachOptions.Fill;
			titleCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlSoftwareVersion = new Gtk.Label();
			this.ctrlSoftwareVersion.Name = "ctrlSoftwareVersion";
			this.ctrlSoftwareVersion.Xalign = 0F;
			this.ctrlSoftwareVersion.LabelProp = Mono.Unix.Catalog.GetString("1.0");
			this.ctrlSoftwareVersion.Selectable = true;
			this.table3.Add(this.ctrlSoftwareVersion);
			Gtk.Table.TableChild versionCell = (Gtk.Table.TableChild)this.table3[this.ctrlSoftwareVersion];
			versionCell.TopAttach = 1;
			versionCell.BottomAttach = 2;
			versionCell.LeftAttach = 1;
			versionCell.RightAttach = 2;
			versionCell.XOptions = Gtk.AttachOptions.Fill;
			versionCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString("Name:");
			this.label1.Selectable = true;
			this.table3.Add(this.label1);
			// With no attach values set, this caption takes the default cell at row 0, column 0.
			Gtk.Table.TableChild label1Cell = (Gtk.Table.TableChild)this.table3[this.label1];
			label1Cell.XOptions = Gtk.AttachOptions.Fill;
			label1Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.LabelProp = Mono.Unix.Catalog.GetString("Version:");
			this.label2.Selectable = true;
			this.table3.Add(this.label2);
			Gtk.Table.TableChild label2Cell = (Gtk.Table.TableChild)this.table3[this.label2];
			label2Cell.TopAttach = 1;
			label2Cell.BottomAttach = 2;
			label2Cell.XOptions = Gtk.AttachOptions.Fill;
			label2Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Mono.Unix.Catalog.GetString("Author:");
			this.label3.Selectable = true;
			this.table3.Add(this.label3);
			Gtk.Table.TableChild label3Cell = (Gtk.Table.TableChild)this.table3[this.label3];
			label3Cell.TopAttach = 3;
			label3Cell.BottomAttach = 4;
			label3Cell.XOptions = Gtk.AttachOptions.Fill;
			label3Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label4 = new Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = Mono.Unix.Catalog.GetString("Contact/Support:");
			this.label4.Selectable = true;
			this.table3.Add(this.label4);
			Gtk.Table.TableChild label4Cell = (Gtk.Table.TableChild)this.table3[this.label4];
			label4Cell.TopAttach = 4;
			label4Cell.BottomAttach = 5;
			label4Cell.XOptions = Gtk.AttachOptions.Fill;
			label4Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label5 = new Gtk.Label();
			this.label5.Name = "label5";
			this.label5.Xalign = 0F;
			this.label5.LabelProp = Mono.Unix.Catalog.GetString("Build Date:");
			this.label5.Selectable = true;
			this.table3.Add(this.label5);
			Gtk.Table.TableChild label5Cell = (Gtk.Table.TableChild)this.table3[this.label5];
			label5Cell.TopAttach = 2;
			label5Cell.BottomAttach = 3;
			label5Cell.XOptions = Gtk.AttachOptions.Fill;
			label5Cell.YOptions = Gtk.AttachOptions.Fill;
			
			// Expand and Fill are off, so extra dialog height goes to table4 rather than to the
			// info rows.
			dialogBox.Add(this.table3);
			Gtk.Box.BoxChild table3Child = (Gtk.Box.BoxChild)dialogBox[this.table3];
			table3Child.Position = 0;
			table3Child.Expand = false;
			table3Child.Fill = false;
			
			// Two rows in one column: the scrolled note in row 0 and the Donate button below it in
			// row 1.
			this.table4 = new Gtk.Table(2, 1, false);
			this.table4.Name = "table4";
			this.table4.RowSpacing = 6;
			this.table4.ColumnSpacing = 6;
			
			this.ctrlDonate = new Gtk.Button();
			this.ctrlDonate.TooltipMarkup = "Will open up a link to Donate via PayPal, safe and secure.  You are free to choose an amount.";
			this.ctrlDonate.CanFocus = true;
			this.ctrlDonate.Name = "ctrlDonate";
			this.ctrlDonate.UseUnderline = true;
			this.ctrlDonate.Label = Mono.Unix.Catalog.GetString("Donate");
			this.table4.Add(this.ctrlDonate);
			Gtk.Table.TableChild donateCell = (Gtk.Table.TableChild)this.table4[this.ctrlDonate];
			donateCell.TopAttach = 1;
			donateCell.BottomAttach = 2;
			donateCell.XOptions = Gtk.AttachOptions.Fill;
			donateCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.GtkScrolledWindow = new Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			
			this.ctrlDonateNote = new Gtk.TextView();
			this.ctrlDonateNote.Buffer.Text = "Thank you for using this librarian software.  It's a simple tool that I felt was needed given that there didn't seem to be many other choices.  All (or most) the imperfections and bugs are likely mine - as are the things that work well too!  \n\nIf you find this software useful, please consider donating a little something.  Whether $5 or $25, it will be greatly appreciated.  I wrote this in my spare time, all in the hope that this little tool might someway make all of our musical creative efforts just a bit easier - and creative!  Thank you for your support.\n\nSincerely, \n\nSam Porter";
			this.ctrlDonateNote.WidthRequest = 444;
			this.ctrlDonateNote.HeightRequest = 255;
			this.ctrlDonateNote.CanFocus = true;
			this.ctrlDonateNote.Name = "ctrlDonateNote";
			// Read-only but focusable, so the note can still be selected and copied.
			this.ctrlDonateNote.Editable = false;
			this.ctrlDonateNote.WrapMode = Gtk.WrapMode.Word;
			this.GtkScrolledWindow.Add(this.ctrlDonateNote);
			this.table4.Add(this.GtkScrolledWindow);
			Gtk.Table.TableChild noteCell = (Gtk.Table.TableChild)this.table4[this.GtkScrolledWindow];
			// Only XOptions is set, so the note keeps the default vertical Expand and Fill and
			// takes the spare height.
			noteCell.XOptions = Gtk.AttachOptions.Fill;
			
			dialogBox.Add(this.table4);
			Gtk.Box.BoxChild table4Child = (Gtk.Box.BoxChild)dialogBox[this.table4];
			table4Child.Position = 1;
			
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			
			this.ctrlOK = new Gtk.Button();
			this.ctrlOK.CanDefault = true;
			this.ctrlOK.CanFocus = true;
			this.ctrlOK.Name = "ctrlOK";
			this.ctrlOK.UseStock = true;
			this.ctrlOK.UseUnderline = true;
			this.ctrlOK.Label = "gtk-ok";
			// Registering it as an action widget makes its click emit the Ok response on its own,
			// in addition to OnCtrlOKClicked.
			this.AddActionWidget(this.ctrlOK, Gtk.ResponseType.Ok);
			Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.ctrlOK];
			okChild.Expand = false;
			okChild.Fill = false;
			
			// ShowAll reaches every nested widget, and the dialog itself is then shown.
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 470;
			this.DefaultHeight = 535;
			this.Show();
			
			// Hooked up only after the dialog is visible, so these handlers fire for user clicks
			// and not during setup.
			this.ctrlDonate.Clicked += new System.EventHandler(this.OnCtrlDonateClicked);
			this.ctrlOK.Clicked += new System.EventHandler(this.OnCtrlOKClicked);
		}
	}
}
