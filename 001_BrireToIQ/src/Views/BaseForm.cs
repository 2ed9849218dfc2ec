/*
 * Translates a window's visible text when it loads and offers shared dialog and message helpers
 * for forms built on it. On load, the active language is checked; unless it equals 2052, the
 * form's entry is looked up by Name in the global language library. That entry's value becomes the
 * window title, and its child entries drive a recursive walk of the control tree. The walk matches
 * each control, bar item, grid column or layout item by Name against those entries and writes the
 * value into whichever text property that control type uses. User controls switch to their own
 * library entry, while other containers pass the current entries down to their children.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraEditors.ButtonsPanelControl;
using DevExpress.XtraGrid;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using BrireTo.IQ.Globalization;

namespace BrireTo.IQ.Views
{
    /// <summary>
    /// Base window whose load step applies translations before Load handlers run, plus thin
    /// wrappers around FormShowHelper for dialogs and messages.
    /// </summary>
    public class BaseForm : XtraForm
    {
        /// <summary>
        /// Designer component container, released in Dispose when it has been set.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Applies only the fixed designer settings. Translation waits until OnLoad, because a
        /// derived form's own initialization, which sets its Name and child controls, runs after
        /// this base constructor.
        /// </summary>
        public BaseForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Translation runs before base.OnLoad raises the Load event, so Load handlers see
        /// translated text, and any text they assign wins over the library value.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            try
            {
                LoadLanguage(this);
            }
            finally
            {
                // Placed in finally so the Load event still fires when translation throws; the
                // exception then keeps propagating.
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Public so other forms can be translated too; it reads only the global language setting
        /// and library and keeps no state of its own.
        /// </summary>
        public void LoadLanguage(Form form)
        {
            // The int value of the language setting is compared to 2052. When they are equal the
            // method does nothing, and every control keeps its designer text.
            if ((int)GlobalLanguage.Language != 2052)
            {
                // Find returns the first entry whose Key equals the form's Name, so later
                // duplicates are ignored. When no entry exists, nothing on the form is touched.
                var formItem = GlobalLanguage.LanguageLibrary.Forms.Find(i => i.Key == form.Name);
                if (formItem != null)
                {
                    // 窗口
                    if (!string.IsNullOrEmpty(formItem.Value))
                    {
                        form.Text = formItem.Value;
                    }

                    // Runs even when the title value is empty, so an entry can translate the
                    // controls while leaving the window title as designed.
                    LoadLanguage(form.Controls, formItem.Controls);
                }
            }
        }

        /// <summary>
        /// Walks one level of controls and recurses. For each control, the first matching type test
        /// decides which property receives the value of the entry whose Key equals its Name. The
        /// order of the else-if chain therefore matters for types that match more than one test. A
        /// missing entry leaves the current text unchanged.
        /// </summary>
        private void LoadLanguage(Control.ControlCollection controls, List<Item> items)
        {
            foreach (Control control in controls)
            {
                if (control != null)
                {
                    // For plain text controls, the entry value replaces Text directly.
                    if (control is SimpleButton
                        || control is LabelControl || control is CheckEdit
                        || control is XtraTabPage || control is System.Windows.Forms.TabPage
                        || control is LinkLabel)
                    {
                        var item = items.Find(i => i.Key == control.Name);
                        if (item != null)
                        {
                            control.Text = item.Value;
                        }
                    }
                    else if (control is DockPanel)
                    {
                        var ctl = control as DockPanel;
                        var item = items.Find(i => i.Key == ctl.Name);
                        if (item != null)
                        {
                            // DockPanel values have the form "title|tip1&tip2". For
                            // "Tools|Pin&Close", Text becomes "Tools", the first custom header
                            // button's tooltip becomes "Pin" and the second becomes "Close". Parts
                            // after a second '|' are ignored.
                            var values = item.Value.Split('|');
                            if (values.Length > 0)
                            {
                                ctl.Text = values[0];

                                if (values.Length > 1)
                                {
                                    var header = values[1].Split('&');
                                    // Stops at the shorter of the tip list and the button list, so
                                    // extra tips or extra buttons are left as they are.
                                    for (int i = 0; i < header.Length && i < ctl.CustomHeaderButtons.Count; i++)
                                    {
                                        // Header buttons of other types keep their tooltip, but
                                        // they still use up their position in the tip list.
                                        if (ctl.CustomHeaderButtons[i] is CustomHeaderButton customHeaderButton)
                                        {
                                            customHeaderButton.ToolTip = header[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (control is GroupControl)
                    {
                        var ctl = control as GroupControl;
                        var item = items.Find(i => i.Key == ctl.Name);
                        if (item != null)
                        {
                            // GroupControl values use the same "title|..." form, but the part
                            // after '|' can set either the tooltips or the captions of the header
                            // buttons.
                            var values = item.Value.Split('|');
                            if (values.Length > 0)
                            {
                                ctl.Text = values[0];

                                if (values.Length > 1)
                                {
                                    // A '@' anywhere in the second part selects tooltip mode, so
                                    // "Orders|Add@Remove" gives tooltips "Add" and "Remove".
                                    // Without '@', "Orders|Add&Remove" sets button captions
                                    // instead. One entry cannot do both.
                                    if (values[1].Contains("@")) // 当按钮有工具提示时
                                    {
                                        var header = values[1].Split('@');
                                        for (int i = 0; i < ctl.CustomHeaderButtons.Count; i++)
                                        {
                                            if (ctl.CustomHeaderButtons[i] is GroupBoxButton customHeaderButton)
                                            {
                                                // Same test as i < header.Length; buttons past the
                                                // end of the list keep their text.
                                                if (header.Length - 1 >= i)
                                                {
                                                    customHeaderButton.ToolTip = header[i];
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var header = values[1].Split('&');
                                        for (int i = 0; i < ctl.CustomHeaderButtons.Count; i++)
                                        {
                                            if (ctl.CustomHeaderButtons[i] is GroupBoxButton customHeaderButton)
                                            {
                                                if (header.Length - 1 >= i)
                                                {
                                                    customHeaderButton.Caption = header[i];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (control is RadioGroup)
                    {
                        var radio = control as RadioGroup;
                        var item = items.Find(i => i.Key == radio.Name);
                        if (item != null)
                        {
                            // Radio items get descriptions in order from an '&' list.
                            // "Yes&No&Maybe" on a two-item group sets "Yes" and "No" and drops
                            // "Maybe".
                            var values = item.Value.Split('&');

                            for (int i = 0; i < values.Length && i < radio.Properties.Items.Count; i++)
                            {
                                radio.Properties.Items[i].Description = values[i];
                            }
                        }
                    }
                    else if (control is TextEdit)
                    {
                        var edit = control as TextEdit;
                        var item = items.Find(i => i.Key == edit.Name);
                        if (item != null)
                        {
                            // For editors, the value becomes the prompt shown while the editor is
                            // empty rather than its Text, so the entered value is not changed.
                            edit.Properties.NullText = item.Value;
                        }
                    }
                    else if (control is LayoutControl)
                    {
                        var layoutControl = control as LayoutControl;
                        // Only the root group's direct items get their label text from here.
                        // Controls hosted inside the layout are still reached through the child
                        // recursion further down.
                        foreach (BaseLayoutItem layoutItem in layoutControl.Root.Items)
                        {
                            var item = items.Find(i => i.Key == layoutItem.Name);
                            if (item != null)
                            {
                                layoutItem.Text = item.Value;
                            }
                        }
                    }
                    else if (control is BarDockControl)
                    {
                        var barDock = control as BarDockControl;
                        // Iterates every item registered with the bar manager, not only those
                        // shown on this dock. Four item kinds are matched by Name; other bar item
                        // kinds are skipped.
                        foreach (var barItem in barDock.Manager.Items)
                        {
                            if (barItem is BarSubItem)
                            {
                                BarSubItem barSub = barItem as BarSubItem;
                                var item = items.Find(i => i.Key == barSub.Name);
                                if (item != null)
                                {
                                    barSub.Caption = item.Value;
                                }
                            }
                            else if (barItem is BarButtonItem)
                            {
                                BarButtonItem barButton = barItem as BarButtonItem;
                                var item = items.Find(i => i.Key == barButton.Name);
                                if (item != null)
                                {
                                    barButton.Caption = item.Value;
                                }
                            }
                            else if (barItem is DevExpress.XtraBars.BarCheckItem)
                            {
                                DevExpress.XtraBars.BarCheckItem barButton = barItem as DevExpress.XtraBars.BarCheckItem;
                                var item = items.Find(i => i.Key == barButton.Name);
                                if (item != null)
                                {
                                    barButton.Caption = item.Value;
                                }
                            }
                            else if (barItem is DevExpress.XtraBars.BarEditItem)
                            {
                                DevExpress.XtraBars.BarEditItem barButton = barItem as DevExpress.XtraBars.BarEditItem;
                                var item = items.Find(i => i.Key == barButton.Name);
                                if (item != null)
                                {
                                    barButton.Caption = item.Value;
                                }
                            }
                        }
                    }
                    else if (control is GridControl)
                    {
                        var gridControl = control as GridControl;

                        // Renames only top-level menu items of the grid's context menu. OfType
                        // filters out separators and other item kinds, and nested drop-down items
                        // are not visited.
                        if (gridControl.ContextMenuStrip != null)
                        {
                            foreach (ToolStripMenuItem tsmi in gridControl.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                            {
                                var item = items.Find(i => i.Key == tsmi.Name);
                                if (item != null)
                                {
                                    tsmi.Text = item.Value;
                                }
                            }
                        }

                        // Covers every view of the grid, not just the main one. A view may be a
                        // grid view, a tile view, or neither, in which case it is left alone.
                        foreach (var view in gridControl.Views)
                        {
                            var gridView = view as DevExpress.XtraGrid.Views.Grid.GridView;
                            if (gridView != null)
                            {
                                // Each column's caption comes from the entry named after the
                                // column. Its button editor gets a second lookup by the repository
                                // item's Name.
                                foreach (DevExpress.XtraGrid.Columns.GridColumn gc in gridView.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>())
                                {
                                    var itemc = items.Find(i => i.Key == gc.Name);
                                    if (itemc != null)
                                    {
                                        gc.Caption = itemc.Value;
                                    }

                                    var repositoryItem = gc.ColumnEdit;
                                    if (repositoryItem != null && repositoryItem is DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit)
                                    {
                                        // A translation for a column's in-place button editor
                                        // replaces the caption of that editor's first button.
                                        var oitem = items.Find(i => i.Key == repositoryItem.Name);
                                        if (oitem != null)
                                        {
                                            (repositoryItem as DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit).Buttons[0].Caption = oitem.Value;
                                        }
                                    }
                                }
                            }

                            // For a tile view, the entry keyed by the view's Name sets the
                            // placeholder of its search box.
                            var tileView = view as DevExpress.XtraGrid.Views.Tile.TileView;
                            if (tileView != null)
                            {
                                var item = items.Find(i => i.Key == tileView.Name);
                                if (item != null)
                                {
                                    tileView.OptionsFind.FindNullPrompt = item.Value;
                                }
                            }
                        }
                    }
                    else if (control is TabNavigationPage)
                    {
                        // A navigation page met directly as a child, rather than through a
                        // TabPane, gets its caption from the entry keyed by its Name.
                        var item = items.Find(i => i.Key == control.Name);
                        if (item != null)
                        {
                            (control as TabNavigationPage).Caption = item.Value;
                        }
                    }
                    else if (control is TreeList)
                    {
                        var tl = control as TreeList;
                        var tli = items.Find(i => i.Key == tl.Name);
                        if (tli != null)
                        {
                            // A tree list uses its own Name for the search box prompt and each
                            // column's Name for that column's caption, both taken from the same
                            // entry list.
                            tl.OptionsFind.FindNullPrompt = tli.Value;
                        }

                        foreach (var column in tl.Columns)
                        {
                            var item = items.Find(i => i.Key == column.Name);
                            if (item != null)
                            {
                                column.Caption = item.Value;
                            }
                        }
                    }
                    else if (control is TabPane)
                    {
                        // Each page's caption is set, and its controls are walked with the same
                        // entries, because all pages share the form's entry list.
                        foreach (TabNavigationPage page in (control as TabPane).Pages.Cast<TabNavigationPage>())
                        {
                            var item = items.Find(i => i.Key == page.Name);
                            if (item != null)
                            {
                                (page).Caption = item.Value;
                            }

                            LoadLanguage(page.Controls, items);
                        }
                    }
                    else if (control is DevExpress.XtraEditors.XtraUserControl)
                    {
                        // A user control gets its own top-level library entry keyed by its Name.
                        // Its children are matched against that entry's list rather than the
                        // form's.
                        var page = GlobalLanguage.LanguageLibrary.Forms.Find(i => i.Key == control.Name);
                        if (page != null)
                        {
                            LoadLanguage(control.Controls, page.Controls);
                        }
                    }
                    // User controls are excluded here, so when the library has no entry for one,
                    // nothing inside it is translated. All other containers, including those
                    // handled above, pass the current entry list down to their children.
                    if (control.HasChildren && !(control is DevExpress.XtraEditors.XtraUserControl))
                    {
                        LoadLanguage(control.Controls, items);
                    }
                }
            }
        }

        /// <summary>
        /// 显示RichForm窗口
        /// </summary>
        /// <param name="subForm">需要显示的窗口</param>
        /// <param name="borderStyle">边框样式</param>
        /// <param name="backColor">背景颜色</param>
        /// <param name="parentForm">父窗口，如果为空，则子窗口的父窗口为当前激活的窗口</param>
        /// <param name="scale">返回的factor，该值为当前屏幕的缩放量，主要用于子窗口的大小及字体等</param>
        /// <param name="windowState">窗口的状态</param>
        /// <returns></returns>
        public DialogResult ShowDialog(Form subForm,
       FormBorderStyle borderStyle = FormBorderStyle.FixedToolWindow,
       Color? backColor = null,
       Form parentForm = null,
       Size? scale = null,
       FormWindowState windowState = FormWindowState.Maximized)
        {
            // Forwards every argument unchanged. With the defaults, the dialog opens maximized
            // with a tool-window border.
            return FormShowHelper.ShowDialog(subForm, borderStyle, backColor, parentForm, scale, windowState);
        }

        /// <summary>
        /// 显示消息窗口
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="title">标题</param>
        /// <param name="buttons"></param>
        /// <param name="delay">延迟时间，该值为毫秒值，当该值大于0时，窗口将延时指定的毫秒数后自动关闭，如果该值=-1，则窗口不会自动关闭</param>
        public DialogResult ShowMessage(string content, string title = null, DialogResult[] buttons = null, int delay = 0, IWin32Window owner = null)
        {
            // Only null is replaced by the localized default title; an empty string is passed on
            // as an empty title.
            title = title == null ? MultiLanguage.ToMultiLanguage("提示") : title;
            return FormShowHelper.ShowMessage(content, title, buttons, delay, owner);
        }

        /// <summary>
        /// When called with disposing true, releases the designer container first, then lets the
        /// base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Double buffering reduces flicker while painting, and AutoScaleMode None turns off
        /// automatic rescaling for font or DPI. LoadLanguage looks up entries by Name, so a form
        /// that keeps the Name set here uses the library entry keyed "BaseForm".
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(370, 277);
            DoubleBuffered = true;
            Name = "BaseForm";
            Text = "BaseForm";
            ResumeLayout(false);
        }
    }
}
