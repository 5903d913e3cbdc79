// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (not served here): only the members Civic calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    // A ListView whose rows each show up to FlowColumnCount items of FlowItemsSource side by side.
    public class FlowListView : ListView
    {
        /// <summary>
        /// Rows follow FlowItemsSource only when one of these three properties is set. Adding to a
        /// collection that is already assigned leaves the rows stale in this stub. The package
        /// instead follows the collection's change notifications.
        /// </summary>
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1,
                propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public FlowListView()
        {
            ItemTemplate = new DataTemplate(CreateRowCell);
        }

        public static void Init() { }

        public int FlowColumnCount
        {
            get { return (int)GetValue(FlowColumnCountProperty); }
            set { SetValue(FlowColumnCountProperty, value); }
        }

        public DataTemplate FlowColumnTemplate
        {
            get { return (DataTemplate)GetValue(FlowColumnTemplateProperty); }
            set { SetValue(FlowColumnTemplateProperty, value); }
        }

        public IList FlowItemsSource
        {
            get { return (IList)GetValue(FlowItemsSourceProperty); }
            set { SetValue(FlowItemsSourceProperty, value); }
        }

        // Raises FlowItemTapped for an item, as a tap on its cell would; for hosts with no renderer.
        public void FlowItemTap(object item)
        {
            object row = null;
            if (ItemsSource != null)
                foreach (IList r in ItemsSource)
                    if (r.Contains(item)) { row = r; break; }
            RaiseFlowItemTapped(row, item);
        }

        void RaiseFlowItemTapped(object row, object item)
        {
            int index = FlowItemsSource != null ? FlowItemsSource.IndexOf(item) : -1;
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(row, item, index));
        }

        // Cuts FlowItemsSource into rows of at most FlowColumnCount items.
        void BuildRows()
        {
            var items = FlowItemsSource;
            if (items == null) { ItemsSource = null; return; }
            int columns = Math.Max(1, FlowColumnCount);
            var rows = new List<List<object>>();
            foreach (var item in items)
            {
                if (rows.Count == 0 || rows[rows.Count - 1].Count == columns)
                    rows.Add(new List<object>(columns));
                rows[rows.Count - 1].Add(item);
            }
            ItemsSource = rows;
        }

        // A row: a grid of FlowColumnCount equal columns, one cell per item made from FlowColumnTemplate.
        object CreateRowCell()
        {
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            var cell = new ViewCell { View = grid };
            cell.BindingContextChanged += (s, e) =>
            {
                grid.Children.Clear();
                grid.ColumnDefinitions.Clear();
                int columns = Math.Max(1, FlowColumnCount);
                for (int i = 0; i < columns; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var row = cell.BindingContext as IList;
                if (row == null || FlowColumnTemplate == null) return;
                for (int i = 0; i < row.Count; i++)
                {
                    var item = row[i];
                    var content = FlowColumnTemplate.CreateContent();
                    var view = content as View ?? (content as ViewCell)?.View;
                    if (view == null) continue;
                    view.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (ts, te) => RaiseFlowItemTapped(row, item);
                    view.GestureRecognizers.Add(tap);
                    grid.Children.Add(view, i, 0);
                }
            };
            return cell;
        }
    }
}
