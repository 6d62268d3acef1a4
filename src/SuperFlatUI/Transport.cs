/*
 * A user control whose start/stop button toggles its label between Play and Stop when clicked; the
 * button's text is the only record of that state.
 */
using System;
using System.Windows.Forms;

namespace SuperFlatUI
{
    public partial class Transport : UserControl
    {
        public Transport()
        {
            InitializeComponent();
        }

        private void buttonStartStop_Click(object sender, EventArgs e)
        {
            IsButtonPlayMode = !IsButtonPlayMode;
        }

        public bool IsButtonPlayMode
        {
            // The state is read back from the label, so any other code that sets the button text
            // also changes this value.
            get { return buttonStartStop.Text == "Stop"; }
            set { buttonStartStop.Text = value ? "Stop" : "Play"; }
        }

        private void dateTimeFrom_ValueChanged(object sender, EventArgs e)
        {

        }

        private void Transport_Load(object sender, EventArgs e)
        {

        }

        private void buttonBack_Click(object sender, EventArgs e)
        {

        }
    }
}
