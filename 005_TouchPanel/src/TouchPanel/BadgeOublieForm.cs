/*
 * A modal touch-screen dialog collects a badge number and a password through an on-screen digit
 * keypad, and closes itself after a configured delay. Keypad keys write into whichever text box
 * last got focus, which is the badge box until one is touched, and the Badge and Mot de passe
 * buttons move focus between the two boxes. getValues shows the dialog and returns true only when
 * Valider closed it with both fields filled, after which the pass and badge properties read the
 * entered text. The timer closes the dialog with Abort and Annuler closes it with Cancel, so both
 * make getValues return false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
	public class BadgeOublieForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox _textBoxCurrent;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textBoxBadge;
		private System.Windows.Forms.TextBox textBoxPass;
		private System.Windows.Forms.Button buttonValider;
		private System.Windows.Forms.Button buttonAnnuler;
		private System.Windows.Forms.Panel panelNum;
		private System.Windows.Forms.Button button_num_del;
		private System.Windows.Forms.Button button10;
		private System.Windows.Forms.Button button9;
		private System.Windows.Forms.Button button8;
		private System.Windows.Forms.Button button7;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button_num0;
		private System.Windows.Forms.Timer timerClose;
		private System.Windows.Forms.Button buttonBadge;
		private System.Windows.Forms.Button buttonPass;

		public BadgeOublieForm()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			// The designer's 10000 ms interval is replaced by the configured delay, and the timer
			// starts here, so the countdown runs from construction rather than from ShowDialog.
			timerClose.Interval = MIVENIX.TouchPanelCongig.config.badgeOublieDelaiMs;
			timerClose.Enabled = true;
		}

		public String pass { get { return textBoxPass.Text; } }
		public String badge { get { return textBoxBadge.Text; } }

		public bool getValues()
		{
			if (this.ShowDialog() == DialogResult.OK)
				return true;
			else return false;
		}

		private System.Windows.Forms.TextBox getTextbox()
		{
			// When no field has had focus yet, keypad input goes to the badge box.
			if (_textBoxCurrent == null) _textBoxCurrent = textBoxBadge;
			return _textBoxCurrent;
		}

		private void button_num0_Click(object sender, System.EventArgs e)
		{
			// Appends the button's Text, not its Tag; for example button10 shows "9" and adds "9"
			// even though its Tag is "0".
			getTextbox().Text += ((Button)sender).Text;
		}

		private void button_num_del_Click(object sender, System.EventArgs e)
		{
			// The "<" key clears the whole current field rather than removing one character.
			getTextbox().Text = "";
		}
		private void timerClose_Tick(object sender, System.EventArgs e)
		{
			// The timer is disabled first so it fires only once; setting DialogResult on the modal
			// form closes it and makes getValues return false.
			timerClose.Enabled = false;
			this.DialogResult = DialogResult.Abort;
		}

		private void textBoxBadge_GotFocus(object sender, System.EventArgs e)
		{
			// Both text boxes share this GotFocus handler, so it records whichever field the user
			// touched last.
			_textBoxCurrent = (TextBox)sender;
		}

		private void buttonBadge_Click(object sender, System.EventArgs e)
		{
			textBoxBadge.Focus();
		}

		private void buttonPass_Click(object sender, System.EventArgs e)
		{
			textBoxPass.Focus();
		}

		private void buttonValider_Click(object sender, System.EventArgs e)
		{
			// If either field is empty, the dialog stays open and a message is shown for 4000 ms.
			if (textBoxBadge.Text == "" || textBoxPass.Text == "")
			{
				MessageForm.ShowFlash("Renseigner un badge et un mot de passe ou Annuler", 4000);
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxBadge = new System.Windows.Forms.TextBox();
			this.textBoxPass = new System.Windows.Forms.TextBox();
			this.buttonValider = new System.Windows.Forms.Button();
			this.buttonAnnuler = new System.Windows.Forms.Button();
			this.panelNum = new System.Windows.Forms.Panel();
			this.button_num_del = new System.Windows.Forms.Button();
			this.button10 = new System.Windows.Forms.Button();
			this.button9 = new System.Windows.Forms.Button();
			this.button8 = new System.Windows.Forms.Button();
			this.button7 = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button_num0 = new System.Windows.Forms.Button();
			this.timerClose = new System.Windows.Forms.Timer();
			this.buttonBadge = new System.Windows.Forms.Button();
			this.buttonPass = new System.Windows.Forms.Button();
			this.panelNum.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxBadge
			// 
			this.textBoxBadge.Font = new System.Drawing.Font("Tahoma", 28F, System.Drawing.FontStyle.Regular);
			this.textBoxBadge.Location = new System.Drawing.Point(338, 67);
			this.textBoxBadge.Name = "textBoxBadge";
			this.textBoxBadge.Size = new System.Drawing.Size(236, 52);
			this.textBoxBadge.TabIndex = 0;
			this.textBoxBadge.GotFocus += new System.EventHandler(this.textBoxBadge_GotFocus);
			// 
			// textBoxPass
			// 
			this.textBoxPass.Font = new System.Drawing.Font("Tahoma", 28F, System.Drawing.FontStyle.Regular);
			this.textBoxPass.Location = new System.Drawing.Point(338, 144);
			this.textBoxPass.Name = "textBoxPass";
			this.textBoxPass.PasswordChar = '*';
			this.textBoxPass.Size = new System.Drawing.Size(236, 52);
			this.textBoxPass.TabIndex = 1;
			this.textBoxPass.GotFocus += new System.EventHandler(this.textBoxBadge_GotFocus);
			// 
			// buttonValider
			// 
			this.buttonValider.BackColor = System.Drawing.Color.Gray;
			this.buttonValider.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
			this.buttonValider.Location = new System.Drawing.Point(440, 342);
			this.buttonValider.Name = "buttonValider";
			this.buttonValider.Size = new System.Drawing.Size(158, 67);
			this.buttonValider.TabIndex = 2;
			this.buttonValider.Text = "Valider";
			this.buttonValider.Click += new System.EventHandler(this.buttonValider_Click);
			// 
			// buttonAnnuler
			// 
			this.buttonAnnuler.BackColor = System.Drawing.Color.Gray;
			this.buttonAnnuler.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonAnnuler.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
			this.buttonAnnuler.Location = new System.Drawing.Point(182, 342);
			this.buttonAnnuler.Name = "buttonAnnuler";
			this.buttonAnnuler.Size = new System.Drawing.Size(173, 67);
			this.buttonAnnuler.TabIndex = 3;
			this.buttonAnnuler.Text = "Annuler";
			// 
			// panelNum
			// 
			this.panelNum.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.panelNum.Controls.Add(this.button_num_del);
			this.panelNum.Controls.Add(this.button10);
			this.panelNum.Controls.Add(this.button9);
			this.panelNum.Controls.Add(this.button8);
			this.panelNum.Controls.Add(this.button7);
			this.panelNum.Controls.Add(this.button6);
			this.panelNum.Controls.Add(this.button5);
			this.panelNum.Controls.Add(this.button4);
			this.panelNum.Controls.Add(this.button3);
			this.panelNum.Controls.Add(this.button2);
			this.panelNum.Controls.Add(this.button_num0);
			this.panelNum.Location = new System.Drawing.Point(3, 227);
			this.panelNum.Name = "panelNum";
			this.panelNum.Size = new System.Drawing.Size(792, 70);
			// 
			// button_num_del
			// 
			this.button_num_del.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button_num_del.BackColor = System.Drawing.Color.Gray;
			this.button_num_del.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button_num_del.Location = new System.Drawing.Point(720, 3);
			this.button_num_del.Name = "button_num_del";
			this.button_num_del.Size = new System.Drawing.Size(58, 65);
			this.button_num_del.TabIndex = 11;
			this.button_num_del.Tag = "0";
			this.button_num_del.Text = "<";
			this.button_num_del.Click += new System.EventHandler(this.button_num_del_Click);
			// 
			// button10
			// 
			this.button10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button10.BackColor = System.Drawing.Color.Gray;
			this.button10.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button10.Location = new System.Drawing.Point(636, 3);
			this.button10.Name = "button10";
			this.button10.Size = new System.Drawing.Size(62, 65);
			this.button10.TabIndex = 9;
			this.button10.Tag = "0";
			this.button10.Text = "9";
			this.button10.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button9
			// 
			this.button9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button9.BackColor = System.Drawing.Color.Gray;
			this.button9.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button9.Location = new System.Drawing.Point(568, 3);
			this.button9.Name = "button9";
			this.button9.Size = new System.Drawing.Size(62, 65);
			this.button9.TabIndex = 8;
			this.button9.Tag = "0";
			this.button9.Text = "8";
			this.button9.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button8
			// 
			this.button8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button8.BackColor = System.Drawing.Color.Gray;
			this.button8.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button8.Location = new System.Drawing.Point(500, 3);
			this.button8.Name = "button8";
			this.button8.Size = new System.Drawing.Size(62, 65);
			this.button8.TabIndex = 7;
			this.button8.Tag = "0";
			this.button8.Text = "7";
			this.button8.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button7
			// 
			this.button7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button7.BackColor = System.Drawing.Color.Gray;
			this.button7.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button7.Location = new System.Drawing.Point(432, 3);
			this.button7.Name = "button7";
			this.button7.Size = new System.Drawing.Size(62, 65);
			this.button7.TabIndex = 6;
			this.button7.Tag = "0";
			this.button7.Text = "6";
			this.button7.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button6
			// 
			this.button6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button6.BackColor = System.Drawing.Color.Gray;
			this.button6.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button6.Location = new System.Drawing.Point(364, 2);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(62, 65);
			this.button6.TabIndex = 5;
			this.button6.Tag = "0";
			this.button6.Text = "5";
			this.button6.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button5
			// 
			this.button5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button5.BackColor = System.Drawing.Color.Gray;
			this.button5.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button5.Location = new System.Drawing.Point(296, 2);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(62, 65);
			this.button5.TabIndex = 4;
			this.button5.Tag = "0";
			this.button5.Text = "4";
			this.button5.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button4
			// 
			this.button4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button4.BackColor = System.Drawing.Color.Gray;
			this.button4.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button4.Location = new System.Drawing.Point(92, 2);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(62, 65);
			this.button4.TabIndex = 3;
			this.button4.Tag = "1";
			this.button4.Text = "1";
			this.button4.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button3
			// 
			this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button3.BackColor = System.Drawing.Color.Gray;
			this.button3.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button3.Location = new System.Drawing.Point(160, 2);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(62, 65);
			this.button3.TabIndex = 2;
			this.button3.Tag = "2";
			this.button3.Text = "2";
			this.button3.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button2.BackColor = System.Drawing.Color.Gray;
			this.button2.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button2.Location = new System.Drawing.Point(228, 3);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(62, 65);
			this.button2.TabIndex = 1;
			this.button2.Tag = "3";
			this.button2.Text = "3";
			this.button2.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// button_num0
			// 
			this.button_num0.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.button_num0.BackColor = System.Drawing.Color.Gray;
			this.button_num0.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.button_num0.Location = new System.Drawing.Point(24, 2);
			this.button_num0.Name = "button_num0";
			this.button_num0.Size = new System.Drawing.Size(62, 65);
			this.button_num0.TabIndex = 0;
			this.button_num0.Tag = "0";
			this.button_num0.Text = "0";
			this.button_num0.Click += new System.EventHandler(this.button_num0_Click);
			// 
			// timerClose
			// 
			this.timerClose.Interval = 10000;
			this.timerClose.Tick += new System.EventHandler(this.timerClose_Tick);
			// 
			// buttonBadge
			// 
			this.buttonBadge.BackColor = System.Drawing.Color.Gray;
			this.buttonBadge.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
			this.buttonBadge.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.buttonBadge.Location = new System.Drawing.Point(136, 67);
			this.buttonBadge.Name = "buttonBadge";
			this.buttonBadge.Size = new System.Drawing.Size(197, 51);
			this.buttonBadge.TabIndex = 4;
			this.buttonBadge.Text = "Badge";
			this.buttonBadge.Click += new System.EventHandler(this.buttonBadge_Click);
			// 
			// buttonPass
			// 
			this.buttonPass.BackColor = System.Drawing.Color.Gray;
			this.buttonPass.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
			this.buttonPass.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.buttonPass.Location = new System.Drawing.Point(136, 144);
			this.buttonPass.Name = "buttonPass";
			this.buttonPass.Size = new System.Drawing.Size(197, 52);
			this.buttonPass.TabIndex = 5;
			this.buttonPass.Text = "Mot de passe";
			this.buttonPass.Click += new System.EventHandler(this.buttonPass_Click);
			// 
			// BadgeOublieForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(46)), ((System.Byte)(57)), ((System.Byte)(117)));
			this.ClientSize = new System.Drawing.Size(798, 455);
			this.Controls.Add(this.buttonPass);
			this.Controls.Add(this.buttonBadge);
			this.Controls.Add(this.panelNum);
			this.Controls.Add(this.buttonAnnuler);
			this.Controls.Add(this.buttonValider);
			this.Controls.Add(this.textBoxPass);
			this.Controls.Add(this.textBoxBadge);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BadgeOublieForm";
			this.Text = "Badge oublié";
			this.panelNum.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
