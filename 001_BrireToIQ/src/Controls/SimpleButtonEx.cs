/*
 * A public DevExpress button that paints its normal background orange (RGB 255,128,0) and uses
 * white text while disabled.
 */
using DevExpress.XtraEditors;
using System.Drawing;

namespace BrireTo.IQ.Controls
{
    public class SimpleButtonEx : SimpleButton
    {
        public SimpleButtonEx()
        {
            base.Appearance.BackColor = Color.FromArgb(255, 128, 0);
            base.Appearance.Options.UseBackColor = true;

            this.AppearanceDisabled.ForeColor = Color.White;
            this.AppearanceDisabled.Options.UseForeColor = true;
        }
    }
}
