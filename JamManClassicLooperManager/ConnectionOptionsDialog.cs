using System;
using Gtk;
using JamManClassicLib;

namespace JamManClassicLooperManager
{
	/// <summary>
	/// Edits a connection's name. The JamMan location and the library name are shown only for
	/// reference.
	/// </summary>
	public class ConnectionOptionsDialog : Gtk.Dialog
	{
		private Gtk.Table table1;
		private Gtk.Entry ctrlConnectionName;
		private Gtk.Label ctrlJamManLocation;
		private Gtk.Label ctrlLibraryName;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.Label label3;
		private Gtk.Button ctrlCancelBtn;
		private Gtk.Button ctrlOkBtn;
		
		private JamManConnectInfo mConnectionInfo = null;
		
		public ConnectionOptionsDialog()
		{
			this.Build();
		}
		
		/// <summary>
		/// This must be called before OK can be clicked. OK writes to mConnectionInfo, which is
		/// null until then.
		/// </summary>
		public void DisplayDetails(JamManConnectInfo connectionInfo, JMCLibrary library)
		{
			ctrlConnectionName.Text = connectionInfo.ConnectionName;
			ctrlJamManLocation.Text = connectionInfo.JamManFullPath;
			// library and its LibraryInfo must not be null here.
			ctrlLibraryName.Text = library.LibraryInfo.Name;
			
			// A reference is kept, so OK changes the caller's object directly.
			this.mConnectionInfo = connectionInfo;
		}
		
		protected void OnCtrlOkBtnClicked (object sender, EventArgs e)
		{
			// The name is trimmed, and an empty name is accepted. IsModified is not set.
			mConnectionInfo.ConnectionName = ctrlConnectionName.Text.Trim();
			this.Respond(Gtk.ResponseType.Ok);
		}
		
		protected void OnCtrlCancelBtnClicked (object sender, EventArgs e)
		{
			// Cancel leaves the connection untouched.
			this.Respond(Gtk.ResponseType.Cancel);
		}
		
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "JamManClassicLooperManager.ConnectionOptionsDialog";
			this.Title = Mono.Unix.Catalog.GetString("JamMan Connection Properties");
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			Gtk.VBox dialogBox = this.VBox;
			dialogBox.Name = "dialog1_VBox";
			dialogBox.BorderWidth = 2;
			
			// The table has 3 rows and 2 columns: name, location and library, with captions on the
			// left.
			this.table1 = new Gtk.Table(3, 2, false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = 6;
			this.table1.ColumnSpacing = 6;
			
			this.ctrlConnectionName = new Gtk.Entry();
			this.ctrlConnectionName.WidthRequest = 350;
			this.ctrlConnectionName.CanFocus = true;
			this.ctrlConnectionName.Name = "ctrlConnectionName";
			this.ctrlConnectionName.IsEditable = true;
			this.ctrlConnectionName.InvisibleChar = '•';
			this.table1.Add(this.ctrlConnectionName);
			Gtk.Table.TableChild nameCell = (Gtk.Table.TableChild)this.table1[this.ctrlConnectionName];
			nameCell.LeftAttach = 1;
			nameCell.RightAttach = 2;
			nameCell.XOptions = Gtk.AttachOptions.Fill;
			nameCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlJamManLocation = new Gtk.Label();
			this.ctrlJamManLocation.Name = "ctrlJamManLocation";
			this.ctrlJamManLocation.Xalign = 0F;
			// DisplayDetails replaces this placeholder text.
			this.ctrlJamManLocation.LabelProp = Mono.Unix.Catalog.GetString("[Dynamic]");
			this.table1.Add(this.ctrlJamManLocation);
			Gtk.Table.TableChild locationCell = (Gtk.Table.TableChild)this.table1[this.ctrlJamManLocation];
			locationCell.TopAttach = 1;
			locationCell.BottomAttach = 2;
			locationCell.LeftAttach = 1;
			locationCell.RightAttach = 2;
			locationCell.XOptions = Gtk.AttachOptions.Fill;
			locationCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.ctrlLibraryName = new Gtk.Label();
			this.ctrlLibraryName.Name = "ctrlLibraryName";
			this.ctrlLibraryName.Xalign = 0F;
			this.ctrlLibraryName.LabelProp = Mono.Unix.Catalog.GetString("[Dynamic]");
			this.table1.Add(this.ctrlLibraryName);
			Gtk.Table.TableChild libraryCell = (Gtk.Table.TableChild)this.table1[this.ctrlLibraryName];
			libraryCell.TopAttach = 2;
			libraryCell.BottomAttach = 3;
			libraryCell.LeftAttach = 1;
			libraryCell.RightAttach = 2;
			libraryCell.XOptions = Gtk.AttachOptions.Fill;
			libraryCell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString("Name:");
			this.table1.Add(this.label1);
			Gtk.Table.TableChild label1Cell = (Gtk.Table.TableChild)this.table1[this.label1];
			label1Cell.XOptions = Gtk.AttachOptions.Fill;
			label1Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.LabelProp = Mono.Unix.Catalog.GetString("JamMan Location:");
			this.table1.Add(this.label2);
			Gtk.Table.TableChild label2Cell = (Gtk.Table.TableChild)this.table1[this.label2];
			label2Cell.TopAttach = 1;
			label2Cell.BottomAttach = 2;
			label2Cell.XOptions = Gtk.AttachOptions.Fill;
			label2Cell.YOptions = Gtk.AttachOptions.Fill;
			
			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Mono.Unix.Catalog.GetString("Library:");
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
			// Both buttons are packed in code rather than added as action widgets. Their responses
			// therefore come only from the click handlers.
			this.ActionArea.PackStart(this.ctrlCancelBtn);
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
			this.ActionArea.PackStart(this.ctrlOkBtn);
			Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[this.ctrlOkBtn];
			// Position 1 places OK after Cancel. The End layout pushes both to the right.
			okChild.Position = 1;
			okChild.Expand = false;
			okChild.Fill = false;
			
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 433;
			this.DefaultHeight = 160;
			this.Show();
			
			// Handlers are attached after Show, so none fire while the dialog is being built.
			this.ctrlCancelBtn.Clicked += new System.EventHandler(this.OnCtrlCancelBtnClicked);
			this.ctrlOkBtn.Clicked += new System.EventHandler(this.OnCtrlOkBtnClicked);
		}
	}
}
