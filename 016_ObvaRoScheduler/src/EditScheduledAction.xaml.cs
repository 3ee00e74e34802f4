/*
 * A dialog that edits a ScheduledAction in place and lists the macros held in the shared
 * SchedulerState. The constructor fills the controls with defaults for a new event, or from the
 * action's current values for an existing one. The OK handler checks the inputs in a fixed order
 * and shows a message box and returns on the first failure. Once every check passes, it writes all
 * fields back to the action, calls CommitToWorker so the action's timer picks up the new settings,
 * and closes with DialogResult true. The checkbox and repeat count handlers enable the period
 * inputs only when the action fires more than once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvaRo.WpfGui.Controls;

namespace ObvaRo.Scheduler
{
	/// <summary>
	/// Interaction logic for EditScheduledAction.xaml
	/// </summary>
	public partial class EditScheduledAction : Window
	{
        protected ScheduledAction scheduledAction;
        protected Scheduler parent;
		protected SchedulerState appState;

        /// <summary>
        /// For a new event, only the name, the enabled box and the macro list are filled, and the
        /// other controls keep their XAML defaults. An empty name is replaced with "New Event" on
        /// the action itself, before the dialog is confirmed.
        /// </summary>
        public EditScheduledAction(ScheduledAction scheduledAction, bool newEvent, SchedulerState appState)
        {
            InitializeComponent();

			this.scheduledAction = scheduledAction;
			this.appState = appState;

            if (newEvent)
            {
                this.Title = "Create New Scheduled Event";
                if (string.IsNullOrEmpty(scheduledAction.Name))
                {
                    scheduledAction.Name = "New Event";
                }
                this.nameTextBox.Text = scheduledAction.Name;
                this.enabledCheckBox.IsChecked = true;

                SetMacroComboBox();
            }
            else
            {
                this.Title = "Edit Scheduled Event";
                SetGUIState();
            }
        }

        /// <summary>
        /// Copies the action's current values into the controls. With no StartDateTime, the date
        /// and time pickers keep their defaults.
        /// </summary>
        protected void SetGUIState()
        {
            this.nameTextBox.Text = scheduledAction.Name;
            if (scheduledAction.StartDateTime.HasValue)
            {
                this.datePicker.DisplayDate = scheduledAction.StartDateTime.Value;
                this.datePicker.SelectedDate = scheduledAction.StartDateTime.Value.Date;
            }

            if (scheduledAction.StartDateTime.HasValue)
            {
                this.timePicker.Time = scheduledAction.StartDateTime.Value.TimeOfDay;
            }

            this.enabledCheckBox.IsChecked = scheduledAction.Enabled;

            this.repeatCountBox.Value = scheduledAction.ActionCount;
            this.indefCheckBox.IsChecked = scheduledAction.RepeatIndefinitely;

            // The period is split into its components, so 1.02:30:15 fills 1, 2, 30 and 15;
            // milliseconds are not shown.
            this.repeatDaysBox.Value = scheduledAction.RepeatPeriod.Days;
            this.repeatHoursBox.Value = scheduledAction.RepeatPeriod.Hours;
            this.repeatMinsBox.Value = scheduledAction.RepeatPeriod.Minutes;
            this.repeatSecsBox.Value = scheduledAction.RepeatPeriod.Seconds;

            SetMacroComboBox();
        }

        /// <summary>
        /// An empty entry goes first so that an action with no macro can be shown and chosen. Items
        /// are appended, not cleared, and each constructor path calls this once.
        /// </summary>
        protected void SetMacroComboBox()
        {
            var macros = appState.Macros;

            this.macroComboBox.Items.Add("");

            foreach (var macro in macros)
            {
                this.macroComboBox.Items.Add(macro.Name);
            }

			this.macroComboBox.SelectedItem = scheduledAction.MacroName;
        }

        /// <summary>
        /// The period fields matter only when the action fires more than once, either with a count
        /// of 2 or more or with infinite repeats. With a count of 0 or 1 they are greyed out.
        /// </summary>
        protected void EnablePeriodInput()
        {
            bool enabled = false;

            var repCount = this.repeatCountBox.Value;

            if (this.indefCheckBox.IsChecked.Value || (repCount > 1))
            {
                enabled = true;
            }

            this.repeatDaysBox.IsEnabled = enabled;
            this.repeatHoursBox.IsEnabled = enabled;
            this.repeatMinsBox.IsEnabled = enabled;
            this.repeatSecsBox.IsEnabled = enabled;
        }

        /// <summary>
        /// This typed handler and RepeatCountBoxValueChanged both just refresh the period inputs.
        /// </summary>
        private void RepeatCountBoxOnValueChanged(object sender, int e)
        {
            this.EnablePeriodInput();
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Check time set:
            if (!timePicker.Time.HasValue)
            {
                System.Windows.MessageBox.Show("Please enter a start time", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(this.nameTextBox.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Please give the scheduled event a name.", "No Name Given", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            // Names are compared ignoring case, and the action being edited is excluded so that
            // keeping its own name passes. For example, "Backup" clashes with another action named
            // "BACKUP".
            bool nameExists = appState.Actions.Any(a => a.Name.Equals(this.nameTextBox.Text, StringComparison.InvariantCultureIgnoreCase) && a != scheduledAction);
            if (nameExists)
			{
				System.Windows.MessageBox.Show("Event name '"+ this.nameTextBox.Text + "' already exists - please select a new name.", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return;
			}
            // This check runs even when infinite repeat is checked and the count box is disabled.
            if (this.repeatCountBox.Value < 1)
            {
                System.Windows.MessageBox.Show("At least 1 action needs to be scheduled in the event.", "Information", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            TimeSpan repeatPeriod;
            // The TimeSpan constructor throws when the total is beyond TimeSpan's range, and that
            // case is reported as a period that is too long.
            try
            {
                repeatPeriod = new TimeSpan(this.repeatDaysBox.Value, this.repeatHoursBox.Value, this.repeatMinsBox.Value, this.repeatSecsBox.Value);
            }
            catch (ArgumentOutOfRangeException )
            {
                System.Windows.MessageBox.Show("Repeat period is too long - please reduce it.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            var repCount = this.repeatCountBox.Value;
            // A zero period is rejected only when the action repeats, so a single action may keep
            // 0s.
            if (repCount > 1 || (bool)this.indefCheckBox.IsChecked)
            {
                if (repeatPeriod.Ticks == 0)
                {
                    System.Windows.MessageBox.Show("Please set a repeat period of greater than 0s.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }

            // Falls back to the picker's display date when no date is selected. Milliseconds are
            // dropped because only the hour, minute and second are copied.
            DateTime date = this.datePicker.SelectedDate ?? this.datePicker.DisplayDate;
            TimeSpan time = this.timePicker.Time.Value;
            DateTime startDateTime = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, time.Seconds);
            // The past-start check is skipped for infinite repeats, because the worker then moves
            // the first firing forward to the next period after now.
            if (!this.indefCheckBox.IsChecked.Value)
            {
                if (DateTime.Now > startDateTime)
                {
                    System.Windows.MessageBox.Show("First action is in the past - please adjust the start date & time.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }
            // All checks have passed at this point, and from here the action is overwritten with
            // the control values.
            scheduledAction.StartDateTime = startDateTime;

            scheduledAction.Name = this.nameTextBox.Text;
            scheduledAction.Enabled = this.enabledCheckBox.IsChecked.Value;

            // Choosing the blank first entry stores an empty string rather than null.
            scheduledAction.MacroName = (string)this.macroComboBox.SelectedItem;
            scheduledAction.ActionCount = repCount;
            scheduledAction.RepeatIndefinitely = this.indefCheckBox.IsChecked.Value;
            scheduledAction.RepeatPeriod = repeatPeriod;

            if (repCount == 0 && !scheduledAction.RepeatIndefinitely)
            {
                var res = System.Windows.MessageBox.Show("No repeats have been set for this scheduled action. Continue?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
                if (res != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Reapplies the new settings to the action's worker, which resets its state and timer,
            // before the dialog closes with a true result.
            scheduledAction.CommitToWorker();

            this.DialogResult = true;
            this.Close();
        }

        private void IndefCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // With infinite repeats the count no longer applies, so its box is disabled while the
            // box is checked.
            this.repeatCountBox.IsEnabled = !this.indefCheckBox.IsChecked.Value;
            this.EnablePeriodInput();
        }

        private void RepeatCountBoxValueChanged(object sender, EventArgs e)
        {
            this.EnablePeriodInput();
        }

        /// <summary>
        /// Returns the same action instance that was passed in and edited.
        /// </summary>
        public ScheduledAction ScheduledAction
        {
            get
            {
                return this.scheduledAction;
            }
        }

        /// <summary>
        /// Closes without writing the control values back to the action.
        /// </summary>
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
