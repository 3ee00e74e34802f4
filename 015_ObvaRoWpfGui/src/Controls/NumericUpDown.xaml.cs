using System;
using System.Windows;
using System.Windows.Controls;

namespace ObvaRo.WpfGui.Controls
{
  /// <summary>
  /// Whole-number box with up and down buttons; ValueChanged passes the new value.
  /// </summary>
  public partial class NumericUpDown : UserControl
  {
    int value;

    public NumericUpDown() {
      InitializeComponent();
    }

    public event EventHandler<int> ValueChanged;

    public int Value {
      get => value;
      set {
        if (this.value == value)
          return;
        this.value = value;
        valueTextBox.Text = value.ToString();
        ValueChanged?.Invoke(this, value);
      }
    }

    // Text that is not a whole number leaves Value as it was.
    private void ValueTextBoxTextChanged(object sender, TextChangedEventArgs e) {
      if (int.TryParse(valueTextBox.Text, out var v))
        Value = v;
    }

    private void UpClick(object sender, RoutedEventArgs e) => Value++;

    private void DownClick(object sender, RoutedEventArgs e) => Value--;
  }
}
