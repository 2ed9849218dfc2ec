/*
 * Shows a small loading window and keeps it in static fields, so only one exists at a time.
 * ShowLoading first closes any previous window, and CloseLoading both closes the window and
 * re-enables the parent it disabled. A positive delay starts a WinForms timer that calls
 * CloseLoading. All members touch forms and static state without locking, so they belong on the UI
 * thread.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Popups
{
    /// <summary>
    /// 加载提示窗口（非模态，同一时间只有一个）。调用方随后在同一 UI 线程上做耗时操作，所以显示后立即绘制。
    /// </summary>
    public static class LoadingHelper
    {
        /// <summary>
        /// The window currently shown, or null.
        /// </summary>
        private static Form loadingForm;
        /// <summary>
        /// The parent disabled by the current window; CloseLoading re-enables it.
        /// </summary>
        private static Form lockedParent;

        /// <summary>
        /// 显示加载提示
        /// </summary>
        /// <param name="parent">所属窗口，可为空</param>
        /// <param name="caption">标题</param>
        /// <param name="description">说明</param>
        /// <param name="delay">大于 0 时，经过该毫秒数后自动关闭</param>
        /// <param name="showInTaskbar">是否在任务栏显示</param>
        /// <param name="backColor">背景颜色，为空时为默认颜色</param>
        /// <param name="topMost">是否置顶</param>
        /// <param name="lockParent">显示期间是否禁用所属窗口</param>
        public static void ShowLoading(Form parent, string caption, string description, int delay, bool showInTaskbar, Color? backColor, bool topMost, bool lockParent)
        {
            // Closing first also re-enables any parent locked by the previous window before this
            // one may lock it.
            CloseLoading();
            var form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedSingle,
                ControlBox = false,
                StartPosition = FormStartPosition.CenterScreen,
                ClientSize = new Size(420, 120),
                ShowInTaskbar = showInTaskbar,
                TopMost = topMost,
            };
            if (backColor.HasValue)
            {
                form.BackColor = backColor.Value;
            }
            form.Controls.Add(new Label { Text = description, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            form.Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 48, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(form.Font.FontFamily, 14f, FontStyle.Bold) });
            if (delay > 0)
            {
                var timer = new Timer { Interval = delay };
                // Calls CloseLoading rather than form.Close, so a locked parent is released as
                // well.
                timer.Tick += (s, e) => CloseLoading();
                // Disposing the timer with its form stops it when another call closes the form
                // early, so a stale tick cannot close a later window.
                form.FormClosed += (s, e) => timer.Dispose();
                timer.Start();
            }
            if (lockParent && parent != null)
            {
                parent.Enabled = false;
                lockedParent = parent;
            }
            loadingForm = form;
            // Non-modal, so this returns at once.
            form.Show(parent);
            // Refresh and DoEvents paint the window now, because the caller then blocks the UI
            // thread and queued paint messages would wait until it finished.
            form.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// 关闭加载提示
        /// </summary>
        public static void CloseLoading()
        {
            if (lockedParent != null)
            {
                lockedParent.Enabled = true;
                lockedParent = null;
            }
            loadingForm?.Close();
            loadingForm = null;
        }
    }
}
