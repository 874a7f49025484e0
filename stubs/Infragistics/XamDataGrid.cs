// Stand-in for the Infragistics XamDataGrid (not served): a grid that shows the items of its data
// source as rows, one field per public property of the item's type, and the items of an item's
// collection properties as its child rows, shown when the row is expanded (properties marked
// [Browsable(false)] are neither). Field layouts are made
// per item type; widths, visibility and positions of fields are held and drawn. The stand-in has no
// column moving by the mouse, so FieldPositionChanged is never raised. Used by 094's results window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter.Events;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.DragDrop")]

namespace Infragistics.Windows.DataPresenter
{
    public struct FieldLength
    {
        public FieldLength(double value)
        {
            Value = value;
        }

        /// <summary>The width in pixels; 0 leaves the width to the grid.</summary>
        public double Value { get; }
    }

    public class FieldPosition
    {
        public FieldPosition(int column, int row, int columnSpan, int rowSpan)
        {
            Column = column;
            Row = row;
            ColumnSpan = columnSpan;
            RowSpan = rowSpan;
        }

        public int Column { get; }

        public int Row { get; }

        public int ColumnSpan { get; }

        public int RowSpan { get; }
    }

    public class FieldSettings
    {
        public double CellWidth { get; set; } = double.NaN;
    }

    public class Field
    {
        private const double DefaultWidth = 100;

        private readonly XamDataGrid _grid;

        private FieldLength? _width;

        private Visibility _visibility;

        private FieldPosition _actualPosition;

        internal Field(XamDataGrid grid, string name, int index)
        {
            _grid = grid;
            Name = name;
            Index = index;
            _actualPosition = new FieldPosition(index, 0, 1, 1);
        }

        public string Name { get; }

        public int Index { get; }

        public FieldSettings Settings { get; } = new FieldSettings();

        public FieldLength? Width
        {
            get => _width;
            set
            {
                if (!Nullable.Equals(_width, value))
                {
                    _width = value;
                    _grid.Draw();
                }
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    _grid.Draw();
                }
            }
        }

        /// <summary>Where the field stands among the layout's fields; the columns are drawn in this order.</summary>
        public FieldPosition ActualPosition
        {
            get => _actualPosition;
            set
            {
                _actualPosition = value;
                _grid.Draw();
            }
        }

