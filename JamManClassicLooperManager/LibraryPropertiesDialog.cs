/*
 * Shows one library's details in a modal dialog and lets the user change its name, author and
 * WAV-to-mono setting. The caller must call DisplayDetails after construction: it fills the
 * widgets from the library object and keeps that object, which the OK handler later writes into.
 * OK checks that the trimmed name is not empty before writing anything and responding; Cancel
 * responds without touching the object. Version, location and credits are shown but never written
 * back.
 */
using System;
using Gtk;
using JamManClassicLib;

namespace JamManClassicLooperManager
{
	/// <summary>
	/// Filled by DisplayDetails; the results are read from the JMCLibraryInfo passed in once the
	/// dialog responds Ok.
	/// </summary>
	public class LibraryPropertiesDialog : Gtk.Dialog
	{
		private Gtk.Table table5;
		private Gtk.CheckButton ctrlConvertToMono;
		private Gtk.Entry ctrlLibraryAuthor;
		private Gtk.Label ctrlLibraryLocation;
		private Gtk.Entry ctrlLibraryName;
		private Gtk.Label ctrlLibraryVersion;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView ctrlCredits;
		private Gtk.Label label3;
		private Gtk.Label label4;
		private Gtk.Label label5;
		private Gtk.Label label6;
		private Gtk.Label label7;
		private Gtk.Button ctrlCancelBtn;
		private Gtk.Button ctrlOkBtn;
		
		/// <summary>
		/// Stays null until DisplayDetails runs; OnCtrlOkBtnClicked writes into it without a null
		/// check, so OK with a non-empty name before DisplayDetails throws.
		/// </summary>
		private JMCLibraryInfo mLibInfo = null;
		
		public LibraryPropertiesDialog()
		{
			this.Build();
		}
		
		/// <summary>
		/// libPath is only displayed and is not stored, so it cannot be changed here; the check
		/// box's design-time default of true is overwritten by the library's own setting.
		/// </summary>
		public void DisplayDetails(JMCLibraryInfo libInfo, string libPath)
		{
			ctrlLibraryVersion.Text = libInfo.Version;
			ctrlLibraryLocation.Text = libPath;
			ctrlLibraryName.Text = libInfo.Name;
			ctrlLibraryAuthor.Text = libInfo.Author;
			ctrlCredits.Buffer.Text = libInfo.Credits;
			ctrlConvertToMono.Active = libInfo.ConvertWAVToMono;
			
			this.mLibInfo = libInfo;
		}

		/// <summary>
		/// A name that is empty or all whitespace makes the handler return at once, so the dialog
		/// stays open with nothing written; otherwise name and author are stored trimmed, for
		/// example "  Loops  " becomes "Loops".
		/// </summary>
		protected void OnCtrlOkBtnClicked (object sender, EventArgs e)
		{
			if (ctrlLibraryName.Text.Trim().Length == 0)
			{
				// No message is shown; the user sees the click do nothing.
				return;
			}
			
			mLibInfo.Name = ctrlLibraryName.Text.Trim();
			// An empty author is allowed and is stored as an empty string.
			mLibInfo.Author = ctrlLibraryAuthor.Text.Trim();
			mLibInfo.ConvertWAVToMono = ctrlConvertToMono.Active;
			this.Respond(Gtk.ResponseType.Ok);
		}

		/// <summary>
		/// Leaves mLibInfo as it was, so the object keeps the values from before the dialog opened.
		/// </summary>
		protected void OnCtrlCancelBtnClicked (object sender, EventArgs e)
		{
			this.Respond(Gtk.ResponseType.Cancel);
		}
		
		/// <summary>
		/// Lays out the caption/value table and the Cancel and OK buttons, shows everything, and
		/// wires the click handlers last.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "JamManClassicLooperManager.LibraryPropertiesDialog";
			this.Title = Mono.Unix.Catalog.GetString("Library Properties");
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			Gtk.VBox dialogBox = this.VBox;
			dialogBox.Name = "dialog1_VBox";
			dialogBox.BorderWidth = 2;
			
			// Captions are in column 0 and values in column 1; row 0 is the version, 1 the
			// location, 2 the name, 3 the author, 4 the mono check box with no caption, and 5 the
			// credits.
			this.table5 = new Gtk.Table(7, 2, false);
			this.table5.Name = "table5";
			this.table5.RowSpacing = 6;
			this.table5.ColumnSpacing = 6;
			
