using System.Drawing;
using Mtn.LgLcdFramework;
using Live_for_G15.Model;

namespace Live_for_G15.View
{
    /// <summary>
    /// The page shown at start: the logo. The art is missing; logo.png, a blank 160x43
    /// placeholder shipped inside the program, stands in for it.
    /// </summary>
    class ScreenLogoLCDManager : ScreenBaseClass
    {
        private LcdBitmap logo = new LcdBitmap();

        public void initialize()
        {
            this.Clear();
            logo.Initialise();
            logo.Bitmap = new Bitmap(typeof(ScreenLogoLCDManager).Assembly.GetManifestResourceStream("Live_for_G15.View.logo.png"));
            logo.Origin = new Point(0, 0);
            logo.Size = logo.Bitmap.Size;
            logo.Transparent = false;
            this.Add(logo);
        }

        public override void refresh(LFGBean aBean)
        {
        }
    }
}
