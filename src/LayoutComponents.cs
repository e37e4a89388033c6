/*
 * Declares the button looks and icon set used by shared painting code.
 */

namespace BELDERIA
{
    enum ButtonStyle { Filled, Tonal, Plain, Outline }

    internal enum Symbol { None, Servers, Monitor, Shield, Check, Pulse }
}
