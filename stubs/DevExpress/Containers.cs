// Stand-in for the DevExpress bars, dock panels, tab panes, grids and tree lists: only what the language pass touches.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Holds the bar items of a form.
    /// </summary>
    public class BarManager : Component
    {
        public List<BarItem> Items { get; } = new List<BarItem>();
    }

    /// <summary>
    /// A bar item.
    /// </summary>
    public class BarItem
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    public class BarSubItem : BarItem
    {
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarCheckItem : BarItem
    {
    }

    public class BarEditItem : BarItem
    {
    }

    /// <summary>
    /// Area of a form where bars dock.
    /// </summary>
    public class BarDockControl : Control
    {
        public BarManager Manager { get; set; }
    }
}

namespace DevExpress.XtraBars.Docking
{
    /// <summary>
    /// Dock panel with header buttons.
    /// </summary>
    public class DockPanel : Panel
    {
        public List<CustomHeaderButton> CustomHeaderButtons { get; } = new List<CustomHeaderButton>();
    }
}

namespace DevExpress.XtraBars.Navigation
{
    /// <summary>
    /// Pane whose child controls are its pages.
    /// </summary>
    public class TabPane : Control
    {
        public ControlCollection Pages => Controls;
    }

    /// <summary>
    /// Page of a tab pane; Caption is its text.
    /// </summary>
    public class TabNavigationPage : Panel
    {
        public string Caption
        {
            get => Text;
            set => Text = value;
        }
    }
}

namespace DevExpress.XtraTab
{
    /// <summary>
    /// Tab page.
    /// </summary>
    public class XtraTabPage : TabPage
    {
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Grid with its views.
    /// </summary>
    public class GridControl : Control
    {
        public List<BaseView> Views { get; } = new List<BaseView>();
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>
    /// A view of a grid.
    /// </summary>
    public class BaseView
    {
        public string Name { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// Table view with columns.
    /// </summary>
    public class GridView : BaseView
    {
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
    }
}

namespace DevExpress.XtraGrid.Views.Tile
{
    /// <summary>
    /// Tile view with a find panel.
    /// </summary>
    public class TileView : BaseView
    {
        public FindOptions OptionsFind { get; } = new FindOptions();
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// Grid column with its in-place editor.
    /// </summary>
    public class GridColumn
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// Tree list with columns and a find panel.
    /// </summary>
    public class TreeList : Control
    {
        public FindOptions OptionsFind { get; } = new FindOptions();
        public List<TreeListColumn> Columns { get; } = new List<TreeListColumn>();
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>
    /// Tree list column.
    /// </summary>
    public class TreeListColumn
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }
}
