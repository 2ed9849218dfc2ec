/*
 * Two modal display helpers. ShowDialog applies border, color, scale and window state to an
 * existing form and shows it centered on a parent. ShowMessage builds a temporary BaseForm with a
 * label and one button per DialogResult; each button closes the form with its own result, and the
 * form is disposed afterwards. Title, content and button texts go through ToMultiLanguage, so they
 * are translated when the current library has entries for the Chinese originals.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrireTo.IQ.Controls;
using BrireTo.IQ.Globalization;

namespace BrireTo.IQ.Views
{
    /// <summary>
    /// 窗口与消息框的显示
    /// </summary>
    public static class FormShowHelper
    {
        /// <summary>
        /// 按给定样式模态显示窗口
        /// </summary>
        /// <param name="scale">缩放量（百分比，宽和高各一个），为空时不缩放</param>
        /// <param name="parentForm">父窗口，为空时为当前激活的窗口</param>
        public static DialogResult ShowDialog(Form subForm, FormBorderStyle borderStyle, Color? backColor, Form parentForm, Size? scale, FormWindowState windowState)
        {
            subForm.FormBorderStyle = borderStyle;
            if (backColor.HasValue)
            {
                subForm.BackColor = backColor.Value;
            }
            if (scale.HasValue)
            {
                // Percentages become factors: a scale of 150×120 widens by 1.5 and heightens by
                // 1.2. Scale works on the current size, so repeated calls on one form compound.
                subForm.Scale(new SizeF(scale.Value.Width / 100f, scale.Value.Height / 100f));
            }
            subForm.WindowState = windowState;
            subForm.StartPosition = FormStartPosition.CenterParent;
            // CenterParent needs an owner, so the active form is used when none is given.
            return subForm.ShowDialog(parentForm ?? Form.ActiveForm);
        }

        /// <summary>
        /// 显示消息框，每个 DialogResult 一个按钮（默认只有“确定”），返回所按的按钮；
        /// delay 大于 0 时，窗口在该毫秒数后自动关闭（返回 Cancel）
        /// </summary>
        public static DialogResult ShowMessage(string content, string title = null, DialogResult[] buttons = null, int delay = 0, IWin32Window owner = null)
        {
            // The using disposes the form and its buttons after ShowDialog returns, since a form
            // shown modally is not disposed when it closes.
            using (var form = new BaseForm())
            {
                form.Name = "MessageForm";
                form.Text = title ?? "提示".ToMultiLanguage();
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(480, 200);
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 56, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
                // Right to left: the last button given is added first, so the buttons read in the given order.
                foreach (var result in (buttons ?? new[] { DialogResult.OK }).Reverse())
                {
                    // For example, buttons {Yes, No} give controls named btnYes and btnNo with
                    // texts 是 and 否.
                    var button = new SimpleButtonEx { Name = "btn" + result, Text = ButtonText(result).ToMultiLanguage(), Size = new Size(110, 36) };
                    // Each lambda captures its own foreach variable, so each button returns its
                    // own result.
                    button.Click += (s, e) => form.DialogResult = result;
                    panel.Controls.Add(button);
                }
                form.Controls.Add(new Label { Text = content?.ToMultiLanguage(), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(16) });
                form.Controls.Add(panel);
                if (delay > 0)
                {
                    var timer = new Timer { Interval = delay };
                    // Closing without a button press leaves DialogResult as Cancel, which
                    // ShowDialog returns.
                    timer.Tick += (s, e) => form.Close();
                    // The timer starts when the form is shown, so the delay counts from display
                    // rather than from construction.
                    form.Shown += (s, e) => timer.Start();
                    form.FormClosed += (s, e) => timer.Dispose();
                }
                return form.ShowDialog(owner);
            }
        }

        private static string ButtonText(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.OK: return "确定";
                case DialogResult.Yes: return "是";
                case DialogResult.No: return "否";
                case DialogResult.Cancel: return "取消";
                // Other results show their enum name, for example Retry, which is then passed
                // through translation like the other texts.
                default: return result.ToString();
            }
        }
    }
}