			this.ctrlConvertToMono = new Gtk.CheckButton();
			this.ctrlConvertToMono.CanFocus = true;
			this.ctrlConvertToMono.Name = "ctrlConvertToMono";
			this.ctrlConvertToMono.Label = Mono.Unix.Catalog.GetString("Convert WAV files to mono/44.1");
			// Only a starting state; DisplayDetails replaces it with the library's setting.
			this.ctrlConvertToMono.Active = true;
			this.ctrlConvertToMono.DrawIndicator = true;
			this.ctrlConvertToMono.UseUnderline = true;
			this.table5.Add(this.ctrlConvertToMono);
			Gtk.Table.TableChild monoCell = (Gtk.Table.TableChild)this.table5[this.ctrlConvertToMono];
			monoCell.TopAttach = 4;
			monoCell.BottomAttach = 5;
			monoCell.LeftAttach = 1;
			monoCell.RightAttach = 2;
			monoCell.XOptions = Gtk.AttachOptions.Fill;
			monoCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryAuthor = new Gtk.Entry();
			this.ctrlLibraryAuthor.CanFocus = true;
			this.ctrlLibraryAuthor.Name = "ctrlLibraryAuthor";
			this.ctrlLibraryAuthor.IsEditable = true;
			this.ctrlLibraryAuthor.InvisibleChar = '•';
			this.table5.Add(this.ctrlLibraryAuthor);
			Gtk.Table.TableChild authorCell = (Gtk.Table.TableChild)this.table5[this.ctrlLibraryAuthor];
			authorCell.TopAttach = 3;
			authorCell.BottomAttach = 4;
			authorCell.LeftAttach = 1;
			authorCell.RightAttach = 2;
			authorCell.XOptions = Gtk.AttachOptions.Fill;
			authorCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryLocation = new Gtk.Label();
			this.ctrlLibraryLocation.Name = "ctrlLibraryLocation";
			this.ctrlLibraryLocation.Xalign = 0F;
			// The placeholder text is replaced by libPath in DisplayDetails.
			this.ctrlLibraryLocation.LabelProp = Mono.Unix.Catalog.GetString("[Dynamic]");
			this.table5.Add(this.ctrlLibraryLocation);
			Gtk.Table.TableChild locationCell = (Gtk.Table.TableChild)this.table5[this.ctrlLibraryLocation];
			locationCell.TopAttach = 1;
			locationCell.BottomAttach = 2;
			locationCell.LeftAttach = 1;
			locationCell.RightAttach = 2;
			locationCell.XOptions = Gtk.AttachOptions.Fill;
			locationCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryName = new Gtk.Entry();
			// The width request on the name entry sets the minimum width of the whole value
			// column.
			this.ctrlLibraryName.WidthRequest = 350;
			this.ctrlLibraryName.CanFocus = true;
			this.ctrlLibraryName.Name = "ctrlLibraryName";
			this.ctrlLibraryName.IsEditable = true;
			this.ctrlLibraryName.InvisibleChar = '•';
			this.table5.Add(this.ctrlLibraryName);
			Gtk.Table.TableChild nameCell = (Gtk.Table.TableChild)this.table5[this.ctrlLibraryName];
			nameCell.TopAttach = 2;
			nameCell.BottomAttach = 3;
			nameCell.LeftAttach = 1;
			nameCell.RightAttach = 2;
			nameCell.XOptions = Gtk.AttachOptions.Fill;
			nameCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryVersion = new Gtk.Label();
			this.ctrlLibraryVersion.Name = "ctrlLibraryVersion";
			this.ctrlLibraryVersion.Xalign = 0F;
			this.ctrlLibraryVersion.LabelProp = Mono.Unix.Catalog.GetString("1.0");
			this.table5.Add(this.ctrlLibraryVersion);
			Gtk.Table.TableChild versionCell = (Gtk.Table.TableChild)this.table5[this.ctrlLibraryVersion];
			versionCell.LeftAttach = 1;
			versionCell.RightAttach = 2;
			versionCell.XOptions = Gtk.AttachOptions.Fill;
			versionCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.GtkScrolledWindow = new Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			
			this.ctrlCredits = new Gtk.TextView();
			this.ctrlCredits.HeightRequest = 100;
			this.ctrlCredits.CanFocus = true;
			this.ctrlCredits.Name = "ctrlCredits";
			// Credits are read-only here and are not copied back in OnCtrlOkBtnClicked.
			this.ctrlCredits.Editable = false;
			this.ctrlCredits.WrapMode = Gtk.WrapMode.Word;
			this.GtkScrolledWindow.Add(this.ctrlCredits);
			this.table5.Add(this.GtkScrolledWindow);
			Gtk.Table.TableChild creditsCell = (Gtk.Table.TableChild)this.table5[this.GtkScrolledWindow];
			creditsCell.TopAttach = 5;
			creditsCell.BottomAttach = 6;
			creditsCell.LeftAttach = 1;
			creditsCell.RightAttach = 2;
			creditsCell.XOptions = Gtk.AttachOptions.Fill;
			creditsCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Mono.Unix.Catalog.GetString("Version:");
			this.table5.Add(this.label3);
			Gtk.Table.TableChild label3Cell = (Gtk.Table.TableChild)this.table5[this.label3];
			label3Cell.XOptions = Gtk.AttachOptions.Fill;
			label3Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label4 = new Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = Mono.Unix.Catalog.GetString("Name:");
			this.table5.Add(this.label4);
			Gtk.Table.TableChild label4Cell = (Gtk.Table.TableChild)this.table5[this.label4];
			label4Cell.TopAttach = 2;
			label4Cell.BottomAttach = 3;
			label4Cell.XOptions = Gtk.AttachOptions.Fill;
			label4Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label5 = new Gtk.Label();
			this.label5.Name = "label5";
			this.label5.Xalign = 0F;
			this.label5.LabelProp = Mono.Unix.Catalog.GetString("Author:");
			this.table5.Add(this.label5);
			Gtk.Table.TableChild label5Cell = (Gtk.Table.TableChild)this.table5[this.label5];
			label5Cell.TopAttach = 3;
			label5Cell.BottomAttach = 4;
			label5Cell.XOptions = Gtk.AttachOptions.Fill;
			label5Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label6 = new Gtk.Label();
			this.label6.Name = "label6";
			this.label6.Xalign = 0F;
			this.label6.LabelProp = Mono.Unix.Catalog.GetString("Credits:");
			this.table5.Add(this.label6);
			Gtk.Table.TableChild label6Cell = (Gtk.Table.TableChild)this.table5[this.label6];
			label6Cell.TopAttach = 5;
			label6Cell.BottomAttach = 6;
			// Only XOptions is set, so this caption keeps the default vertical Expand and Fill,
			// unlike the other captions.
			label6Cell.XOptions = Gtk.AttachOptions.Fill;
			
