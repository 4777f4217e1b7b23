/*
 * Shows a startup message on the LCD. initialize places one bottom-aligned, non-wrapping text box.
 * After that, append adds to its text and write replaces it. refresh ignores the bean, so the text
 * changes only through append and write.
 */
using Mtn.LgLcdFramework;
using System.Drawing;
using Live_for_G15.Model;

namespace Live_for_G15.View
{
    class ScreenInitLCDManager : ScreenBaseClass
    {
        private LcdText initText = new LcdText();

        public void initialize()
        {
            initText.Initialise();
            initText.Origin = new Point(0,0);
            initText.Transparent = true;

            initText.TextFormat.FormatFlags = StringFormatFlags.NoWrap;
            initText.TextFormat.LineAlignment = System.Drawing.StringAlignment.Far;
            initText.Size = new Size(200, 42);
            initText.Text = "starting up Live for G15\n";
            initText.Font = new System.Drawing.Font("7px4bus", 5.0f);
            this.Add(initText);
        }

        public override void refresh(LFGBean aBean)
        {

        }

        public void append(string text)
        {
            initText.Text += text;
        }

        public void write(string text)
        {
            initText.Text = text;
        }
    }
}
