/*
 * Shows a JMCSettings object in a dialog and writes edits back into it. DisplayWithSetings has to
 * run before OK is clicked, because it stores the settings object that the OK handler later
 * changes. The two chooser handlers copy each picked path into its text field, and OK copies those
 * fields and the check boxes into the stored object. Cancel responds without changing anything.
 */
using System;
using System.IO;
using Gtk;
using JamManClassicLib;

namespace JamManClassicLooperManager
{
	public partial class SettingsDialog : Gtk.Dialog
	{
		JMCSettings mSettings = null;
		
		public SettingsDialog ()
		{
			Build ();
		}
		
		public void DisplayWithSetings (JMCSettings settings, bool isLibraryOpen, bool hasJamManConnection)
		{
			mSettings = settings;
			if (File.Exists(mSettings.LibraryFile))
			{
				// If the chooser can't select the path, the path still shows in the text field.
				if (!this.ctrlFilePickerBtn.SelectFilename(mSettings.LibraryPath))
				{
					this.ctrlLibraryFolder.Text = mSettings.LibraryPath;
				}
			}else
			{
				this.ctrlLibraryFolder.Text = mSettings.LibraryPath;
			}
			
			if (!string.IsNullOrEmpty(mSettings.RecentJamManDeviceLocation) && Directory.Exists(mSettings.RecentJamManDeviceLocation))
			{
				if (!this.ctrlJamManChooser.SelectFilename(mSettings.RecentJamManDeviceLocation))
				{
					this.ctrlRecentJamManPath.Text = mSettings.RecentJamManDeviceLocation;
				}
			}else
			{
				this.ctrlRecentJamManPath.Text = mSettings.RecentJamManDeviceLocation;
			}
			
			this.ctrlDetectAndImportSlotChanges.Active = mSettings.DetectAndImportModifiedSlots;
			this.ctrlConfirmSlotCopy.Active = mSettings.ConfirmSlotCopy;
			
			// While a library is open or a device is connected, the matching chooser is disabled.
			this.ctrlFilePickerBtn.Sensitive = !isLibraryOpen;
			this.ctrlJamManChooser.Sensitive = !hasJamManConnection;
		}

		protected void OnCtrlFilePickerBtnSelectionChanged (object sender, EventArgs e)
		{
			this.ctrlLibraryFolder.Text = this.ctrlFilePickerBtn.Filename;
		}

		protected void OnCtrlJamManChooserSelectionChanged (object sender, EventArgs e)
		{
			this.ctrlRecentJamManPath.Text = this.ctrlJamManChooser.Filename;
		}

		protected void OnCtrlOKBtnClicked (object sender, EventArgs e)
		{
			if (!mSettings.IsExistingLibraryDetectedFromPath(this.ctrlLibraryFolder.Text))
			{
				// no library there: the library folder stays as it was, the other settings are kept
				this.ctrlLibraryFolder.Text = mSettings.LibraryPath;
			}
			mSettings.LibraryPath = this.ctrlLibraryFolder.Text;
			mSettings.RecentJamManDeviceLocation =  this.ctrlRecentJamManPath.Text;
			mSettings.DetectAndImportModifiedSlots = this.ctrlDetectAndImportSlotChanges.Active;
			mSettings.ConfirmSlotCopy = this.ctrlConfirmSlotCopy.Active;
			// Edits go straight into the caller's settings object.
			Respond(ResponseType.Ok);
		}

		protected void OnCtrlCancelBtnClicked (object sender, EventArgs e)
		{
			Respond(ResponseType.Cancel);
		}
	}
}
