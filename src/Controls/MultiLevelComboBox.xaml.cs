/*
 * A drop-down selector built on a single root menu item. Top-level entries, separators,
 * non-clickable headings and one level of child entries are added to it at run time, and the
 * root's header shows the last chosen entry. Child entries are attached by looking up an already
 * added top-level entry by name, so parents must be added before their children. Every clickable
 * entry shares MenuItem_Click, which copies the entry's header into Text and then raises
 * SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyviZa.Controls
{
    public partial class MultiLevelComboBox: UserControl
    {
        /// <summary>
        /// FindResource throws if a key is not found, so these brush keys must be reachable from
        /// the control's resources when it is constructed.
        /// </summary>
        public MultiLevelComboBox()
        {
            InitializeComponent();
            BorderThickness = new Thickness( 1 );
            BorderBrush = (Brush)FindResource( "ElvarioSoftware.Gray9" );
            Background = (Brush)FindResource( "ElvarioSoftware.GrayE" );
            Foreground = (Brush)FindResource( "ElvarioSoftware.Gray1" );
        }

        /// <summary>
        /// Reads back null when the header content is not a string.
        /// </summary>
        public string Text
        {
            get { return RootMenuItemHeader.Content as string; }
            set { RootMenuItemHeader.Content = value; }
        }

        public event EventHandler SelectionChanged;

        public void AddItem( string text )
        {
            MenuItem newMenuItem = new MenuItem()
            {
                Header = text,
                Foreground = (Brush)FindResource( "ElvarioSoftware.Gray1" )
            };
            newMenuItem.Click += MenuItem_Click;
            RootMenuItem.Items.Add( newMenuItem );
        }

        /// <summary>
        /// Named entries can later be found by FindMenuItem and used as parents in AddChildItem and
        /// AddChildSeparator.
        /// </summary>
        public void AddItem( string text, string name )
        {
            MenuItem newMenuItem = new MenuItem()
            {
                Name = name,
                Header = text,
                Foreground = (Brush)FindResource( "ElvarioSoftware.Gray1" )
            };
            newMenuItem.Click += MenuItem_Click;
            RootMenuItem.Items.Add( newMenuItem );
        }

        public void AddSeparator()
        {
            Separator newSeparator = new Separator()
            {
                Margin = new Thickness( 8, 3, 2, 0 ),
                Opacity = 0.5
            };
            RootMenuItem.Items.Add( newSeparator );
        }

        /// <summary>
        /// Same as the named AddItem, except that the header is indented by 10 units of left
        /// padding.
        /// </summary>
        public void AddIndentedItem( string text, string name )
        {
            MenuItem newMenuItem = new MenuItem()
            {
                Name = name,
                Header = text,
                Foreground = (Brush)FindResource( "ElvarioSoftware.Gray1" ),
                Padding = new Thickness( 10, 0, 0, 0 )
            };
            newMenuItem.Click += MenuItem_Click;
            RootMenuItem.Items.Add( newMenuItem );
        }

        /// <summary>
        /// Headings get no click handler and ignore hit testing, so they cannot be chosen and never
        /// change Text.
        /// </summary>
        public void AddHeading( string text )
        {
            MenuItem newMenuItem = new MenuItem()
            {
                Header = text,
                Foreground = (Brush)FindResource( "ElvarioSoftware.GrayA" ),
                Margin = new Thickness( 0, 4, 0, 0 ),
                IsHitTestVisible = false
            };
            RootMenuItem.Items.Add( newMenuItem );
        }

        public void AddChildItem( string text, string parentItemName )
        {
            MenuItem newMenuItem = new MenuItem()
            {
                Header = text,
                Foreground = (Brush)FindResource( "ElvarioSoftware.Gray1" )
            };
            newMenuItem.Click += MenuItem_Click;

            // When no top-level entry has the given name, the new child is not added anywhere.
            MenuItem parentItem = FindMenuItem( parentItemName );
            if( parentItem != null )
            {
                // Detaching the parent's handler means the parent stops setting Text and raising
                // SelectionChanged, and from then on only its children do. Removing a handler that
                // is already gone does nothing, so adding more children to the same parent changes
                // nothing further here.
                parentItem.Click -= MenuItem_Click;
                parentItem.Items.Add( newMenuItem );
            }
        }

        public void AddChildSeparator( string parentItemName )
        {
            Separator newSeparator = new Separator()
            {
                Margin = new Thickness( 8, 3, 2, 4 ),
                Opacity = 0.5
            };

            MenuItem parentItem = FindMenuItem( parentItemName );
            if( parentItem != null )
                parentItem.Items.Add( newSeparator );
        }

        public void RemoveAllItems()
        {
            RootMenuItem.Items.Clear();
        }

        public void CloseSubmenu()
        {
            RootMenuItem.IsSubmenuOpen = false;
        }

        /// <summary>
        /// Searches only the root's direct entries and skips separators. With duplicate names the
        /// last match wins, and null is returned when none matches.
        /// </summary>
        private MenuItem FindMenuItem( string name )
        {
            MenuItem menuItem = null;

            foreach( object item in RootMenuItem.Items )
            {
                MenuItem subMenuItem = item as MenuItem;
                if( subMenuItem != null )
                    if( subMenuItem.Name == name )
                        menuItem = subMenuItem;
            }

            return menuItem;
        }

        /// <summary>
        /// The header string of the clicked entry becomes the root header, so the selector displays
        /// what was picked.
        /// </summary>
        private void MenuItem_Click( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            Text = menuItem.Header as string;

            SelectionChanged?.Invoke( this, new EventArgs() );
        }

        /// <summary>
        /// Turning the mouse wheel over the root closes any open submenu.
        /// </summary>
        private void RootMenuItem_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
        {
            CloseSubmenu();
        }
    }
}