        /// <summary>The width the field's cells are drawn with.</summary>
        public double CellWidthResolved =>
            _width.HasValue && _width.Value.Value > 0 ? _width.Value.Value
            : Settings.CellWidth > 0 ? Settings.CellWidth
            : DefaultWidth;
    }

    public class FieldLayout
    {
        internal FieldLayout(XamDataGrid grid, Type itemType)
        {
            ItemType = itemType;
            var properties = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => XamDataGrid.IsShown(p) && !XamDataGrid.IsChildList(p.PropertyType));
            Fields = properties.Select((p, i) => new Field(grid, p.Name, i)).ToList();
        }

        internal Type ItemType { get; }

        public List<Field> Fields { get; }
    }

    public class Record
    {
        private readonly XamDataGrid _grid;

        private bool _isExpanded;

        internal Record(XamDataGrid grid, FieldLayout layout, object dataItem)
        {
            _grid = grid;
            FieldLayout = layout;
            DataItem = dataItem;
        }

        public FieldLayout FieldLayout { get; }

        public bool IsDataRecord => this is DataRecord;

        public List<Record> ViewableChildRecords { get; } = new List<Record>();

        public bool HasChildren => ViewableChildRecords.Count > 0;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    _grid.OnExpansionChanged(this);
                }
            }
        }

        internal object DataItem { get; }

        /// <summary>Restores the expansion after a rebuild, without raising the grid's events.</summary>
        internal void RestoreExpanded() => _isExpanded = true;
    }

    public class DataRecord : Record
    {
        internal DataRecord(XamDataGrid grid, FieldLayout layout, object dataItem)
            : base(grid, layout, dataItem)
        {
        }

        public new object DataItem => base.DataItem;
    }

    /// <summary>A row of the grid.</summary>
    public class DataRecordPresenter : ContentControl
    {
        public Record Record { get; internal set; }
    }

    /// <summary>A cell of the grid; it shows its field's value of the record's item.</summary>
    public class CellValuePresenter : ContentControl
    {
        public DataRecord Record { get; internal set; }

        public Field Field { get; internal set; }
    }

    /// <summary>The label above a field's cells.</summary>
    public class LabelPresenter : ContentControl
    {
        public Field Field { get; internal set; }
    }

    public class XamDataGrid : ContentControl
    {
        private readonly StackPanel _rows = new StackPanel();

        private readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();

        private IEnumerable _dataSource;

        private Record _activeRecord;

        public XamDataGrid()
        {
            Content = new ScrollViewer { Content = _rows, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public event EventHandler<RecordExpandedEventArgs> RecordExpanded;

        public event EventHandler<RecordCollapsedEventArgs> RecordCollapsed;

        /// <summary>Raised when the user moves a field.</summary>
        public event EventHandler<FieldPositionChangedEventArgs> FieldPositionChanged;

        public IEnumerable DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                Rebuild();
            }
        }

        public List<FieldLayout> FieldLayouts { get; } = new List<FieldLayout>();

        public List<Record> Records { get; private set; } = new List<Record>();

        public Record ActiveRecord
        {
            get => _activeRecord;
            set
            {
                _activeRecord = value;
                Draw();
            }
        }

        internal static bool IsShown(PropertyInfo property) =>
            property.CanRead && property.GetIndexParameters().Length == 0 && property.GetCustomAttribute<System.ComponentModel.BrowsableAttribute>()?.Browsable != false;

        internal static bool IsChildList(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        internal void OnExpansionChanged(Record record)
        {
            if (record.IsExpanded)
            {
                RecordExpanded?.Invoke(this, new RecordExpandedEventArgs(record));
            }
            else
            {
                RecordCollapsed?.Invoke(this, new RecordCollapsedEventArgs(record));
            }

            Draw();
        }

        /// <summary>Makes the records again from the data source, keeping which items were expanded.</summary>
        private void Rebuild()
        {
            var expanded = new HashSet<object>(All(Records).Where(r => r.IsExpanded).Select(r => r.DataItem));
            foreach (var list in _watched)
            {
                list.CollectionChanged -= OnCollectionChanged;
            }

            _watched.Clear();
            Records = MakeRecords(_dataSource, expanded);
            Draw();
        }

        private List<Record> MakeRecords(IEnumerable items, HashSet<object> expanded)
        {
            var records = new List<Record>();
            if (items == null)
            {
                return records;
            }

            if (items is INotifyCollectionChanged watched)
            {
                watched.CollectionChanged += OnCollectionChanged;
                _watched.Add(watched);
            }

            foreach (var item in items.Cast<object>().Where(i => i != null))
            {
                var layout = FieldLayouts.FirstOrDefault(l => l.ItemType == item.GetType());
                if (layout == null)
                {
                    layout = new FieldLayout(this, item.GetType());
                    FieldLayouts.Add(layout);
                }

                var record = new DataRecord(this, layout, item);
                foreach (var property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => IsShown(p) && IsChildList(p.PropertyType)))
                {
                    // Child items are added straight to the row's ViewableChildRecords in this
                    // stub, so every record is a DataRecord. In Infragistics they sit one level
                    // lower, under an ExpandableFieldRecord made for each collection property.
                    record.ViewableChildRecords.AddRange(MakeRecords(property.GetValue(item) as IEnumerable, expanded));
                }

                if (expanded.Contains(item))
                {
                    record.RestoreExpanded();
                }

                records.Add(record);
            }

            return records;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(Rebuild));
        }

        private static IEnumerable<Record> All(IEnumerable<Record> records) =>
            records.SelectMany(r => new[] { r }.Concat(All(r.ViewableChildRecords)));

        internal void Draw()
        {
            _rows.Children.Clear();
            DrawRecords(Records, 0);
        }

        private void DrawRecords(List<Record> records, int depth)
        {
            FieldLayout labelled = null;
            foreach (var record in records)
            {
                if (record.FieldLayout != labelled)
                {
                    labelled = record.FieldLayout;
                    var labels = Row(depth, null);
                    foreach (var field in Shown(labelled))
                    {
                        labels.Children.Add(new LabelPresenter { Field = field, Content = field.Name, Width = field.CellWidthResolved, FontWeight = FontWeights.Bold });
                    }

                    _rows.Children.Add(labels);
                }

                var cells = Row(depth, record);
                foreach (var field in Shown(record.FieldLayout))
                {
                    var cell = new CellValuePresenter { Record = (DataRecord)record, Field = field, Width = field.CellWidthResolved };
                    cell.SetBinding(ContentProperty, new Binding(field.Name) { Source = record.DataItem, Mode = BindingMode.OneWay });
                    cells.Children.Add(cell);
                }

                _rows.Children.Add(new DataRecordPresenter
                {
                    Record = record,
                    DataContext = record.DataItem,
                    Content = cells,
                    Background = record == _activeRecord ? SystemColors.HighlightBrush : null,
                });
                if (record.IsExpanded)
                {
                    DrawRecords(record.ViewableChildRecords, depth + 1);
                }
            }
        }

        private static IEnumerable<Field> Shown(FieldLayout layout) =>
            layout.Fields.Where(f => f.Visibility == Visibility.Visible).OrderBy(f => f.ActualPosition.Row).ThenBy(f => f.ActualPosition.Column);

        private StackPanel Row(int depth, Record record)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(depth * 16, 0, 0, 0) };
            var expander = new ToggleButton { Width = 16, Content = record?.IsExpanded == true ? "-" : "+", IsChecked = record?.IsExpanded };
            expander.Visibility = record?.HasChildren == true ? Visibility.Visible : Visibility.Hidden;
            expander.Click += (sender, e) => record.IsExpanded = !record.IsExpanded;
            row.Children.Add(expander);
            return row;
        }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordExpandedEventArgs : RoutedEventArgs
    {
        public RecordExpandedEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }

    public class RecordCollapsedEventArgs : RoutedEventArgs
    {
        public RecordCollapsedEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }

    public class FieldPositionChangedEventArgs : RoutedEventArgs
    {
        public FieldPositionChangedEventArgs(Field field)
        {
            Field = field;
        }

        public Field Field { get; }
    }
}
