// Stand-in for Xceed.Wpf.Toolkit, which no registry serves: a property grid written from the
// program's calls, handing the editing on to Windows Forms' own PropertyGrid.

using System;
using System.Windows;
using System.Windows.Forms.Integration;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Edits the public properties of <see cref="SelectedObject"/>.
    /// </summary>
    public class PropertyGrid : WindowsFormsHost
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
                new PropertyMetadata(null, (d, e) => ((PropertyGrid)d)._grid.SelectedObject = e.NewValue));

        private readonly System.Windows.Forms.PropertyGrid _grid = new System.Windows.Forms.PropertyGrid();

        /// <summary>
        /// Raised after an edit, with this grid as the sender.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs> PropertyValueChanged;

        public PropertyGrid()
        {
            Child = _grid;
            _grid.PropertyValueChanged += (s, e) =>
            {
                if (PropertyValueChanged != null) PropertyValueChanged(this, new PropertyValueChangedEventArgs());
            };
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }
    }

    public class PropertyValueChangedEventArgs : EventArgs
    {
    }
}
