using System.Windows.Forms;

namespace SuperFlatUI
{
    /// <summary>
    /// The flat button of the Transport bar; the designer sets its look.
    /// </summary>
    public class SmallButton : Button
    {
    }
}
