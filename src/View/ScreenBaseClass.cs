/*
 * Abstract LcdManager subclass requiring every concrete screen to implement refresh from an
 * LFGBean.
 */
using Mtn.LgLcdFramework;

using Live_for_G15.Model;
using log4net;

namespace Live_for_G15.View
{
	abstract class ScreenBaseClass : LcdManager
	{
		public abstract void refresh(LFGBean aBean);
	}
}
