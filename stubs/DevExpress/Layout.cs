// Stand-in for the DevExpress layout control: items placed at their designed location inside the root's padding, on WinForms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using Padding = DevExpress.XtraLayout.Utils.Padding;

namespace DevExpress.XtraLayout.Utils
{
    /// <summary>
    /// Space around an item's content, in pixels.
    /// </summary>
    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    /// <summary>
    /// An item of a layout: its rectangle (Location, Size) in the root's client area, padding and text.
    /// </summary>
    public abstract class BaseLayoutItem : ISupportInitialize
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Padding Padding { get; set; } = new Padding(2, 2, 2, 2);
        public Size TextSize { get; set; }
        public Locations TextLocation { get; set; }
        public bool TextVisible { get; set; } = true;
        public bool AllowHotTrack { get; set; } = true;

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>
        /// Scales the item's rectangle, padding and text size with its control (automatic form scaling).
        /// </summary>
        internal virtual void Scale(SizeF f)
        {
            int X(int v) => (int)Math.Round(v * f.Width);
            int Y(int v) => (int)Math.Round(v * f.Height);
            Location = new Point(X(Location.X), Y(Location.Y));
            Size = new Size(X(Size.Width), Y(Size.Height));
            Padding = new Padding(X(Padding.Left), X(Padding.Right), Y(Padding.Top), Y(Padding.Bottom));
            TextSize = new Size(X(TextSize.Width), Y(TextSize.Height));
        }
    }

    /// <summary>
    /// Group of items; the layout control's Root.
    /// </summary>
    public class LayoutControlGroup : BaseLayoutItem
    {
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();

        internal override void Scale(SizeF f)
        {
            base.Scale(f);
            Items.ForEach(i => i.Scale(f));
        }
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; } = true;
    }

    /// <summary>
    /// Item that holds a control, with its text above it.
    /// </summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }
    }

    /// <summary>
    /// Item that only shows its text.
    /// </summary>
    public class SimpleLabelItem : BaseLayoutItem
    {
    }

    /// <summary>
    /// Empty item; raises Click when its area is clicked.
    /// </summary>
    public class EmptySpaceItem : BaseLayoutItem
    {
        public event EventHandler Click;

        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Places each item's control at the item's location inside the root's padding, less the item's padding and
    /// its text (drawn above the control, TextSize high), and raises EmptySpaceItem.Click on a click in its area.
    /// </summary>
    public class LayoutControl : Control, ISupportInitialize, IStyleController
    {
        /// <summary>
        /// Pixels between an item's text and its control.
        /// </summary>
        private const int TextGap = 3;

        private LayoutControlGroup root = new LayoutControlGroup();

        public LayoutControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public LayoutControlGroup Root
        {
            get => root;
            set
            {
                root = value;
                PerformLayout();
                Invalidate();
            }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
            PerformLayout();
        }

        /// <summary>
        /// The item's rectangle in this control.
        /// </summary>
        private Rectangle ItemBounds(BaseLayoutItem item)
        {
            return new Rectangle(item.Location.X + root.Padding.Left, item.Location.Y + root.Padding.Top, item.Size.Width, item.Size.Height);
        }

        /// <summary>
        /// The item's rectangle less its padding.
        /// </summary>
        private Rectangle ContentBounds(BaseLayoutItem item)
        {
            Rectangle r = ItemBounds(item);
            Padding p = item.Padding;
            return new Rectangle(r.X + p.Left, r.Y + p.Top, r.Width - p.Left - p.Right, r.Height - p.Top - p.Bottom);
        }

        /// <summary>
        /// Height of the item's text, 0 when it shows none.
        /// </summary>
        private int TextHeight(BaseLayoutItem item)
        {
            if (!item.TextVisible || string.IsNullOrEmpty(item.Text) || item is EmptySpaceItem)
            {
                return 0;
            }
            return item.TextSize.Height > 0 ? item.TextSize.Height : Font.Height;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            root.Scale(factor);
            base.ScaleControl(factor, specified);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            foreach (LayoutControlItem item in root.Items.OfType<LayoutControlItem>().Where(i => i.Control != null))
            {
                Rectangle r = ContentBounds(item);
                int text = TextHeight(item);
                if (text > 0)
                {
                    r.Y += text + TextGap;
                    r.Height -= text + TextGap;
                }
                if (item.Control is SimpleButton || (item.Control is TextEdit && !(item.Control is MemoEdit)))
                {
                    // Buttons and single-line editors keep their height at the top of the area.
                    r.Height = Math.Min(r.Height, item.Control.Height);
                }
                item.Control.Bounds = r;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (BaseLayoutItem item in root.Items)
            {
                int text = TextHeight(item);
                if (text > 0)
                {
                    Rectangle r = ContentBounds(item);
                    TextRenderer.DrawText(e.Graphics, item.Text, Font, new Rectangle(r.X, r.Y, r.Width, text), ForeColor,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

        /// <summary>
        /// Each release of the button is a click, so quick clicks that make a double click count too.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            foreach (EmptySpaceItem item in root.Items.OfType<EmptySpaceItem>().ToList())
            {
                if (ItemBounds(item).Contains(e.Location))
                {
                    item.OnClick();
                }
            }
        }
    }
}
