// A stand-in for the Logitech G15 keyboard and its 160x43 monochrome LCD, not a driver. It talks
// to no hardware: each drawn frame is written to lcd.png in the working directory, and the soft
// buttons are pressed by typing 1, 2, 3 or 4 and Enter on standard input.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace Mtn.LgLcdFramework
{
    /// <summary>
    /// The one keyboard of the process: shows frames and raises soft button presses.
    /// </summary>
    internal static class Keyboard
    {
        private static readonly object sync = new object();
        private static readonly List<LcdOutput> outputs = new List<LcdOutput>();
        private static string imagePath;
        private static string tempPath;
        private static bool warned;

        /// <summary>
        /// Registers an output and starts the keyboard on the first call.
        /// </summary>
        internal static void Connect(LcdOutput output)
        {
            lock (sync)
            {
                if (!outputs.Contains(output))
                {
                    outputs.Add(output);
                }
                if (imagePath != null)
                {
                    return;
                }
                imagePath = Path.GetFullPath("lcd.png");
                tempPath = imagePath + ".tmp";
                Console.WriteLine("keyboard stand-in: the LCD is written to " + imagePath
                    + "; type 1, 2, 3 or 4 and Enter to press that soft button");
                Thread reader = new Thread(ReadButtons);
                reader.Name = "keyboard stand-in";
                reader.IsBackground = true;
                reader.Start();
            }
        }

        /// <summary>
        /// Writes the frame whole to lcd.png: a temporary file first, then renamed over it.
        /// </summary>
        internal static void Show(Bitmap frame)
        {
            lock (sync)
            {
                try
                {
                    frame.Save(tempPath, ImageFormat.Png);
                    if (File.Exists(imagePath))
                    {
                        File.Replace(tempPath, imagePath, null);
                    }
                    else
                    {
                        File.Move(tempPath, imagePath);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Runtime.InteropServices.ExternalException)
                {
                    if (!warned)
                    {
                        warned = true;
                        Console.Error.WriteLine("keyboard stand-in: cannot write " + imagePath + ": " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Presses a soft button for each line 1 to 4 read from standard input, until it ends.
        /// </summary>
        private static void ReadButtons()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                string key = line.Trim();
                if (key.Length != 1 || key[0] < '1' || key[0] > '4')
                {
                    continue;
                }
                LcdButton button = (LcdButton)(1 << (key[0] - '1'));
                LcdOutput[] targets;
                lock (sync)
                {
                    targets = outputs.ToArray();
                }
                foreach (LcdOutput output in targets)
                {
                    if (output.IsConnected)
                    {
                        output.PressSoftButton(button);
                    }
                }
            }
        }

        private static string ReadLine()
        {
            try
            {
                return Console.In.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
