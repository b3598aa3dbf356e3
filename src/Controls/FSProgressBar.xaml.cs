/*
 * Draws a horizontal progress bar by splitting a two-column grid in proportion to Position, where
 * Position runs from 0 to 100 and sets the share of the left column. Fill, Border and
 * IsIndeterminate are dependency properties for the markup to bind to. Position is the only one
 * whose change callback reshapes the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyviZa.Controls
{
    /// <summary>
    /// Interaction logic for FSProgressBar.xaml
    /// </summary>
    public partial class FSProgressBar : UserControl
    {
        /// <summary>
        /// The default of 0 does not trigger OnPositionChanged, so the columns keep their markup
        /// widths until Position is first set to another value.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(FSProgressBar), 
            new PropertyMetadata(0, OnPositionChanged));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(FSProgressBar), 
            new PropertyMetadata(Brushes.Green, OnFillChanged));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(FSProgressBar), 
            new PropertyMetadata(false));

        public static readonly DependencyProperty BorderProperty = DependencyProperty.Register("Border", typeof(Brush), typeof(FSProgressBar), new PropertyMetadata(Brushes.Gray, OnBorderChanged));

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }
        public FSProgressBar()
        {
            InitializeComponent();
        }
        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Brush Border
        {
            get => (Brush)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }

        /// <summary>
        /// Change callbacks are static, so this forwards to the instance whose value changed.
        /// </summary>
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FSProgressBar).SetPosition(e);
        }

        private void SetPosition(DependencyPropertyChangedEventArgs e)
        {
            // Values above 100 are capped, so 150 gives columns of 100* and 0* and the bar appears
            // full. For example, 30 gives 30* and 70*, and the left part takes 30 percent of the
            // width.
            int position = (int)e.NewValue > 100 ? 100 : (int)e.NewValue;

            colLeft.Width = new GridLength(position, GridUnitType.Star);
            colRight.Width = new GridLength(100 - position, GridUnitType.Star);
        }

        private static void OnFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FSProgressBar).SetFill(e);
        }

        private void SetFill(DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FSProgressBar).SetBorder(e);
        }

        private void SetBorder(DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
