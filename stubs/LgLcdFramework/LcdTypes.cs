// Part of a small replacement of the LCD library Mtn.LgLcdFramework, written from the program's calls (stubs/).
using System;

namespace Mtn.LgLcdFramework
{
    #region Delegates

    /// <summary>
    /// Handles a soft button being pressed.
    /// </summary>
    public delegate void SoftButtonDownEventHandler(LcdButton buttons);

    /// <summary>
    /// Handles a soft button being released.
    /// </summary>
    public delegate void SoftButtonUpEventHandler(LcdButton buttons);

    /// <summary>
    /// Handles a request to configure the application.
    /// </summary>
    public delegate void ConfigureEventHandler();

    #endregion

    #region Enums

    /// <summary>
    /// The keyboard's soft buttons 1 to 4 are the bits 1, 2, 4 and 8. Button 2 has no name and
    /// arrives as (LcdButton)2.
    /// </summary>
    [Flags]
    public enum LcdButton
    {
        /// <summary>Soft button 1.</summary>
        Configure = 1,
        /// <summary>Soft button 3.</summary>
        Next = 4,
        /// <summary>Soft button 4.</summary>
        Menu = 8
    }

    /// <summary>
    /// Priority of the application's pages on the LCD.
    /// </summary>
    public enum LcdPriority
    {
        /// <summary>Shown when no other application wants the LCD.</summary>
        Background
    }

    #endregion
}
