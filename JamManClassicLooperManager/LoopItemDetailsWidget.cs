/*
 * A panel that shows one loop's five settings and writes the user's edits straight into that
 * loop's JamManLoopInfo. DisplaySlotSettings, DisplayForLibraryOnly and DisplayEmptySettings all
 * go through DisplayLoop, which remembers the slot and loop and fills the controls with the guard
 * flag set. OnSettingChanged then copies every control back into the remembered loop. Only when a
 * slot is shown does it raise OnSlotDetailsChanged with that slot. Tempo is shown in beats per
 * minute but stored as samples per beat, converted through samples per minute.
 */
using System;
using Gtk;
using JamManClassicLib;

namespace JamManClassicLooperManager
{
	// Shows and edits the loop settings of the selected slot or library item.
	public class LoopItemDetailsWidget : Gtk.Bin
	{
		/// <summary>
		/// 44100 samples per second times 60 gives 2,646,000 per minute. Dividing by samples per
		/// beat gives BPM, so 2646000 / 22050 = 120.
		/// </summary>
		private const double cSamplesPerMinute = 44100 * 60;
		
		private Gtk.VBox vbox1;
		private Gtk.Label ctrlDetailsTitle;
		private Gtk.Table table1;
		private Gtk.ComboBox ctrlLoopMode;
		private Gtk.ComboBox ctrlStopMode;
		private Gtk.SpinButton ctrlTempo;
		private Gtk.SpinButton ctrlTimeSignature;
		private Gtk.SpinButton ctrlRhythm;
		
		private JamManSlotInfo mSlotInfo = null;
		private JamManLoopInfo mLoopInfo = null;
		/// <summary>
		/// Set while DisplayLoop fills the controls, so the change events this raises neither write
		/// back nor report a change.
		/// </summary>
		private bool mIsDisplaying = false;
		
		public event Action<JamManSlotInfo> OnSlotDetailsChanged;
		
		public LoopItemDetailsWidget()
		{
			this.Build();
			DisplayEmptySettings();
		}
		
		public void DisplaySlotSettings(JamManSlotInfo slotInfo)
		{
			if (slotInfo == null)
			{
				DisplayEmptySettings();
				return;
			}
			// An empty slot shows its settings but can't be edited.
			DisplayLoop(slotInfo, slotInfo.LoopInfo, string.Format("Slot {0:00}", slotInfo.SlotNumber), !slotInfo.IsEmpty);
		}
		
		public void DisplayForLibraryOnly(JMCLibraryItem libItem, bool isEditable)
		{
			// No slot is remembered here, so edits change libItem.LoopInfo in place but raise no
			// event.
			DisplayLoop(null, libItem.LoopInfo, "Library item: " + libItem.Name, isEditable);
		}
		
		public void DisplayEmptySettings()
		{
			DisplayLoop(null, null, "No loop selected.", false);
		}
		
		private void DisplayLoop(JamManSlotInfo slotInfo, JamManLoopInfo loopInfo, string title, bool isEditable)
		{
			mIsDisplaying = true;
			mSlotInfo = slotInfo;
			mLoopInfo = loopInfo;
			ctrlDetailsTitle.Text = title;
			// The whole table is hidden when no loop is shown.
			table1.Visible = loopInfo != null;
			table1.Sensitive = isEditable;
			if (loopInfo != null)
			{
				// The combo index equals the enum value because NewComboBox lists the names in
				// declaration order.
				ctrlLoopMode.Active = (int)loopInfo.LoopModeType;
				ctrlStopMode.Active = (int)loopInfo.StopModeType;
				ctrlTempo.Value = cSamplesPerMinute / loopInfo.Tempo;
				ctrlTimeSignature.Value = loopInfo.TimeSignatureType;
				ctrlRhythm.Value = loopInfo.RhythmType;
			}
			mIsDisplaying = false;
		}
		
		protected void OnSettingChanged(object sender, EventArgs e)
		{
			if (mIsDisplaying || mLoopInfo == null)
			{
				return;
			}
			// Any single change rewrites all five values from the controls.
			mLoopInfo.LoopModeType = (JamManLoopMode)ctrlLoopMode.Active;
			mLoopInfo.StopModeType = (JamManStopMode)ctrlStopMode.Active;
			// Converting back rounds to whole samples: 100 BPM gives 26460.
			mLoopInfo.Tempo = (int)Math.Round(cSamplesPerMinute / ctrlTempo.Value);
			mLoopInfo.TimeSignatureType = ctrlTimeSignature.ValueAsInt;
			mLoopInfo.RhythmType = ctrlRhythm.ValueAsInt;
			// Library-only edits have no slot, so listeners hear only about slot changes.
			if (mSlotInfo != null && OnSlotDetailsChanged != null)
			{
				OnSlotDetailsChanged(mSlotInfo);
			}
		}
		
