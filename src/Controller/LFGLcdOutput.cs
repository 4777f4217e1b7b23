/*
 * Drives a small LCD display by registering six screen managers with the LcdOutput base class and
 * choosing which one is active. Which screens can be shown depends on the runtime type of the
 * shared bean's Mode: NoRace, Race, Quali or Practice each map to an ordered list of screens.
 * Soft-button presses cycle through the current mode's list, set the bean's connect/disconnect
 * request, or shut the process down. The remaining methods write start-up messages to the init
 * screen, initialise or refresh screens from the bean, and then update and draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Live_for_G15.Model;
using Live_for_G15.View;
using log4net;
using Mtn.LgLcdFramework;

namespace Live_for_G15.Controller
{
    class LFGLcdOutput : LcdOutput
    {
        /// <summary>
        /// The logger is named after the type found through reflection on the running method.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These keys register each screen with AddScreen and fetch it back later through the
        /// this[...] indexer.
        /// </summary>
        private static readonly string SCREEN_MAIN = "LFGMain";
        private static readonly string SCREEN_TIMES = "LFGTimes";
        private static readonly string SCREEN_LAPTIMES = "LFGLapTimes";
        private static readonly string SCREEN_INIT = "LFGInit";
        private static readonly string SCREEN_LOGO = "LFGLogo";
        private static readonly string SCREEN_GAUGE = "LFGGauge";
        private LFGBean bean;

        public ScreenMainLCDManager ScreenMain
        {
            get { return screenMain; }
        }

        public ScreenGaugeLCDManager ScreenGauge
        {
            get { return screenGauge; }
        }
        public ScreenLapTimesLCDManager ScreenLapTimes
        {
            get { return screenLapTimes; }
        }

        public ScreenInitLCDManager ScreenInit
        {
            get { return screenInit; }
        }

        public ScreenLogoLCDManager ScreenLogo
        {
            get { return screenLogo; }
        }

        public ScreenQualiTimesLCDManager ScreenTimes
        {
            get { return screenTimes; }
        }

        /// <summary>
        /// Maps a mode Type to a LinkedList&lt;LcdManager&gt; that sets the cycling order;
        /// choseActiveScreen shows the first entry of the list. A Mode type with no entry makes the
        /// lookup return null.
        /// </summary>
        private Hashtable hashScreenLists = new Hashtable();
        private ScreenMainLCDManager screenMain = new ScreenMainLCDManager();
        private ScreenGaugeLCDManager screenGauge = new ScreenGaugeLCDManager();
        private ScreenLapTimesLCDManager screenLapTimes = new ScreenLapTimesLCDManager();
        private ScreenInitLCDManager screenInit = new ScreenInitLCDManager();
        private ScreenLogoLCDManager screenLogo = new ScreenLogoLCDManager();
        private ScreenQualiTimesLCDManager screenTimes = new ScreenQualiTimesLCDManager();

        public LFGLcdOutput(LFGBean aBean)
        {
            bean = aBean;
            
            LcdApplicationName = "Live for G15";
            AddScreen(screenMain, SCREEN_MAIN);
            AddScreen(screenGauge, SCREEN_GAUGE);
            AddScreen(screenInit, SCREEN_INIT);
            AddScreen(screenLogo, SCREEN_LOGO);
            AddScreen(screenTimes, SCREEN_TIMES);
            AddScreen(screenLapTimes, SCREEN_LAPTIMES);
            
            // The logo screen is active from the start, before any mode list exists.
            Priority = LcdPriority.Background;
            ActiveScreen = this[SCREEN_LOGO];

            // setup screen display lists
            LinkedList<LcdManager> list = new LinkedList<LcdManager>();
            LinkedListNode<LcdManager> node;
            // node is reassigned inside each call, so every AddAfter appends after the node added
            // just before it; here the NoRace list becomes logo then init.
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenLogo));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenInit));
            // Hashtable.Add throws on a duplicate key, so each mode type can be registered only
            // once.
            hashScreenLists.Add(typeof (NoRace), list);

            list = new LinkedList<LcdManager>();
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenMain));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenGauge));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenLapTimes));
            hashScreenLists.Add(typeof (Race), list);


            list = new LinkedList<LcdManager>();
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenTimes));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenGauge));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenLapTimes));
            hashScreenLists.Add(typeof (Quali), list);

            list = new LinkedList<LcdManager>();
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenGauge));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenLapTimes));
            hashScreenLists.Add(typeof (Practice), list);

            SoftButtonDown += new SoftButtonDownEventHandler(myController_SoftButtonDown);
            SoftButtonUp += new SoftButtonUpEventHandler(myController_SoftButtonUp);
            Configure += new ConfigureEventHandler(myController_Configure);

            // The init and logo screens take no bean and are set up here; the other screens wait
            // for initializeAllScreens.
            Initialise();

            screenInit.initialize();

            screenLogo.initialize();
        }

        private void myController_Configure()
        {
        }

        private void myController_SoftButtonDown(LcdButton buttons)
        {
            try
            {
                if (buttons == LcdButton.Configure)
                {
                    // The list is chosen by the runtime type of bean.Mode, not by the declared
                    // type.
                    LinkedList<LcdManager> list = (LinkedList<LcdManager>) hashScreenLists[bean.Mode.GetType()];

                    // Find returns null when the active screen is missing from this mode's list,
                    // for example when the logo is still showing in Race mode; that case logs a
                    // warning and falls back to First. At the last node, Next is null, so the
                    // cycle wraps: in Race mode, lap times goes back to main.
                    LinkedListNode<LcdManager> node = list.Find(ActiveScreen);
                    if (node != null) node = node.Next; 
                    else log.Warn("Cannot find active screen in screen list:" + ActiveScreen + " in list for mode: " + bean.Mode);
                    if (node == null) node = list.First;
                    ActiveScreen = node.Value;
                }
                if (buttons == LcdButton.Next)
                {
                    // The button only sets the flag; acting on it is left to whatever reads
                    // bean.RequestConnectDisconnect.
                    bean.RequestConnectDisconnect = true;
                }
                if (buttons == LcdButton.Menu)
                {
                    // When connected, the button also requests a disconnect and resets the mode to
                    // NoRace before the goodbye text is written and drawn once.
                    if (bean.IsInSimConnected)
                    {
                        bean.RequestConnectDisconnect = true;
                        bean.Mode = new NoRace();
                    }
                    writeInitMessage("shutting down\nbye bye");
                    updateAndDraw();
                    if (IsConnected)
                    {
                        RemoveAllScreens();
                    }
                    // Environment.Exit ends the process with code 1, so no code after this line
                    // runs.
                    Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                // Exceptions from any button branch are logged at Fatal level and are not passed
                // on to the code that raised the event.
                log.Fatal("Caught unexpected exception: " + e, e);
            }
        }

        private void myController_SoftButtonUp(LcdButton buttons)
        {
        }

        public void appendInitMessage(String message)
        {
            ((ScreenInitLCDManager) this[SCREEN_INIT]).append(message);
        }

        public void writeInitMessage(String message)
        {
            ((ScreenInitLCDManager) this[SCREEN_INIT]).write(message);
        }

        public void updateAndDraw()
        {
            // The screens are updated with the current time and then drawn.
            this.Update(DateTime.Now);
            this.Draw();
        }

        public void refreshActiveScreen()
        {
            ((ScreenBaseClass) ActiveScreen).refresh(bean);
            updateAndDraw();
        }

        public void initializeAllScreens(LFGBean bean)
        {
            appendInitMessage("drawing main screen\n");
            screenMain.initialize(bean);

            appendInitMessage("drawing gauge screen\n");
            screenGauge.initialize(bean);

            appendInitMessage("drawing lap times screen\n");
            screenLapTimes.initialize(bean);

            appendInitMessage("drawing times screen\n");
            screenTimes.initialize(bean);

            // Blocks the calling thread for 300 ms after the last start-up message is appended.
            System.Threading.Thread.Sleep(300);
        }

        public void refreshAllScreens()
        {
            // Only these three screens are refreshed; the times screen is refreshed only through
            // refreshActiveScreen, while it is active.
            screenGauge.refresh(bean);
            screenMain.refresh(bean);
            screenLapTimes.refresh(bean);
        }

        public void reset()
        {
        }

        public void choseActiveScreen()
        {
            // Shows the first screen of the current mode's list. For example, Quali shows the
            // times screen and Practice shows the gauge screen.
            LinkedList<LcdManager> list = (LinkedList<LcdManager>) hashScreenLists[bean.Mode.GetType()];
            LinkedListNode<LcdManager> node = list.First;
            ActiveScreen = node.Value;
        }

        public override string ToString()
        {
            return String.Format("ActiveScreen={0}", ActiveScreen);
        }
    }
}
