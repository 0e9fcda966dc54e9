/*
 * Shows counter messages as the Text of a WinForms control, or on QUAMERAConsole when no control
 * was given. Every visible output goes through display, which moves the update onto the control's
 * thread when needed.
 */
using System.Windows.Forms;

namespace MIVENIX
{
    public class CompteurQUAMERADisplayOnControl : CompteurQUAMERADisplayInterface
    {
        Control _displayControl = null;
        string _name = "Compteur";
        #region construction
        public CompteurQUAMERADisplayOnControl(string name, Control displayControl)
        {
            _displayControl = displayControl;
            _name = name;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Returns a fixed label whatever the name or target control.
        /// </summary>
        public override string ToString()
        {

            return "QUAMERAConsole";
        }
        #endregion

        #region implements CompteurQUAMERADisplayInterface

        /// <summary>
        /// With name "Compteur" and value 5 this shows "Compteur : 5", and it always reports
        /// success.
        /// </summary>
        public bool displayCount(int value)
        {
            display(_name + " : " + value.ToString());
            return true;
        }

        /// <summary>
        /// Off the UI thread, Invoke blocks until the control's thread has set Text; on the UI
        /// thread the delegate runs directly.
        /// </summary>
        void display(string msg)
        {
            if (_displayControl == null)
            {
               
                QUAMERA.QUAMERAConsole.WriteLine(msg);
            }
            else
            {

                MethodInvoker m = delegate
                {
                    _displayControl.Text = msg;
                };

                if (_displayControl.InvokeRequired)
                {
                    _displayControl.Invoke(m);

                }
                else
                {
                    m.Invoke();
                }

                
            }


            
        }

        public bool start()
        {
            display(_name + " démarré");
            return true;
        }

        public void stop()
        {
            
        }

        public bool test()
        {
            return true;
        }


        #endregion
    }
}
