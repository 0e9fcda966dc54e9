namespace TouchPanel
{
    partial class CompteurForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelCount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelCount
            // 
            this.labelCount.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCount.BackColor = System.Drawing.Color.White;
            this.labelCount.Font = new System.Drawing.Font("Tahoma", 250F, System.Drawing.FontStyle.Bold);
            this.labelCount.ForeColor = System.Drawing.Color.Red;
            this.labelCount.Location = new System.Drawing.Point(3, 55);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(792, 400);
            this.labelCount.Text = "2222";
            this.labelCount.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // CompteurForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(798, 455);
            this.Controls.Add(this.labelCount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CompteurForm";
            this.Text = "Compteur";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CompteurForm_KeyPress);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CompteurForm_KeyDown);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelCount;
    }
}
