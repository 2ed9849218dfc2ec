// Stand-in for the DevExpress editors: form, buttons, labels, text editors and their repository items, on WinForms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A control that styles editors (only kept).
    /// </summary>
    public interface IStyleController
    {
    }

    /// <summary>
    /// Form with an appearance (back colour) and icon options.
    /// </summary>
    public class XtraForm : Form
    {
        public XtraForm()
        {
            IconOptions = new FormIconOptions(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public FormIconOptions IconOptions { get; }

        public override Color BackColor
        {
            get => Appearance.Back(base.BackColor);
            set => base.BackColor = value;
        }
    }

    /// <summary>
    /// Icon options of a form.
    /// </summary>
    public class FormIconOptions
    {
        private readonly Form form;

        internal FormIconOptions(Form form)
        {
            this.form = form;
        }

        public bool ShowIcon
        {
            get => form.ShowIcon;
            set => form.ShowIcon = value;
        }
    }

    /// <summary>
    /// Button drawn from its appearance: back and fore colour, disabled fore colour, alignment; the light style has
    /// neither face nor border.
    /// </summary>
    public class SimpleButton : Button
    {
        private bool pressed;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public PaintStyles PaintStyle { get; set; }
        public IStyleController StyleController { get; set; }
        public DefaultBoolean AllowHtmlDraw { get; set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pressed = e.Button == MouseButtons.Left;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = ClientRectangle;
            Color back = PaintStyle == PaintStyles.Light ? Parent?.BackColor ?? BackColor : Appearance.Back(BackColor);
            using (var brush = new SolidBrush(pressed ? ControlPaint.Dark(back, 0.1f) : back))
            {
                g.FillRectangle(brush, r);
            }
            if (PaintStyle != PaintStyles.Light)
            {
                ControlPaint.DrawBorder(g, r, ControlPaint.Dark(back), ButtonBorderStyle.Solid);
            }
            Color fore = Enabled ? Appearance.Fore(ForeColor) : AppearanceDisabled.Fore(SystemColors.GrayText);
            bool near = Appearance.Options.UseTextOptions && Appearance.TextOptions.HAlignment == HorzAlignment.Near;
            using (var brush = new SolidBrush(fore))
            using (var format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            {
                format.Alignment = near ? StringAlignment.Near : StringAlignment.Center;
                format.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(Text, Font, brush, Rectangle.Inflate(r, -4, 0), format);
            }
            if (Focused && ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(r, -3, -3));
            }
        }
    }

    /// <summary>
    /// Drop-down button; looks like a simple button.
    /// </summary>
    public class DropDownButton : SimpleButton
    {
    }

    /// <summary>
    /// Label sized to its text, with font and fore colour from its appearance.
    /// </summary>
    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public IStyleController StyleController { get; set; }

        public override Font Font
        {
            get => Appearance.Options.UseFont && Appearance.Font != null ? Appearance.Font : base.Font;
            set => base.Font = value;
        }

        public override Color ForeColor
        {
            get => Appearance.Fore(base.ForeColor);
            set => base.ForeColor = value;
        }
    }

    /// <summary>
    /// Label that looks like a link (blue, underlined, hand cursor).
    /// </summary>
    public class HyperlinkLabelControl : LabelControl
    {
        public HyperlinkLabelControl()
        {
            ForeColor = Color.RoyalBlue;
            Cursor = Cursors.Hand;
            Font = new Font(Font, FontStyle.Underline);
        }
    }

    /// <summary>
    /// Check box.
    /// </summary>
    public class CheckEdit : CheckBox
    {
    }

    /// <summary>
    /// Framed single-line text editor; shows Properties.NullText in grey while empty and not focused.
    /// </summary>
    public class TextEdit : Control
    {
        private readonly Label nullLabel = new Label { ForeColor = SystemColors.GrayText, BackColor = SystemColors.Window };

        /// <summary>
        /// The WinForms control that does the editing.
        /// </summary>
        internal readonly Control Editor;

        public TextEdit()
            : this(new TextBox { BorderStyle = BorderStyle.None }, new RepositoryItemTextEdit())
        {
        }

        internal TextEdit(Control editor, RepositoryItemTextEdit properties)
        {
            Editor = editor;
            Properties = properties;
            properties.Changed = ApplyProperties;
            nullLabel.TextAlign = editor is TextBox t && t.Multiline ? ContentAlignment.TopLeft : ContentAlignment.MiddleLeft;
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            if (editor is TextBox)
            {
                BackColor = editor.BackColor = SystemColors.Window;
            }
            editor.TextChanged += (s, e) =>
            {
                ShowNullText(editor.Focused);
                OnTextChanged(e);
            };
            editor.GotFocus += (s, e) => ShowNullText(true);
            editor.LostFocus += (s, e) => ShowNullText(false);
            nullLabel.Click += (s, e) => editor.Focus();
            Controls.Add(nullLabel);
            Controls.Add(editor);
            ApplyProperties();
        }

        public RepositoryItemTextEdit Properties { get; }
        public IStyleController StyleController { get; set; }

        protected override Size DefaultSize => new Size(100, 20);

        public override string Text
        {
            get => Editor?.Text ?? string.Empty;
            set
            {
                if (Editor != null)
                {
                    Editor.Text = value;
                }
            }
        }

        private void ApplyProperties()
        {
            if (Editor is TextBox box)
            {
                box.ReadOnly = Properties.ReadOnly;
            }
            if (Editor is ComboBox combo)
            {
                combo.DropDownStyle = ((RepositoryItemButtonEdit)Properties).TextEditStyle == TextEditStyles.DisableTextEditor
                    ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            }
            nullLabel.Text = Properties.NullText;
            ShowNullText(Editor.Focused);
        }

        private void ShowNullText(bool focused)
        {
            nullLabel.Visible = Editor.Text.Length == 0 && !focused && !string.IsNullOrEmpty(Properties.NullText);
            nullLabel.BringToFront();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Editor.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Editor == null)
            {
                return;
            }
            Rectangle r = ClientRectangle;
            if (Editor is TextBox box)
            {
                r.Inflate(-4, -3);
                nullLabel.Bounds = box.Multiline ? r : new Rectangle(r.X, 1, r.Width, Height - 2);
                if (!box.Multiline)
                {
                    r = new Rectangle(r.X, (Height - box.Height) / 2, r.Width, box.Height);
                }
            }
            else
            {
                r = new Rectangle(0, (Height - Editor.Height) / 2, Width, Editor.Height);
                nullLabel.Bounds = new Rectangle(3, 1, Width - 24, Height - 2);
            }
            Editor.Bounds = r;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Editor is TextBox)
            {
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }
    }

    /// <summary>
    /// Multi-line text editor.
    /// </summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit()
            : base(new TextBox { BorderStyle = BorderStyle.None, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical }, new RepositoryItemTextEdit())
        {
        }
    }

    /// <summary>
    /// Combo box editor: Properties.Items lists the items; DisableTextEditor makes it a drop-down list.
    /// </summary>
    public class ComboBoxEdit : TextEdit
    {
        public ComboBoxEdit()
            : base(new ComboBox(), new RepositoryItemComboBox())
        {
            Properties.Items = Combo.Items;
            Combo.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, e);
        }

        public event EventHandler SelectedIndexChanged;

        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

        public object SelectedItem
        {
            get => Combo.SelectedItem;
            set => Combo.SelectedItem = value;
        }

        public int SelectedIndex
        {
            get => Combo.SelectedIndex;
            set => Combo.SelectedIndex = value;
        }

        private ComboBox Combo => (ComboBox)Editor;
    }

    /// <summary>
    /// Group box with header buttons.
    /// </summary>
    public class GroupControl : GroupBox
    {
        public List<CustomHeaderButton> CustomHeaderButtons { get; } = new List<CustomHeaderButton>();
    }

    /// <summary>
    /// Radio group; Properties.Items hold the choices.
    /// </summary>
    public class RadioGroup : Control
    {
        public RepositoryItemRadioGroup Properties { get; } = new RepositoryItemRadioGroup();
    }

    /// <summary>
    /// User control.
    /// </summary>
    public class XtraUserControl : UserControl
    {
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Button look: Light has no border.
    /// </summary>
    public enum PaintStyles
    {
        Default,
        Light
    }

    /// <summary>
    /// How the text of a button editor can be edited.
    /// </summary>
    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor
    }

    /// <summary>
    /// Kind of an editor button.
    /// </summary>
    public enum ButtonPredefines
    {
        Combo
    }

    /// <summary>
    /// Button of a button editor.
    /// </summary>
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// One choice of a radio group.
    /// </summary>
    public class RadioGroupItem
    {
        public string Description { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Settings of an editor.
    /// </summary>
    public class RepositoryItem : ISupportInitialize
    {
        /// <summary>
        /// Tells the owning editor that a setting changed.
        /// </summary>
        internal Action Changed;

        public string Name { get; set; }

        protected void OnChanged() => Changed?.Invoke();

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// Settings of a text editor.
    /// </summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private bool readOnly;
        private string nullText;

        public bool ReadOnly
        {
            get => readOnly;
            set { readOnly = value; OnChanged(); }
        }

        public string NullText
        {
            get => nullText;
            set { nullText = value; OnChanged(); }
        }
    }

    /// <summary>
    /// Settings of a button editor.
    /// </summary>
    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles textEditStyle;

        public List<EditorButton> Buttons { get; } = new List<EditorButton>();

        public TextEditStyles TextEditStyle
        {
            get => textEditStyle;
            set { textEditStyle = value; OnChanged(); }
        }
    }

    /// <summary>
    /// Settings of a combo box editor.
    /// </summary>
    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public ComboBox.ObjectCollection Items { get; internal set; }
    }

    /// <summary>
    /// Settings of a radio group.
    /// </summary>
    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public List<RadioGroupItem> Items { get; } = new List<RadioGroupItem>();
    }
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    /// <summary>
    /// Header button of a panel.
    /// </summary>
    public class CustomHeaderButton
    {
        public string Caption { get; set; }
        public string ToolTip { get; set; }
    }
}

namespace DevExpress.XtraEditors.ButtonsPanelControl
{
    /// <summary>
    /// Header button of a group control.
    /// </summary>
    public class GroupBoxButton : CustomHeaderButton
    {
    }
}
