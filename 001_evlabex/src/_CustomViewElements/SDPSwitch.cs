/*
 * Xamarin Switch that carries a caller-supplied integer Index, 0 by default, as a public field.
 */
using System;
using Xamarin.Forms;

namespace evlabex._CustomViewElements
{
    public class SDPSwitch : Switch
    {
        public int Index;

        public SDPSwitch(int index = 0)
        {
            Index = index;
        }
    } // SDPSwitch

} // namespace evlabex._CustomViewElements
