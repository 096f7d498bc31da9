// Stand-in for DW.WPFToolkit, which no registry serves: a TreeView whose rows show the columns of
// a GridView, written from the program's calls. Its look is in Themes/Generic.xaml.

using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace DW.WPFToolkit
{
    /// <summary>
    /// A tree whose items are rows of the columns of <see cref="View"/>, under that view's headers.
    /// </summary>
    public class TreeListView : TreeView
    {
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(GridView), typeof(TreeListView));

        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public GridView View
        {
            get { return (GridView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }

    /// <summary>
    /// A row of a <see cref="TreeListView"/>; <see cref="Indent"/> grows with its depth, for the
    /// first column's template to step in by.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        public static readonly DependencyProperty IndentProperty =
            DependencyProperty.Register("Indent", typeof(Thickness), typeof(TreeListViewItem));

        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }

        public Thickness Indent
        {
            get { return (Thickness)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem { Indent = new Thickness(Indent.Left + 16, 0, 0, 0) };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
