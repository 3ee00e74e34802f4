/*
 * Tells typed text changes apart from changes made in code. KeyDown sets a flag and KeyUp clears
 * it, and each TextChanged raises TextChangedEx with UserEdit while the flag is set and CodeEdit
 * otherwise.
 */
using System;
using System.Windows.Forms;

namespace ObvaRo.Gui {
    /// <summary>
    /// TextBox that can report whether an edit is the result of code changing some text, or something the user does
    /// </summary>
    public class SmartTextBox : TextBox {

		/// <summary>
		/// Set only between a KeyDown and its KeyUp, so a change made with no key held, such as a
		/// mouse paste, reports CodeEdit.
		/// </summary>
		bool isUserEditing;

		public SmartTextBox() {
			this.KeyDown += SmartTextBox_KeyDown;
			this.TextChanged += SmartTextBox_TextChanged;
			this.KeyUp += SmartTextBox_KeyUp;
		}

		void SmartTextBox_KeyDown(object sender, KeyEventArgs e) {
            isUserEditing = true;
		}

		void SmartTextBox_TextChanged(object sender, EventArgs e) {
			if (TextChangedEx != null) {
				SmartTextBoxEventArgs smartTextBoxEventArgs = new SmartTextBoxEventArgs {
					EventCause = isUserEditing ? SmartTextBoxEventArgs.EventType.UserEdit : SmartTextBoxEventArgs.EventType.CodeEdit
				};
				TextChangedEx(sender, smartTextBoxEventArgs);
			}
		}

		private void SmartTextBox_KeyUp(object sender, KeyEventArgs e) {
            isUserEditing = false;
        }

        public event EventHandler TextChangedEx;
	}

    public class SmartTextBoxEventArgs : EventArgs {
        public enum EventType { UserEdit, CodeEdit };
        public EventType EventCause { get; set; }
    }
}
