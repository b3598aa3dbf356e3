/*
 * A Light/Auto/Dark toggle whose thumb follows Palette.Instance.Mode. The buttons set ThemeMode on
 * the main window's view model, and the thumb moves when the palette reports a Mode change. The
 * control listens to the shared palette only while it is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.Controls
{
    public partial class ThemeModeToggle : UserControl
    {
        private const double SegmentWidth = 30.0;

        public ThemeModeToggle()
        {
            InitializeComponent();

            Loaded += ThemeModeToggle_Loaded;
            Unloaded += ThemeModeToggle_Unloaded;
        }

        private void ThemeModeToggle_Loaded( object sender, RoutedEventArgs e )
        {
            Palette.Instance.PropertyChanged += Palette_PropertyChanged;
            // Jumps straight to the current mode on load, without animation.
            MoveThumb( false );
        }

        private void ThemeModeToggle_Unloaded( object sender, RoutedEventArgs e )
        {
            // Unsubscribing stops the shared palette from keeping this control referenced after it
            // leaves the tree.
            Palette.Instance.PropertyChanged -= Palette_PropertyChanged;
        }

        private void Palette_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( e.PropertyName == "Mode" )
                MoveThumb( true );
        }

        private void MoveThumb( bool animate )
        {
            // Each mode occupies a 30-unit segment, so a Mode whose numeric value is 2 maps to X =
            // 60.
            double targetX = (int)Palette.Instance.Mode * SegmentWidth;

            if( animate )
            {
                var anim = new DoubleAnimation( targetX, TimeSpan.FromMilliseconds( 180 ) )
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                ThumbShift.BeginAnimation( TranslateTransform.XProperty, anim );
            }
            else
            {
                // The running animation must be removed first because an animated value overrides
                // the local X set next.
                ThumbShift.BeginAnimation( TranslateTransform.XProperty, null );
                ThumbShift.X = targetX;
            }
        }

        private void Light_Click( object sender, RoutedEventArgs e ) => MainWindow_VM.Get().ThemeMode = ThemeMode.Light;
        private void Auto_Click( object sender, RoutedEventArgs e ) => MainWindow_VM.Get().ThemeMode = ThemeMode.Auto;
        private void Dark_Click( object sender, RoutedEventArgs e ) => MainWindow_VM.Get().ThemeMode = ThemeMode.Dark;
    }
}
