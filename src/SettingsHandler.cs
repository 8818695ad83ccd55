using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Dalvavo {
    /// <summary>
    /// Global switches read by UDPHandler before every send.
    /// </summary>
    public static class SettingsHandler {

        #region members

        // switch 'on' and 'off' encryption
        public static Boolean useEncryption = false;
        // password for the encrytion (same as TFTP password)
        public static String encryptionPw = String.Empty;

        #endregion

    }
}
