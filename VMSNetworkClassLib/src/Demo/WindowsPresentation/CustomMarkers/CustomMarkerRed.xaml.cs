/*
 * Displays a map marker as an icon whose image and stacking order follow a chosen colour, and
 * shows a popup with the marker's ID while the pointer is over it. The constructor stores the GMap
 * marker, builds the popup label and hooks the size, hover and mouse-up handlers. It then applies
 * the colour. Hovering raises the marker's ZIndex and leaving lowers it by the same amount. A
 * left-button release is passed on to a static event shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using VMSNetworkClassLib.customMarkers;

namespace Demo.WindowsPresentation.CustomMarkers
{

    public partial class CustomMarkerRed : System.Windows.Controls.UserControl
   
    { 
        /// <summary>
        /// Created in the constructor and given the label as its only child; the hover handlers
        /// open and close it.
        /// </summary>
        public Popup Popup;
        Label Label;

        /// <summary>
        /// Marker this control is drawn for. The handlers move its ZIndex and Offset, so it must be
        /// set before any size or hover event fires.
        /// </summary>
        MyGmapMarker Marker;

        private string m_id;

        public enum markerColor {Red, Green, Blue };
        private markerColor m_color;

        public string ID { get { return  m_id ; } }
        /// <summary>
        /// Every assignment re-runs setMarkerColor, so its ZIndex bump is added again each time:
        /// setting Blue twice adds 20000.
        /// </summary>
        public markerColor Color
        {
            get { return this.m_color; }
            set
            {
                this.m_color = value;
                this.setMarkerColor(this.m_color);
            }
        }

        /// <summary>
        /// Static, so one subscription receives mouse-up events from all markers; the sender is the
        /// marker control that was released.
        /// </summary>
        public static event MouseEventHandler onMouseUpEvent;

        public CustomMarkerRed( MyGmapMarker marker, string VMSid, string title, markerColor color)
        {
            this.InitializeComponent();

        
            this.Marker = marker;
            m_id = VMSid;
            this.Popup = new Popup();
            this.Label = new Label();
           
            this.SizeChanged += CustomMarkerDemo_SizeChanged;
            this.MouseEnter += MarkerControl_MouseEnter;
            this.MouseLeave += MarkerControl_MouseLeave;
            MouseLeftButtonUp += CustomMarkerDemo_MouseLeftButtonUp;
          
            // Mouse placement makes the popup open at the pointer rather than next to the control.
            Popup.Placement = PlacementMode.Mouse;
            Label.Background = Brushes.Blue;
            Label.Foreground = Brushes.White;
            Label.BorderBrush = Brushes.WhiteSmoke;
            
            Label.BorderThickness = new Thickness(2);
            Label.Padding = new Thickness(5);
            Label.FontSize = 22;
            Label.Content = VMSid;
            Popup.Child = Label;

            // Called last so that Marker is already assigned; with a null marker the icon keeps
            // whatever source the XAML gives it.
            this.setMarkerColor(color);
           
        }
        /// <summary>
        /// Picks a packed image resource by colour and raises Marker.ZIndex: Blue adds 10000 and
        /// Green adds 8000. Any other value shows the red dot and leaves ZIndex unchanged, so blue
        /// markers stack above green and green above red.
        /// </summary>
        private void setMarkerColor(markerColor c)
        {
            if (this.Marker == null)
                return;
            BitmapImage markerImg;
            if (c == markerColor.Blue)
            {
                markerImg = new BitmapImage(new Uri("pack://application:,,,/Images/blueMarker.png"));

                 Marker.ZIndex += 10000;
            }
            else if (c == markerColor.Green)
            {
                markerImg = new BitmapImage(new Uri("pack://application:,,,/Images/bigMarkerGreen.png"));
                Marker.ZIndex += 8000;
            }
            else
            {
                markerImg = new BitmapImage(new Uri("pack://application:,,,/Images/red-dot.png"));
            }

            this.icon.Source = markerImg;
        }
        private void CustomMarkerDemo_Loaded(object sender, RoutedEventArgs e)
        {
            // A frozen image cannot be changed afterwards; CanFreeze guards against sources that
            // cannot be frozen.
            if (this.icon.Source.CanFreeze)
            {
                this.icon.Source.Freeze();
            }
        }

        private void CustomMarkerDemo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Anchors the control's bottom centre on the map point: a 40×60 control gets offset
            // (-20, -60).
            Marker.Offset = new Point(-e.NewSize.Width / 2, -e.NewSize.Height);
        }

        private void CustomMarkerDemo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.IsMouseCaptured)
                {
                }
            }
        }

        private void CustomMarkerDemo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                // Capturing keeps the following button-up event on this control even if the
                // pointer leaves it while the button is held.
                Mouse.Capture(this);
            }
        }

        private void CustomMarkerDemo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Mouse.Capture(null);
            }
            // Raised on every left-button release, whether or not capture was held.
            onMouseUpEvent?.Invoke(this, e);
        }

        private void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Undoes the 10000 added on MouseEnter, so the colour's ZIndex bump stays in place
            // between hovers.
            Marker.ZIndex -= 10000;
            Popup.IsOpen = false;
        }

        private void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
          Marker.ZIndex += 10000;
            Popup.IsOpen = true;
        }
    }
}
