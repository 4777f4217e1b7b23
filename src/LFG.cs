using System;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.InSim.Exceptions;
using Live_for_G15.Controller;
using log4net;
using Live_for_G15.Model;
using Mtn.LgLcdFramework;
using FullMotion.LiveForSpeed.InSim;

namespace Live_for_G15
{
/// <summary>Main class for this application
/// creates the controller, view and model
/// setup and process to app. this is the thread that will run continously
/// </summary>
	class LFG
	{
		// view
		private static LFGLcdOutput myController;
		// controller
		private static LFGInSimHandler handler;
		// configuration
		private static LFGConfiguration configuration;
		// model
		private static LFGBean bean;

		private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public LFG()
		{
			if (log.IsInfoEnabled)
			{
				log.Info("Application [LFG] Start");
			}
			bean = new LFGBean();
			myController = new LFGLcdOutput(bean);
			myController.appendInitMessage("reading config\n");
			configuration = new LFGConfiguration();
			myController.appendInitMessage("setting up insim\n");
			// hack to get a JIT into InSimHandler - otherwise it would confuse status reporting...
			new InSimHandler();
			handler = new LFGInSimHandler(configuration, bean);
			myController.appendInitMessage("insim handler initialized\n");	
			myController.initializeAllScreens(bean);
			myController.writeInitMessage("\n\n");
			myController.appendInitMessage("Live for G15 loaded\n");
			myController.appendInitMessage("press button 3 to start insim\n");
			myController.appendInitMessage("press button 4 to exit\n");
			myController.Priority=LcdPriority.Background;

			// Main loop.
			// Update function of Handler and bean class.
			while(true)
			{
				// hackish reset 20ms is too short
				Thread.Sleep(50);

				handleResetRequest();

				handleConnectDisconnectRequest();

				updateConnectionStatus();
				
				checkModeChange();
				
				// Update screens, controller takes care that only the visible screen gets updated.
				myController.refreshActiveScreen();
			}
		}

		private void handleConnectDisconnectRequest()
		{
			// Check if we should reconnect to InSim
			if (bean.RequestConnectDisconnect)
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Received connect/disconnect request.");
				}

				// Cleared before connecting so a failed attempt is not retried until the button is
				// pressed again.
				bean.RequestConnectDisconnect = false;
				try
				{
					handler.requestConnectDisconnect();
				}
				catch(InSimHandlerException.NoVersion)
				{
					myController.appendInitMessage("ERROR connecting to insim\n");
					myController.appendInitMessage("try again\n");
				}
				catch(InSimHandlerException.NoInitialState)
				{
					myController.appendInitMessage("ERROR connecting to insim\n");
					myController.appendInitMessage("try again\n");
				}
				catch(InSimHandlerException.ConnectionFailed)
				{
					myController.appendInitMessage("ERROR connecting to insim\n");
					myController.appendInitMessage("try again\n");
				}
				if (log.IsDebugEnabled)
				{
					log.Debug("Connect/Reconnect done.");
				}
			}
		}

		private void handleResetRequest()
		{
			// Check if we should reset some values
			if (bean.RequestReset)
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Received reset request.");
				}

				// perform only one reset at a time.
				bean.RequestReset = false;
				handler.reset();
				// Otherwise nearly immediately after selecting a menu item main screen is shown.
				// It's a hack, but it isn't expected that doing a full reset happens often, permormance not needed.
				myController.refreshAllScreens();
				if (log.IsDebugEnabled)
				{
					log.Debug("Reset done.");
				}
			}
		}

		private void updateConnectionStatus()
		{
			// if we are connected, update the handlers state
			if (handler.State.Equals(InSimHandler.HandlerState.Ready))
			{
				bean.IsInSimConnected=true;
				bean.CurrentLFSState=handler.CurrentLFSState;
			}
			else
			{
				// otherwise notify that we're not anymore
				if (bean.IsInSimConnected)
				{
					bean.IsInSimConnected = false;
				}
				bean.CurrentLFSState=null;
			}
			// and calculate the mode
			calculateCurrentMode();
		}
		
		// this one gets called in every loop cycle to update the current mode
		private void calculateCurrentMode()
		{
			if(handler.State.Equals(InSimHandler.HandlerState.Ready))
			{
				if(handler.CurrentLFSState.RaceState==RaceState.Qualifying)
				{
					if(!(bean.Mode is Quali))
					{
						bean.Mode = new Quali();
					}
				} 
				else if(handler.CurrentLFSState.RaceState==RaceState.None)
				{
					if(!(bean.Mode is NoRace))
					{
						bean.Mode = new NoRace();
					}
				}
				else if(handler.CurrentLFSState.RaceLaps.Type==LapInfoType.Unlimited)
				{
					if(!(bean.Mode is Practice))
					{
						bean.Mode = new Practice();
					}
				} 											
				else
				{
					if(!(bean.Mode is Race))
					{
						bean.Mode = new Race();
					}
				}
			} 
			else
			{
				// When not connected a new NoRace is made every cycle; checkModeChange only reacts
				// while connected.
				bean.Mode = new NoRace();
			}
		}

		// this gets executed in every loop cycle to check if the mode has changed
		private void checkModeChange()
		{
			// since we don't switch instantly between disconnect/connect (that makes bad trouble...) we wait a little bit
			if(bean.IsInSimConnected && (bean.LastMode == null || !bean.LastMode.ToString().Equals(bean.Mode.ToString())))
			{
				Thread.Sleep(300);
				handler.reset();
				myController.initializeAllScreens(bean);
				myController.choseActiveScreen();
				bean.LastMode=bean.Mode;
				if(bean.Mode is NoRace)
				{
					handler.StopOutGauge();
				} 
				else 
				{
					// Starts OutGauge with 5 as the interval argument in every mode except NoRace.
					handler.StartOutGauge(5);
				}
			} else if(!bean.IsInSimConnected && bean.LastMode!=null) 
			{
				// On disconnect the bean is reset, which is expected to clear LastMode so this
				// runs once.
				bean.reset();
				myController.choseActiveScreen();
			}
		}

		// Entry point for application
		static void Main(string[] args)
		{
			try
			{
				new LFG();
			}
			catch(Exception ex)
			{
				log.Fatal("Fatal exception caught.", ex);
				// Fields may still be null if the failure came early in the constructor.
				log.Fatal("Content of bean:" + bean);
				log.Fatal("Content of handler:" + handler);
				log.Fatal("Content of controller:" + myController);
			}
		}
	}
}
