/*
 * A user control that edits an hour and minute in two combo boxes of zero-padded strings, 00 to 23
 * and 00 to 59. The Time setter selects the matching strings, and the getter reads the selected
 * indexes back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ObvaRo.WpfGui.Controls
{
  /// <summary>
  /// TimePicker to supply hours and minutes
  /// </summary>
  public partial class TimePicker : UserControl
  {
    TimeSpan? time;

    public TimePicker() {
      InitializeComponent();
      hoursComboBox.ItemsSource = CreateItems(24);
      minsComboBox.ItemsSource = CreateItems(60);
      var now = DateTime.Now;
      time = new TimeSpan(now.Hour, now.Minute, 0);
      SetUiFromTime();
    }

    public TimeSpan? Time {
      get {
        // Builds the result from the selected indexes rather than the stored time; this works
        // because item n is the string for n.
        var hours = hoursComboBox.SelectedIndex;
        var mins = minsComboBox.SelectedIndex;
        return new TimeSpan(hours, mins, 0);
      }
      set {
        // A null value is ignored, so the current selection stays.
        if (!value.HasValue) {
          return;
        }
        time = value;
        SetUiFromTime();
      }
    }

    private void SetUiFromTime() {
      if (!time.HasValue)
        return;
      var hours = time.Value.Hours;
      // For example, 9:05 selects "09" and "05". Hours is the hour part only, so a span of 25
      // hours shows as 01.
      hoursComboBox.SelectedItem = hours < 10 ? $"0{hours}" : $"{hours}";
      var mins = time.Value.Minutes;
      minsComboBox.SelectedItem = mins < 10 ? $"0{mins}" : $"{mins}";
    }

    private static List<string> CreateItems(int maxValue) {
      var retVal = new List<string>();
      for (var t = 0; t < maxValue; t++) {
        retVal.Add(t < 10 ? $"0{t}" : $"{t}");
      }
      return retVal;
    }
  }
}
