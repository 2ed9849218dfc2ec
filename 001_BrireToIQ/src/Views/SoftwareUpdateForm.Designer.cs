namespace BrireTo.IQ.Views
{
    partial class SoftwareUpdateForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            btn_IgnoreVersion = new DevExpress.XtraEditors.HyperlinkLabelControl();
            btn_NotUpdated = new Controls.SimpleButtonEx();
            btn_Update = new Controls.SimpleButtonEx();
            tb_UpdateContent = new DevExpress.XtraEditors.MemoEdit();
            lb_Version = new DevExpress.XtraEditors.LabelControl();
            Root = new DevExpress.XtraLayout.LayoutControlGroup();
            layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)layoutControl1).BeginInit();
            layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)tb_UpdateContent.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)Root).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem5).BeginInit();
            SuspendLayout();
            // 
            // layoutControl1
            // 
            layoutControl1.Controls.Add(btn_IgnoreVersion);
            layoutControl1.Controls.Add(btn_NotUpdated);
            layoutControl1.Controls.Add(btn_Update);
            layoutControl1.Controls.Add(tb_UpdateContent);
            layoutControl1.Controls.Add(lb_Version);
            layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutControl1.Location = new System.Drawing.Point(0, 0);
            layoutControl1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.Root = Root;
            layoutControl1.Size = new System.Drawing.Size(776, 495);
            layoutControl1.TabIndex = 0;
            layoutControl1.Text = "layoutControl1";
            // 
            // btn_IgnoreVersion
            // 
            btn_IgnoreVersion.Location = new System.Drawing.Point(54, 425);
            btn_IgnoreVersion.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btn_IgnoreVersion.Name = "btn_IgnoreVersion";
            btn_IgnoreVersion.Size = new System.Drawing.Size(60, 14);
            btn_IgnoreVersion.StyleController = layoutControl1;
            btn_IgnoreVersion.TabIndex = 8;
            btn_IgnoreVersion.Text = "忽略该版本";
            btn_IgnoreVersion.Click += btn_IgnoreVersion_Click;
            // 
            // btn_NotUpdated
            // 
            btn_NotUpdated.Location = new System.Drawing.Point(401, 352);
            btn_NotUpdated.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btn_NotUpdated.MinimumSize = new System.Drawing.Size(0, 41);
            btn_NotUpdated.Name = "btn_NotUpdated";
            btn_NotUpdated.Size = new System.Drawing.Size(321, 41);
            btn_NotUpdated.StyleController = layoutControl1;
            btn_NotUpdated.TabIndex = 7;
            btn_NotUpdated.Text = "暂不更新";
            btn_NotUpdated.Click += btn_NotUpdated_Click;
            // 
            // btn_Update
            // 
            btn_Update.Appearance.BackColor = System.Drawing.Color.DodgerBlue;
            btn_Update.Appearance.Options.UseBackColor = true;
            btn_Update.Location = new System.Drawing.Point(54, 352);
            btn_Update.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btn_Update.MinimumSize = new System.Drawing.Size(0, 41);
            btn_Update.Name = "btn_Update";
            btn_Update.Size = new System.Drawing.Size(319, 41);
            btn_Update.StyleController = layoutControl1;
            btn_Update.TabIndex = 6;
            btn_Update.Text = "更新";
            btn_Update.Click += btn_Update_Click;
            // 
            // tb_UpdateContent
            // 
            tb_UpdateContent.Location = new System.Drawing.Point(54, 136);
            tb_UpdateContent.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            tb_UpdateContent.Name = "tb_UpdateContent";
            tb_UpdateContent.Properties.ReadOnly = true;
            tb_UpdateContent.Size = new System.Drawing.Size(668, 184);
            tb_UpdateContent.StyleController = layoutControl1;
            tb_UpdateContent.TabIndex = 5;
            // 
            // lb_Version
            // 
            lb_Version.Appearance.Font = new System.Drawing.Font("Tahoma", 30F);
            lb_Version.Appearance.Options.UseFont = true;
            lb_Version.Location = new System.Drawing.Point(54, 56);
            lb_Version.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            lb_Version.Name = "lb_Version";
            lb_Version.Size = new System.Drawing.Size(333, 48);
            lb_Version.StyleController = layoutControl1;
            lb_Version.TabIndex = 4;
            lb_Version.Text = "V2.0.0.0 (build:21)";
            // 
            // Root
            // 
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            Root.GroupBordersVisible = false;
            Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { layoutControlItem1, layoutControlItem2, layoutControlItem3, layoutControlItem4, layoutControlItem5 });
            Root.Name = "Root";
            Root.Padding = new DevExpress.XtraLayout.Utils.Padding(40, 40, 40, 40);
            Root.Size = new System.Drawing.Size(776, 495);
            Root.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            layoutControlItem1.Control = lb_Version;
            layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            layoutControlItem1.Name = "layoutControlItem1";
            layoutControlItem1.Padding = new DevExpress.XtraLayout.Utils.Padding(14, 14, 16, 16);
            layoutControlItem1.Size = new System.Drawing.Size(696, 80);
            layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            layoutControlItem1.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            layoutControlItem2.Control = tb_UpdateContent;
            layoutControlItem2.Location = new System.Drawing.Point(0, 80);
            layoutControlItem2.Name = "layoutControlItem2";
            layoutControlItem2.Padding = new DevExpress.XtraLayout.Utils.Padding(14, 14, 16, 16);
            layoutControlItem2.Size = new System.Drawing.Size(696, 216);
            layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            layoutControlItem2.TextVisible = false;
            // 
            // layoutControlItem3
            // 
            layoutControlItem3.Control = btn_Update;
            layoutControlItem3.Location = new System.Drawing.Point(0, 296);
            layoutControlItem3.Name = "layoutControlItem3";
            layoutControlItem3.Padding = new DevExpress.XtraLayout.Utils.Padding(14, 14, 16, 16);
            layoutControlItem3.Size = new System.Drawing.Size(347, 73);
            layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
            layoutControlItem3.TextVisible = false;
            // 
            // layoutControlItem4
            // 
            layoutControlItem4.Control = btn_NotUpdated;
            layoutControlItem4.Location = new System.Drawing.Point(347, 296);
            layoutControlItem4.Name = "layoutControlItem4";
            layoutControlItem4.Padding = new DevExpress.XtraLayout.Utils.Padding(14, 14, 16, 16);
            layoutControlItem4.Size = new System.Drawing.Size(349, 73);
            layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            layoutControlItem4.TextVisible = false;
            // 
            // layoutControlItem5
            // 
            layoutControlItem5.Control = btn_IgnoreVersion;
            layoutControlItem5.Location = new System.Drawing.Point(0, 369);
            layoutControlItem5.Name = "layoutControlItem5";
            layoutControlItem5.Padding = new DevExpress.XtraLayout.Utils.Padding(14, 14, 16, 16);
            layoutControlItem5.Size = new System.Drawing.Size(696, 46);
            layoutControlItem5.TextSize = new System.Drawing.Size(0, 0);
            layoutControlItem5.TextVisible = false;
            // 
            // SoftwareUpdateForm
            // 
            Appearance.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            Appearance.Options.UseBackColor = true;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(776, 495);
            Controls.Add(layoutControl1);
            IconOptions.ShowIcon = false;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MinimumSize = new System.Drawing.Size(608, 487);
            Name = "SoftwareUpdateForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "软件更新";
            Load += SoftwareUpdateForm_Load;
            ((System.ComponentModel.ISupportInitialize)layoutControl1).EndInit();
            layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)tb_UpdateContent.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)Root).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem1).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem2).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem3).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem4).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlItem5).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraEditors.HyperlinkLabelControl btn_IgnoreVersion;
        private Controls.SimpleButtonEx btn_NotUpdated;
        private Controls.SimpleButtonEx btn_Update;
        private DevExpress.XtraEditors.MemoEdit tb_UpdateContent;
        private DevExpress.XtraEditors.LabelControl lb_Version;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
    }
}
