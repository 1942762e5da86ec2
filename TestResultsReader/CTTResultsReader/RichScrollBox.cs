/*
 * After each text change, scrolls this rich text box to the bottom, unless its last character lies
 * a line or more below the visible area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CTTResultsReader
{
    public class RichScrollBox : RichTextBox
    {
        private const int WM_VSCROLL = 277;
        readonly IntPtr SB_BOTTOM = new IntPtr(7);

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Get the position of the last character
            Point CurrentPosition = GetPositionFromCharIndex(TextLength - 1);

            // compute length beyond client area
            int Offset = CurrentPosition.Y - this.ClientSize.Height;

            // With a 300-pixel client area and a 16-pixel font, a last character at Y 310 gives 10
            // and scrolls; at Y 500 it gives 200 and stays.
            if (Offset < FontHeight)
            {
                Message Msg = Message.Create(Handle, WM_VSCROLL, SB_BOTTOM, IntPtr.Zero);
                DefWndProc(ref Msg);
            }
        }
    }
}