		// A Gtk.Bin leaves sizing to its subclass: the child gets all of it.
		protected override void OnSizeRequested(ref Gtk.Requisition requisition)
		{
			// The child's requested size becomes the widget's own.
			requisition = this.Child.SizeRequest();
		}
		
		protected override void OnSizeAllocated(Gdk.Rectangle allocation)
		{
			base.OnSizeAllocated(allocation);
			this.Child.SizeAllocate(allocation);
		}
		
		private void AddCell(Gtk.Widget widget, uint column)
		{
			this.table1.Add(widget);
			Gtk.Table.TableChild cell = (Gtk.Table.TableChild)this.table1[widget];
			cell.LeftAttach = column;
			cell.RightAttach = column + 1;
			cell.XOptions = Gtk.AttachOptions.Fill;
			cell.YOptions = Gtk.AttachOptions.Fill;
		}
		
		private Gtk.Label NewLabel(string name, string text)
		{
			Gtk.Label label = new Gtk.Label();
			label.Name = name;
			label.Xalign = 1F;
			label.LabelProp = Mono.Unix.Catalog.GetString(text);
			return label;
		}
		
		private Gtk.ComboBox NewComboBox(string name, Type enumType)
		{
			Gtk.ComboBox combo = Gtk.ComboBox.NewText();
			combo.Name = name;
			foreach (string word in Enum.GetNames(enumType))
			{
				combo.AppendText(word);
			}
			return combo;
		}
		
		private Gtk.SpinButton NewSpinButton(string name, double min, double max, uint digits)
		{
			Gtk.SpinButton spin = new Gtk.SpinButton(min, max, 1);
			spin.CanFocus = true;
			spin.Name = name;
			spin.Digits = digits;
			spin.Numeric = true;
			return spin;
		}
		
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "JamManClassicLooperManager.LoopItemDetailsWidget";
			
			this.vbox1 = new Gtk.VBox();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.vbox1.BorderWidth = 3;
			
			this.ctrlDetailsTitle = new Gtk.Label();
			this.ctrlDetailsTitle.Name = "ctrlDetailsTitle";
			this.ctrlDetailsTitle.Xalign = 0F;
			this.vbox1.PackStart(this.ctrlDetailsTitle, false, false, 0);
			
			// One row of ten columns, holding five label and control pairs side by side.
			this.table1 = new Gtk.Table(1, 10, false);
			this.table1.Name = "table1";
			this.table1.ColumnSpacing = 6;
			
			this.ctrlLoopMode = NewComboBox("ctrlLoopMode", typeof(JamManLoopMode));
			this.ctrlStopMode = NewComboBox("ctrlStopMode", typeof(JamManStopMode));
			// 20 to 400 BPM corresponds to stored tempos of 132300 down to 6615 samples per beat,
			// shown with one decimal place.
			this.ctrlTempo = NewSpinButton("ctrlTempo", 20, 400, 1);
			this.ctrlTimeSignature = NewSpinButton("ctrlTimeSignature", 0, 99, 0);
			this.ctrlRhythm = NewSpinButton("ctrlRhythm", 0, 99, 0);
			
			AddCell(NewLabel("label1", "Loop Mode:"), 0);
			AddCell(this.ctrlLoopMode, 1);
			AddCell(NewLabel("label2", "Stop Mode:"), 2);
			AddCell(this.ctrlStopMode, 3);
			AddCell(NewLabel("label3", "Tempo (BPM):"), 4);
			AddCell(this.ctrlTempo, 5);
			AddCell(NewLabel("label4", "Time Signature:"), 6);
			AddCell(this.ctrlTimeSignature, 7);
			AddCell(NewLabel("label5", "Rhythm:"), 8);
			AddCell(this.ctrlRhythm, 9);
			this.vbox1.PackStart(this.table1, false, false, 0);
			this.Add(this.vbox1);
			
			this.vbox1.ShowAll();
			// Set after ShowAll so that later ShowAll calls on a parent don't reveal the table;
			// only DisplayLoop sets its visibility.
			this.table1.NoShowAll = true; // shown only while a loop is displayed
			
			// Every control shares one handler, which rereads all five values.
			this.ctrlLoopMode.Changed += new System.EventHandler(this.OnSettingChanged);
			this.ctrlStopMode.Changed += new System.EventHandler(this.OnSettingChanged);
			this.ctrlTempo.ValueChanged += new System.EventHandler(this.OnSettingChanged);
			this.ctrlTimeSignature.ValueChanged += new System.EventHandler(this.OnSettingChanged);
			this.ctrlRhythm.ValueChanged += new System.EventHandler(this.OnSettingChanged);
		}
	}
}
