/*
 * Borderless full-screen window that shows a title and closes with DialogResult.Abort when its
 * exit button is clicked.
 */
namespace BrireTo.IQ.Views
{
    using BrireTo.IQ.Controls;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 外部工作模式界面：全屏显示当前模式，退出按钮返回 Abort
    /// </summary>
    public class ExternalWorkingModeForm : BaseForm
    {
        private Label lbTitle;
        private SimpleButtonEx btnExit;

        public ExternalWorkingModeForm(string title)
        {
            this.InitializeComponent();
            this.lbTitle.Text = title;
            // Full screen also where no window manager maximizes the form.
            this.Load += (s, e) => this.Bounds = Screen.PrimaryScreen.Bounds;
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, so the caller's ShowDialog returns
            // Abort.
            base.DialogResult = DialogResult.Abort;
        }

        private void InitializeComponent()
        {
            this.lbTitle = new Label();
            this.btnExit = new SimpleButtonEx();
            this.SuspendLayout();
            this.lbTitle.Dock = DockStyle.Fill;
            this.lbTitle.Font = new Font("Tahoma", 48F);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.btnExit.Dock = DockStyle.Bottom;
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(800, 80);
            this.btnExit.Text = "退出";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);
            base.ClientSize = new Size(800, 600);
            base.Controls.Add(this.lbTitle);
            base.Controls.Add(this.btnExit);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "ExternalWorkingModeForm";
            this.Text = "外部工作模式";
            base.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }
}
