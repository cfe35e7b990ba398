// Stand-in for the vendor control framework Hnc.Controls.100: the native WPF controls used from
// XAML and wrapped by the dialog widgets.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Hnc.Controls.Native
{
    /// <summary>
    /// A text with an optional image before it.
    /// </summary>
    public class LabelImpl : StackPanel
    {
        private readonly System.Windows.Controls.Image icon = new System.Windows.Controls.Image { Stretch = Stretch.None, Margin = new Thickness(0, 0, 6, 0), Visibility = Visibility.Collapsed };
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };

        public LabelImpl()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(icon);
            Children.Add(text);
        }

        public string Caption { get => text.Text; set => text.Text = value; }

        /// <summary>
        /// The picture shown before the caption; null hides it.
        /// </summary>
        internal ImageSource Icon
        {
            get => icon.Source;
            set
            {
                icon.Source = value;
                icon.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void Dispose()
        {
            Icon = null;
            text.Text = "";
        }
    }

    /// <summary>
    /// A push button with a text caption; Commanding is raised on click.
    /// </summary>
    public class ButtonImpl : Button
    {
        public event EventHandler Commanding;

        public string Caption { get => Content as string; set => Content = value; }

        protected override void OnClick()
        {
            base.OnClick();
            Commanding?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Commanding = null;
            Content = null;
        }
    }

    public class DialogButtonImpl : ButtonImpl
    {
        public DialogButtonImpl()
        {
            MinWidth = 75;
            Padding = new Thickness(8, 2, 8, 2);
        }
    }

    /// <summary>
    /// The small close ("×") button of a custom title bar.
    /// </summary>
    public class TitleButtonImpl : Button
    {
        public TitleButtonImpl()
        {
            Content = "\u00D7";
            Width = 28;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }

        public void Dispose() => Content = null;
    }

    /// <summary>
    /// A progress bar with its caption drawn over the middle of the bar.
    /// </summary>
    public class ProgressImpl : Grid
    {
        private readonly ProgressBar bar = new ProgressBar { Height = 20 };
        private readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public ProgressImpl()
        {
            Children.Add(bar);
            Children.Add(text);
        }

        public double Value { get => bar.Value; set => bar.Value = value; }
        public double Minimum { get => bar.Minimum; set => bar.Minimum = value; }
        public double Maximum { get => bar.Maximum; set => bar.Maximum = value; }
        public string Caption { get => text.Text; set => text.Text = value; }

        public void Dispose() => Children.Clear();
    }
}
