using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sysatro.Dorvoza
{
    /// <summary>
    /// A class that provides static methods regarding the state of keyboard keys.
    /// </summary> 
    public abstract class Keyboard
    {
        /// <summary>
        /// Gets the input state of a keyboard key.
        /// </summary> 
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern short GetKeyState(int keyCode);
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern short GetAsyncKeyState(int keyCode);

        /// <summary>
        /// Defines the possible values of a key state.
        /// </summary>
        [Flags]
        private enum KeyStates
        {
            None = 0,
            Down = 1,
            Toggled = 2
        }

        /// <summary>
        /// A wrapper around WINAPI functions GetKeyState and GetAsyncKeyState.
        /// </summary>
        /// <param name="key">The specified virtual key code of the desired key.</param>
        /// <param name="async">If true the asynchronous key state is read; 
        /// otherwise the synchronous state is read.</param>
        /// <returns>A KeyStates value that represents the actual key state.</returns>
        private static KeyStates GetKeyState(Keys key, bool async = true)
        {
            KeyStates state = KeyStates.None;

            short retVal;
            if (async)
            {
                retVal = GetAsyncKeyState((int)key);
            }
            else
            {
                retVal = GetKeyState((int)key);
            }

            //If the high-order bit is 1, the key is down
            //otherwise, it is up.
            if ((retVal & 0x8000) == 0x8000)
                        state |= KeyStates.Down;

            //If the low-order bit is 1, the key is toggled.
            if ((retVal & 1) == 1)
                state |= KeyStates.Toggled;

            return state;
        }

        /// <summary>
        /// Determines whether the specified key is up or down.
        /// </summary>
        /// <param name="key">The specified virtual key code of the desired key.</param>
        /// <returns>true if the key is down otherwise, false.</returns>
        public static bool IsKeyDown(Keys key)
        {
            return KeyStates.Down == (GetKeyState(key) & KeyStates.Down);
        }

        /// <summary>
        /// Determines whether the specified key is toggled.
        /// </summary>
        /// <param name="key">The specified virtual key code of the desired key.</param>
        /// <returns>true if the key is toggled otherwise, false.</returns>
        public static bool IsKeyToggled(Keys key)
        {
            return KeyStates.Toggled == (GetKeyState(key, false) & KeyStates.Toggled);
        }
    }
}
