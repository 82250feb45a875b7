/*
 * Collects a new library's name, author, parent folder and the choice to convert WAV files to mono
 * 44.1 kHz. Build lays out the widgets in a four-row, two-column table, with labels on the left
 * and inputs on the right. It also adds Cancel and OK buttons, which end the dialog with the
 * Cancel and Yes responses. After the dialog returns, the caller reads the trimmed name and
 * author, the checkbox and TargetLibraryDirectory.
 */
using System;
using Gtk;

namespace JamManClassicLooperManager
{
	public class CreateNewLibraryDialog : Gtk.Dialog
	{
		private Gtk.Table table1;
		private Gtk.Entry ctrlLibraryName;
		private Gtk.Entry ctrlLibraryAuthor;
		private Gtk.FileChooserButton ctrlLibraryLocation;
		private Gtk.CheckButton ctrlConvertToMono;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.Label label3;
		private Gtk.Button ctrlCancelBtn;
		private Gtk.Button ctrlOkBtn;
		
		public CreateNewLibraryDialog()
		{
			this.Build();
		}
		
		public string LibraryName
		{
			// Trimmed, so a name made only of spaces counts as empty in TargetLibraryDirectory.
			get { return ctrlLibraryName.Text.Trim(); }
		}
		
		public string Author
		{
			get { return ctrlLibraryAuthor.Text.Trim(); }
		}
		
		public bool ConvertWavToMono
		{
			get { return ctrlConvertToMono.Active; }
		}
		
		// The new library's own folder: the chosen location plus the library's name.
		public string TargetLibraryDirectory
		{
			get
			{
				// Without a chosen folder or a name there is no directory to build, so callers get
				// an empty string they can test for. For example, the location /data/Loops with
				// the name "Live Set" gives /data/Loops/Live Set.
				if (string.IsNullOrEmpty(ctrlLibraryLocation.Filename) || LibraryName.Length == 0)
				{
					return string.Empty;
				}
				return System.IO.Path.Combine(ctrlLibraryLocation.Filename, LibraryName);
			}
		}
		
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "JamManClassicLooperManager.CreateNewLibraryDialog";
			this.Title = Mono.Unix.Catalog.GetString("Create New Library");
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			Gtk.VBox dialogBox = this.VBox;
			dialogBox.Name = "dialog1_VBox";
			dialogBox.BorderWidth = 2;
			
