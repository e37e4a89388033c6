/*
 * Declares the button looks and icon set used by shared painting code.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace BELDERIA
{
    enum ButtonStyle { Filled, Tonal, Plain, Outline }

    internal enum Symbol { None, Servers, Monitor, Shield, Check, Pulse }
}