			this.label7 = new Gtk.Label();
			this.label7.Name = "label7";
			this.label7.Xalign = 0F;
			this.label7.LabelProp = Mono.Unix.Catalog.GetString("Location:");
			this.table5.Add(this.label7);
			Gtk.Table.TableChild label7Cell = (Gtk.Table.TableChild)this.table5[this.label7];
			label7Cell.TopAttach = 1;
			label7Cell.BottomAttach = 2;
			label7Cell.XOptions = Gtk.AttachOptions.Fill;
			label7Cell.YOptions = Gtk.AttachOptions.Fill;
			
			dialogBox.Add(this.table5);
			Gtk.Box.BoxChild table5Child = (Gtk.Box.BoxChild)dialogBox[this.table5];
			table5Child.Position = 0;
			
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			
			this.ctrlCancelBtn = new Gtk.Button();
			this.ctrlCancelBtn.CanDefault = true;
			this.ctrlCancelBtn.CanFocus = true;
			this.ctrlCancelBtn.Name = "ctrlCancelBtn";
			this.ctrlCancelBtn.UseStock = true;
			this.ctrlCancelBtn.UseUnderline = true;
			this.ctrlCancelBtn.Label = "gtk-cancel";
			// As an action widget, Cancel responds by itself when clicked; its handler sends the
			// same Cancel response.
			this.AddActionWidget(this.ctrlCancelBtn, Gtk.ResponseType.Cancel);
			Gtk.ButtonBox.ButtonBoxChild cancelChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.ctrlCancelBtn];
			cancelChild.Expand = false;
			cancelChild.Fill = false;
			
			this.ctrlOkBtn = new Gtk.Button();
			this.ctrlOkBtn.CanDefault = true;
			this.ctrlOkBtn.CanFocus = true;
			this.ctrlOkBtn.Name = "ctrlOkBtn";
			this.ctrlOkBtn.UseStock = true;
			this.ctrlOkBtn.UseUnderline = true;
			this.ctrlOkBtn.Label = "gtk-ok";
			// PackEnd instead of AddActionWidget means a click emits no automatic response, so the
			// dialog closes only when OnCtrlOkBtnClicked passes the name check and calls Respond.
			actionArea.PackEnd(this.ctrlOkBtn, false, true, 0);
			Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.ctrlOkBtn];
			// Position 1 puts OK after Cancel in the end-aligned button box.
			okChild.Position = 1;
			okChild.Expand = false;
			okChild.Fill = false;
			
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 433;
			this.DefaultHeight = 335;
			this.Show();
			
			this.ctrlCancelBtn.Clicked += new System.EventHandler(this.OnCtrlCancelBtnClicked);
			// Wired after Show, so the name check runs only for user clicks.
			this.ctrlOkBtn.Clicked += new System.EventHandler(this.OnCtrlOkBtnClicked);
		}
	}
}
