/*
 * Displays a count in a large red label on a borderless white form for callers of
 * CompteurQUAMERADisplayInterface: start shows it and brings it to the front, displayCount updates
 * the number and font size, and stop hides it. Text and font changes from other threads go through
 * Invoke on the label's thread.
 */
using System.Windows.Forms;
using MIVENIX;

namespace TouchPanel
{
    public partial class CompteurForm : Form, CompteurQUAMERADisplayInterface
    {
        public static CompteurForm compteurForm;
        public CompteurForm()
        {
            InitializeComponent();
        }

        delegate void SetTextDelegate(Control sender, string text);
        
        private void displayTextSynch(Control sender, string text)
        {
            if (sender.InvokeRequired) 
            { 
                sender.Invoke(new SetTextDelegate(displayTextSynch), new object[] { sender, text }); 
            } 
            else 
            {
                sender.Text = text; 
            }
        }

        delegate void SetFontSizeDelegate(int size);
        /// <summary>
        /// When called off the UI thread, this re-enters itself through Invoke, then builds a new
        /// font with the same name and style.
        /// </summary>
        private void setLabelCountFontAsynch(int size)
        {
            if (labelCount.InvokeRequired)
            {
                labelCount.Invoke(new SetFontSizeDelegate(setLabelCountFontAsynch), new object[] { size });
            }
            else
            {
                labelCount.Font = new System.Drawing.Font(labelCount.Font.Name, size, labelCount.Font.Style);
            }
        }
        #region CompteurQUAMERADisplayInterface Members

        public bool displayCount(int value)
        {
            displayTextSynch(labelCount, value.ToString());
            // Values up to 999 get a 250 pt font and larger ones 200 pt; comparing against 220
            // rebuilds the font only when the size class changes, e.g. 1000 while at 250 pt
            // switches to 200.
            if ((value <= 999) && (labelCount.Font.Size < 220))
                setLabelCountFontAsynch(250);
            else if ((value > 999) && (labelCount.Font.Size > 220))
                setLabelCountFontAsynch(200);

            return true;
        }

        public bool start()
        {
            Show();
            this.BringToFront();
            return true;
        }

        public void stop()
        {
            this.Hide();
        }

        public bool test()
        {
            labelCount.Text = "9988";
            return true;
        }
        #endregion

        /// <summary>
        /// Key events go to the main client form through its static mainForm field, which must not
        /// be null here.
        /// </summary>
        private void CompteurForm_KeyDown(object sender, KeyEventArgs e)
        {
            TouchPanelClientForm.mainForm.TouchPanelClientForm_KeyDown(sender, e);
        }

        private void CompteurForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            TouchPanelClientForm.mainForm.TouchPanelClientForm_KeyPress(sender, e);
        }
    }
}
