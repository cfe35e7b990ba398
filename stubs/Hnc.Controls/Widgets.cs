// Stand-in for the vendor control framework Hnc.Controls.100: the widgets a dialog creates from
// its layout file, each a thin wrapper around a WPF control.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Hnc.Controls.Native;

namespace Hnc.Controls.Widgets
{
    /// <summary>
    /// What the dialog needs of a widget: the WPF element to place.
    /// </summary>
    internal interface IWidget
    {
        FrameworkElement Element { get; }
    }

    /// <summary>
    /// A check box; Commanding is raised on click, after the state has changed.
    /// </summary>
    public class Check : IWidget
    {
        private readonly CheckBox box;

        internal Check(string caption)
        {
            box = new CheckBox { Content = caption, Margin = new Thickness(0, 3, 0, 3) };
            box.Click += (sender, e) => Commanding?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Commanding;

        FrameworkElement IWidget.Element => box;

        public bool? IsChecked { get => box.IsChecked; set => box.IsChecked = value; }
        public bool IsEnabled { get => box.IsEnabled; set => box.IsEnabled = value; }

        /// <summary>
        /// AttrType.Visibility has the values of System.Windows.Visibility, in the same order.
        /// </summary>
        public AttrType.Visibility Visibility
        {
            get => (AttrType.Visibility)box.Visibility;
            set => box.Visibility = (System.Windows.Visibility)value;
        }
    }

    /// <summary>
    /// A number box with up/down buttons, limited to the layout's min..max.
    /// </summary>
    public class Spin : IWidget
    {
        private readonly Engine engine;
        private readonly int min, max;
        private readonly DockPanel panel = new DockPanel { Margin = new Thickness(0, 3, 0, 3) };
        private readonly TextBox box = new TextBox { Width = 60, VerticalContentAlignment = VerticalAlignment.Center };
        private double cur;

        internal Spin(Engine engine, string caption, int min, int max)
        {
            this.engine = engine;
            this.min = min;
            this.max = max;
            StackPanel buttons = new StackPanel();
            buttons.Children.Add(StepButton("\u25B2", 1));
            buttons.Children.Add(StepButton("\u25BC", -1));
            panel.Children.Add(new TextBlock { Text = caption, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
            panel.Children.Add(box);
            panel.Children.Add(buttons);
            box.TextChanged += (sender, e) => CloseToolTip();
        }

        FrameworkElement IWidget.Element => panel;

        /// <summary>
        /// The value last set by code or the buttons; setting it shows it in the box.
        /// </summary>
        public double Cur
        {
            get => cur;
            set
            {
                cur = value;
                box.Text = value.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// The number now in the box (NaN when it is not a number); setting it shows it.
        /// </summary>
        public double CurValue
        {
            get => double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value) ? value : double.NaN;
            set => Cur = value;
        }

        public bool IsEnabled { get => panel.IsEnabled; set => panel.IsEnabled = value; }

        /// <summary>
        /// True when the box does not hold a whole number in min..max; with show, a tooltip then
        /// tells the allowed range. A valid value clears the tooltip.
        /// </summary>
        public bool CheckErrorToolTip(bool show)
        {
            bool error = !int.TryParse(box.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out int value) || value < min || value > max;
            CloseToolTip();
            if (error && show)
            {
                string message = engine.StringManager.GetString("IDS_SpinRangeError").ToCSharpFormat(min, max);
                ToolTip tip = new ToolTip { Content = message, PlacementTarget = box, Placement = PlacementMode.Bottom };
                box.ToolTip = tip;
                tip.IsOpen = true;
            }
            return error;
        }

        private void CloseToolTip()
        {
            if (box.ToolTip is ToolTip tip)
            {
                tip.IsOpen = false;
                box.ToolTip = null;
            }
        }

        private RepeatButton StepButton(string text, int step)
        {
            RepeatButton button = new RepeatButton { Content = text, FontSize = 7, Width = 18, Height = 11, Padding = new Thickness(0) };
            button.Click += (sender, e) =>
            {
                double value = double.IsNaN(CurValue) ? cur : Math.Round(CurValue);
                Cur = Math.Max(min, Math.Min(max, value + step));
            };
            return button;
        }
    }

    public class DialogButton : IWidget
    {
        private readonly DialogButtonImpl button;

        internal DialogButton(string caption)
        {
            button = new DialogButtonImpl { Caption = caption, Margin = new Thickness(6, 0, 0, 0) };
            button.Commanding += (sender, e) =>
            {
                Commanding?.Invoke(this, EventArgs.Empty);
                AfterCommanding?.Invoke();
            };
        }

        public event EventHandler Commanding;

        /// <summary>
        /// Run after the Commanding handlers (IDOK and IDCANCEL close the dialog here).
        /// </summary>
        internal Action AfterCommanding;

        FrameworkElement IWidget.Element => button;
    }

    public class Label : IWidget
    {
        private readonly LabelImpl label;
        private Image image;

        internal Label(string caption)
        {
            label = new LabelImpl { Caption = caption, Margin = new Thickness(0, 3, 0, 3) };
        }

        FrameworkElement IWidget.Element => label;

        public string Caption { get => label.Caption; set => label.Caption = value; }

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                label.Icon = value?.Source;
            }
        }
    }

    public class Edit : IWidget
    {
        private readonly StackPanel panel = new StackPanel { Margin = new Thickness(0, 3, 0, 3) };
        private readonly TextBox box;

        internal Edit(string caption, bool readOnly, bool multiLine)
        {
            box = new TextBox { Width = 380, IsReadOnly = readOnly };
            if (multiLine)
            {
                box.TextWrapping = TextWrapping.Wrap;
                box.Height = 90;
                box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            panel.Children.Add(new TextBlock { Text = caption, Margin = new Thickness(0, 0, 0, 2) });
            panel.Children.Add(box);
        }

        FrameworkElement IWidget.Element => panel;

        public string Text { get => box.Text; set => box.Text = value; }
    }
}
