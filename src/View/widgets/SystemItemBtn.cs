/*
 * A button exposing Text and Image dependency properties for its template to bind, styled from a
 * resource dictionary loaded in its constructor. A left mouse press turns off focusability until
 * the button is released, so the base press handling does not pull keyboard focus onto it. Dispose
 * clears both properties and the resources, once.
 */
namespace CloudClipboard.View.widgets
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;

    public class SystemItemBtn : Button
    {
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (disposed) return;

            if (disposing)
            {
            }

            // Sets local null values, which override the registered defaults.
            Text = null;
            Image = null;

            this.Resources = null;

            disposed = true;
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource Image
        {
            get { return (ImageSource) GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Registered with an empty-string default, so Text reads "" until set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text", typeof (string),
                typeof (SystemItemBtn),
                new UIPropertyMetadata(""));

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(
                "Image", typeof (ImageSource),
                typeof (SystemItemBtn),
                new UIPropertyMetadata(null));

        private bool disposed = false;

        public SystemItemBtn()
        {
            // The style dictionary is loaded from this assembly's component resources; each button
            // builds its own instance.
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("/CloudClipboard;component/View/resource/SystemItemResource.xaml",
                                  UriKind.RelativeOrAbsolute);
            this.Resources = dict;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Focusability is off only while the button is pressed; the release handler below
            // turns it back on.
            this.Focusable = false;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.Focusable = true;
            base.OnMouseLeftButtonUp(e);
        }
    }
}