			// The four rows hold the name, the author, the location and the mono option. Labels go
			// in column 0 and inputs in column 1, each placed through its child's attach
			// properties after Add.
			this.table1 = new Gtk.Table(4, 2, false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = 6;
			this.table1.ColumnSpacing = 6;
			
			this.ctrlLibraryName = new Gtk.Entry();
			// This width request sets the minimum width of the input column.
			this.ctrlLibraryName.WidthRequest = 350;
			this.ctrlLibraryName.CanFocus = true;
			this.ctrlLibraryName.Name = "ctrlLibraryName";
			this.ctrlLibraryName.IsEditable = true;
			this.ctrlLibraryName.InvisibleChar = '•';
			this.table1.Add(this.ctrlLibraryName);
			// Add puts a child into the table's first cell, and the TableChild properties then
			// move it. LeftAttach 1 to RightAttach 2 is column 1, and the top stays at 0, the name
			// row.
			Gtk.Table.TableChild nameCell = (Gtk.Table.TableChild)this.table1[this.ctrlLibraryName];
			nameCell.LeftAttach = 1;
			nameCell.RightAttach = 2;
			nameCell.XOptions = Gtk.AttachOptions.Fill;
			nameCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryAuthor = new Gtk.Entry();
			this.ctrlLibraryAuthor.CanFocus = true;
			this.ctrlLibraryAuthor.Name = "ctrlLibraryAuthor";
			this.ctrlLibraryAuthor.IsEditable = true;
			this.ctrlLibraryAuthor.InvisibleChar = '•';
			this.table1.Add(this.ctrlLibraryAuthor);
			Gtk.Table.TableChild authorCell = (Gtk.Table.TableChild)this.table1[this.ctrlLibraryAuthor];
			// Row 1, the author row.
			authorCell.TopAttach = 1;
			authorCell.BottomAttach = 2;
			authorCell.LeftAttach = 1;
			authorCell.RightAttach = 2;
			authorCell.XOptions = Gtk.AttachOptions.Fill;
			authorCell.YOptions = Gtk.AttachOptions.Fill;
			
			// SelectFolder makes the button return a folder, which TargetLibraryDirectory uses as
			// the parent of the new library folder.
			this.ctrlLibraryLocation = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select the Library Location"), Gtk.FileChooserAction.SelectFolder);
			this.ctrlLibraryLocation.TooltipMarkup = "The library is created in a new folder of its name inside this folder.";
			this.ctrlLibraryLocation.Name = "ctrlLibraryLocation";
			this.table1.Add(this.ctrlLibraryLocation);
			Gtk.Table.TableChild locationCell = (Gtk.Table.TableChild)this.table1[this.ctrlLibraryLocation];
			locationCell.TopAttach = 2;
			locationCell.BottomAttach = 3;
			locationCell.LeftAttach = 1;
			locationCell.RightAttach = 2;
			locationCell.XOptions = Gtk.AttachOptions.Fill;
			locationCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlConvertToMono = new Gtk.CheckButton();
			this.ctrlConvertToMono.CanFocus = true;
			this.ctrlConvertToMono.Name = "ctrlConvertToMono";
			this.ctrlConvertToMono.Label = Mono.Unix.Catalog.GetString("Convert WAV files to mono/44.1");
			// Checked by default, so conversion is on unless the user clears it.
			this.ctrlConvertToMono.Active = true;
			this.ctrlConvertToMono.DrawIndicator = true;
			this.ctrlConvertToMono.UseUnderline = true;
			this.table1.Add(this.ctrlConvertToMono);
			Gtk.Table.TableChild monoCell = (Gtk.Table.TableChild)this.table1[this.ctrlConvertToMono];
			monoCell.TopAttach = 3;
			monoCell.BottomAttach = 4;
			monoCell.LeftAttach = 1;
			monoCell.RightAttach = 2;
			monoCell.XOptions = Gtk.AttachOptions.Fill;
			monoCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString("Name:");
			this.table1.Add(this.label1);
			// Attach properties left unset keep their default of 0 to 1, so label1 sits at row 0,
			// column 0, beside the name entry.
			Gtk.Table.TableChild label1Cell = (Gtk.Table.TableChild)this.table1[this.label1];
			label1Cell.XOptions = Gtk.AttachOptions.Fill;
			label1Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.LabelProp = Mono.Unix.Catalog.GetString("Author:");
			this.table1.Add(this.label2);
			Gtk.Table.TableChild label2Cell = (Gtk.Table.TableChild)this.table1[this.label2];
			label2Cell.TopAttach = 1;
			label2Cell.BottomAttach = 2;
			label2Cell.XOptions = Gtk.AttachOptions.Fill;
			label2Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Mono.Unix.Catalog.GetString("Location:");
			this.table1.Add(this.label3);
			Gtk.Table.TableChild label3Cell = (Gtk.Table.TableChild)this.table1[this.label3];
			label3Cell.TopAttach = 2;
			label3Cell.BottomAttach = 3;
			label3Cell.XOptions = Gtk.AttachOptions.Fill;
			label3Cell.YOptions = Gtk.AttachOptions.Fill;
			
			dialogBox.Add(this.table1);
			Gtk.Box.BoxChild table1Child = (Gtk.Box.BoxChild)dialogBox[this.table1];
			table1Child.Position = 0;
			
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
			// AddActionWidget ties the button to its response, so Cancel ends the dialog with
			// ResponseType.Cancel.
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
			// OK answers ResponseType.Yes rather than Ok, so callers must compare against Yes.
			this.AddActionWidget(this.ctrlOkBtn, Gtk.ResponseType.Yes);
			Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.ctrlOkBtn];
			// Position 1 puts OK after Cancel at the right end of the End-aligned button box.
			okChild.Position = 1;
			okChild.Expand = false;
			okChild.Fill = false;
			
			if (this.Child != null)
			{
				// Makes every child visible before the window itself is shown below.
				this.Child.ShowAll();
			}
			this.DefaultWidth = 433;
			this.DefaultHeight = 200;
			this.Show();
		}
	}
}
