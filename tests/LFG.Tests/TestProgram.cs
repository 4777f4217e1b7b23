using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Live_for_G15.Controller;
using Live_for_G15.Model;
using Mtn.LgLcdFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Live_for_G15.Tests
{
    /// <summary>
    /// Builds the objects that LFG.cs builds and runs LFG's main loop one cycle at a time.
    /// </summary>
    internal class TestProgram : IDisposable
    {
        private static readonly Type lfgType = typeof(LFGBean).Assembly.GetType("Live_for_G15.LFG");
        private readonly object lfg = FormatterServices.GetUninitializedObject(lfgType);

        public readonly LFGBean bean = new LFGBean();
        public readonly LFGLcdOutput output;
        public readonly LFGInSimHandler handler;

        public TestProgram()
        {
            output = new LFGLcdOutput(bean);
            handler = new LFGInSimHandler(new LFGConfiguration(), bean);
            output.initializeAllScreens(bean);
            setStatic("bean", bean);
            setStatic("myController", output);
            setStatic("handler", handler);
        }

        private static void setStatic(string name, object value)
        {
            lfgType.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>one cycle of LFG's main loop</summary>
        public void step()
        {
            foreach (string name in new[] { "handleResetRequest", "handleConnectDisconnectRequest", "updateConnectionStatus", "checkModeChange" })
            {
                lfgType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lfg, null);
            }
            output.refreshActiveScreen();
        }

        /// <summary>
        /// runs the loop until the condition holds, five seconds at most, then once more, since
        /// the game's messages may have come in while a page was drawn
        /// </summary>
        public void until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                step();
                Thread.Sleep(20);
            }
            Assert.True(condition());
            step();
        }

        /// <summary>a soft button pressed on the keyboard, as the LCD library raises it</summary>
        public void press(LcdButton button)
        {
            ((Delegate)typeof(LcdOutput).GetField("SoftButtonDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(output)).DynamicInvoke(button);
        }

        /// <summary>connects to the game with button 3 and waits for the first session type</summary>
        public void connect(Game game)
        {
            press(LcdButton.Next);
            until(() => bean.IsInSimConnected && bean.LastMode != null);
        }

        public static string text(object page, string field)
        {
            return element<LcdText>(page, field).Text;
        }

        public static T element<T>(object page, string field)
        {
            return (T)page.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        /// <summary>the frame that the program draws of a page, as the keyboard stand-in writes it</summary>
        public Bitmap frame(LcdManager page)
        {
            output.ActiveScreen = page;
            output.updateAndDraw();
            return readFrame("lcd.png");
        }

        public static Bitmap readFrame(string path)
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
            {
                return new Bitmap(stream);
            }
        }

        public static bool sameFrame(Bitmap a, Bitmap b)
        {
            if (a.Size != b.Size)
            {
                return false;
            }
            for (int x = 0; x < a.Width; x++)
            {
                for (int y = 0; y < a.Height; y++)
                {
                    if (a.GetPixel(x, y).ToArgb() != b.GetPixel(x, y).ToArgb())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Dispose()
        {
            if (bean.IsInSimConnected)
            {
                handler.requestConnectDisconnect();
            }
        }
    }
}
