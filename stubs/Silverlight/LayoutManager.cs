// Stand-in of Silverlight 4's layout pass (System.Windows): applies templates (then OnApplyTemplate),
// gives each element its size (its Width/Height when set, else its Grid cell or its parent's size),
// sets ScrollViewer viewports and extents, and raises SizeChanged. No real measuring or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows
{
    internal static class LayoutManager
    {
        /// <summary>The size that the host gives the root visual.</summary>
        internal static Size HostSize = new Size(1024, 768);

        internal static IEnumerable<UIElement> Roots(UIElement start)
        {
            var roots = new List<UIElement>();
            if (Application.Current != null && Application.Current.RootVisual != null)
                roots.Add(Application.Current.RootVisual);
            if (start != null)
            {
                while (start.ParentElement != null)
                    start = start.ParentElement;
                if (!roots.Contains(start))
                    roots.Add(start);
            }
            roots.AddRange(ContextMenu.OpenMenus.Where(m => !roots.Contains(m)));
            return roots;
        }

        internal static IEnumerable<UIElement> Walk(UIElement element)
        {
            yield return element;
            foreach (var child in element.ChildElements.ToList())
                foreach (var e in Walk(child))
                    yield return e;
        }

        internal static void UpdateLayout(UIElement start)
        {
            for (int pass = 0; pass < 20; pass++)
            {
                bool changed = false;
                for (bool applied = true; applied; )
                {
                    applied = false;
                    foreach (var control in Roots(start).SelectMany(Walk).OfType<Control>().Where(c => !c.TemplateApplied).ToList())
                    {
                        control.ApplyTemplate();
                        applied = true;
                    }
                    changed |= applied;
                }
                var resized = new List<FrameworkElement>();
                foreach (var root in Roots(start))
                    Arrange(root, HostSize.Width, HostSize.Height, resized);
                foreach (var r in resized)
                    r.RaiseSizeChanged();
                if (!changed && resized.Count == 0)
                    return;
            }
        }

        /// <summary>
        /// Margin, MinWidth and the alignments are ignored here: each element fills the whole slot
        /// it is given unless its own Width or Height is set, whereas Silverlight subtracts the
        /// margin and gives an element that does not stretch only its desired size.
        /// </summary>
        static void Arrange(UIElement element, double width, double height, List<FrameworkElement> resized)
        {
            var fe = element as FrameworkElement;
            if (element.Visibility == Visibility.Collapsed)
                width = height = 0;
            else if (fe != null)
            {
                if (!double.IsNaN(fe.Width)) width = fe.Width;
                if (!double.IsNaN(fe.Height)) height = fe.Height;
            }
            if (fe != null && (fe.ActualWidth != width || fe.ActualHeight != height))
            {
                resized.Add(fe);
                fe.ActualWidth = width;
                fe.ActualHeight = height;
            }

            var grid = element as Grid;
            var scrollViewer = element as ScrollViewer;
            if (scrollViewer != null)
            {
                // The viewport is the whole ScrollViewer here, with no room taken by visible
                // scroll bars, unlike Silverlight, where the viewport is the content area inside
                // the bars.
                scrollViewer.SetValue(ScrollViewer.ViewportWidthProperty, width);
                scrollViewer.SetValue(ScrollViewer.ViewportHeightProperty, height);
                double extentWidth = 0, extentHeight = 0;
                foreach (var child in element.ChildElements)
                {
                    extentWidth = Math.Max(extentWidth, Desired(child, true));
                    extentHeight = Math.Max(extentHeight, Desired(child, false));
                }
                scrollViewer.SetValue(ScrollViewer.ExtentWidthProperty, extentWidth);
                scrollViewer.SetValue(ScrollViewer.ExtentHeightProperty, extentHeight);
                scrollViewer.SetValue(ScrollViewer.ComputedHorizontalScrollBarVisibilityProperty, BarVisibility(scrollViewer.HorizontalScrollBarVisibility, extentWidth > width));
                scrollViewer.SetValue(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, BarVisibility(scrollViewer.VerticalScrollBarVisibility, extentHeight > height));
            }
            if (grid != null)
            {
                var columns = Cells(grid.ColumnDefinitions.Select(c => c.Width).ToList(), width, grid, true);
                var rows = Cells(grid.RowDefinitions.Select(r => r.Height).ToList(), height, grid, false);
                foreach (var child in element.ChildElements.ToList())
                {
                    var c = child as FrameworkElement;
                    int column = c == null ? 0 : Math.Min(Grid.GetColumn(c), columns.Length - 1), row = c == null ? 0 : Math.Min(Grid.GetRow(c), rows.Length - 1);
                    int columnSpan = c == null ? 1 : Grid.GetColumnSpan(c), rowSpan = c == null ? 1 : Grid.GetRowSpan(c);
                    Arrange(child, columns.Skip(column).Take(columnSpan).Sum(), rows.Skip(row).Take(rowSpan).Sum(), resized);
                }
                return;
            }
            foreach (var child in element.ChildElements.ToList())
                Arrange(child, width, height, resized);
        }

        static Visibility BarVisibility(ScrollBarVisibility setting, bool overflow)
        {
            return setting == ScrollBarVisibility.Visible || (setting == ScrollBarVisibility.Auto && overflow) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Pixel definitions keep their size, Auto ones take their widest child, stars share the rest.</summary>
        static double[] Cells(List<GridLength> definitions, double total, Grid grid, bool horizontal)
        {
            if (definitions.Count == 0)
                return new[] { total };
            var sizes = new double[definitions.Count];
            for (int i = 0; i < definitions.Count; i++)
            {
                if (definitions[i].IsAbsolute)
                    sizes[i] = definitions[i].Value;
                else if (definitions[i].IsAuto)
                    sizes[i] = grid.Children.OfType<FrameworkElement>()
                        .Where(c => (horizontal ? Grid.GetColumn(c) : Grid.GetRow(c)) == i && (horizontal ? Grid.GetColumnSpan(c) : Grid.GetRowSpan(c)) == 1)
                        .Select(c => Desired(c, horizontal)).DefaultIfEmpty(0).Max();
            }
            double stars = definitions.Where(d => d.IsStar).Sum(d => d.Value);
            double rest = Math.Max(0, total - sizes.Sum());
            for (int i = 0; i < definitions.Count; i++)
                if (definitions[i].IsStar)
                    sizes[i] = rest * definitions[i].Value / stars;
            return sizes;
        }

        /// <summary>The size an element asks for: its Width/Height, else what its children need.</summary>
        internal static double Desired(UIElement element, bool horizontal)
        {
            if (element.Visibility == Visibility.Collapsed)
                return 0;
            var fe = element as FrameworkElement;
            if (fe != null)
            {
                double own = horizontal ? fe.Width : fe.Height;
                if (!double.IsNaN(own))
                    return own;
            }
            // An element with no Width or Height and no children asks for 0 here, so text and
            // images claim no room, unlike Silverlight's measure pass, which sizes them to their
            // content.
            var children = element.ChildElements.Select(c => Desired(c, horizontal)).ToList();
            var stackPanel = element as StackPanel;
            if (stackPanel != null && (stackPanel.Orientation == Orientation.Horizontal) == horizontal)
                return children.Sum();
            var grid = element as Grid;
            if (grid != null && (horizontal ? grid.ColumnDefinitions.Count : grid.RowDefinitions.Count) > 1)
                return Cells((horizontal ? grid.ColumnDefinitions.Select(c => c.Width) : grid.RowDefinitions.Select(r => r.Height)).ToList(), 0, grid, horizontal).Sum()
                    + grid.Children.OfType<FrameworkElement>().Where(c => horizontal ? (grid.ColumnDefinitions[Math.Min(Grid.GetColumn(c), grid.ColumnDefinitions.Count - 1)].Width.IsStar) : (grid.RowDefinitions[Math.Min(Grid.GetRow(c), grid.RowDefinitions.Count - 1)].Height.IsStar))
                        .Select(c => Desired(c, horizontal)).DefaultIfEmpty(0).Max();
            return children.DefaultIfEmpty(0).Max();
        }
    }
}
