/*
 * Holds Win32 message, list-view, key and command values for sending input to other windows, plus
 * a few control ids and class names that vary by Windows release. The constructor reads
 * Environment.OSVersion once. For NT 5.x with a nonzero minor version it calls the XP setter, and
 * for NT 6.x the Vista setter; each setter overwrites the version flags and the per-release
 * fields. Every other platform or version keeps the field initializers. Callers read the public
 * fields after construction and can call either setter later to switch profiles.
 */
using System;
using System.Collections.Generic;

namespace TeltaTro
{
    public class OsControl
    {
        /// <summary>
        /// Defaults to false while bOsIsXp defaults to true, so an instance built on a version that
        /// neither setter handles reports itself as XP.
        /// </summary>
        public bool bOsIsVista;
        public bool bOsIsXp = true;

        /// <summary>
        /// Never assigned anywhere here, so it stays 0.
        /// </summary>
        public int BN_CLICKED;
        public int WM_SYSCOMMAND  = 274;
        public int WM_COMMAND = 273;
        public int WM_LBUTTONDOWN = 513;
        public int WM_LBUTTONUP = 514;
        public int WM_KEYDOWN = 256;
        public int WM_KEYUP = 257;
        public int WM_SETFOCUS = 7;
        public int WM_SETTEXT = 12;
        public int WM_GETTEXT = 13;

        public int LVM_FIRST = 0x1000;      // List messages
        /// <summary>
        /// Written as literal offsets from 0x1000 rather than from LVM_FIRST, so changing LVM_FIRST
        /// leaves these three values unchanged.
        /// </summary>
        public int LVM_GETITEM = (0x1000 + 5);
        public int LVM_SETITEM = (0x1000 + 6);
        public int LVM_INSERTITEM = (0x1000 + 7);

        public int LVIF_TEXT = 0x0001;
        public int LVIF_IMAGE = 0x0002;

        public int VK_RETURN = 0x0D;
        public int VK_UP = 38;
        public int VK_RIGHT = 39;
        public int VK_DOWN = 40;
        public int VK_HOME = 36;
        public int MK_LBUTTON = 0x0001;


        public int SC_CLOSE = 0xF060;
        public int CB_ADDSTRING = 0x0143;
        public int CB_SELECTSTRING = 0x014D;
        public int LSFW_LOCK = 1;
        public int LSFW_UNLOCK = 2;
        public int SW_RESTORE = 9;


        public string COMBO_BOX_CLASS = "ComboBoxEx32";
        public string BUTTON_CLASS = "Button";

        public int BUTTON_CANCEL = 2;
        public int BUTTON_CLOSE = 2;

        /// <summary>
        /// The only per-release value that differs between the two setters: 4424 here and in
        /// SetOsControlForXp, 4427 in SetOsControlForVista.
        /// </summary>
        public int FILE_DOWNLOAD_SAVE_BUTTON = 4424;
        public int SAVE_AS_SAVE_BUTTON = 1;



        /// <summary>
        /// Instance fields are not const, so each new instance repeats the version check and starts
        /// from the initializers.
        /// </summary>
        public OsControl()
        {
            OperatingSystem osInfo = System.Environment.OSVersion;

            switch (osInfo.Platform)
            {
                default:
                    // shouldn't happen
                    break;

                case System.PlatformID.Win32NT:
                // Windows NT != NT4.0 ( NT 4.0 is 4.0 NOT 5.0 )
                switch (osInfo.Version.Major)
                {
                    // VERSION 3.51 or 4.0, shouldn't happen
                    default:
                        break;
                    // Major versions 3 and 4, and any major version other than 5 or 6, call no
                    // setter and keep the initializers.
                    case 3:
                    case 4:
                        break;

                    // version 5.0 includes Win2K and WinXP
                    case 5:
                        switch (osInfo.Version.Minor)
                        {
                            // Version 5.0 calls no setter, but the initializers already equal the
                            // XP profile, so bOsIsXp stays true.
                            case 0:
                                break;
                            default:
                                SetOsControlForXp();
                                break;
                        }
                        break;

                    // VERSION 6.0 is Vista
                    case 6:
                        // Only the major number is checked, so any 6.x version, for example 6.1,
                        // gets the Vista profile.
                        SetOsControlForVista();
                        break;
                }
                break;

                // No case in this branch calls a setter, so every Win32Windows version keeps the
                // XP initializers.
                case System.PlatformID.Win32Windows:
                // Windows 95 includes Win95 and Win95OSR2
                // Windows 98 includes Win98
                // Windows ME includes WinME
                switch (osInfo.Version.Minor)
                {
                    case 0:
                        // Windows 95, shouldn't happen
                        break;

                    case 10:
                        // Windows 98
                        break;

                    case 90:
                        // Windows ME
                        break;
                }
                break;
            }
        }

        /// <summary>
        /// Reassigns every per-release field, so it restores the XP values even after
        /// SetOsControlForVista has run.
        /// </summary>
        public void SetOsControlForXp()
        {
            bOsIsXp = true;
            bOsIsVista = false;

            COMBO_BOX_CLASS = "ComboBoxEx32";
            BUTTON_CLASS = "Button";

            BUTTON_CANCEL = 2;
            BUTTON_CLOSE = 2;

            FILE_DOWNLOAD_SAVE_BUTTON = 4424;
            SAVE_AS_SAVE_BUTTON = 1;
        }


        /// <summary>
        /// Differs from SetOsControlForXp only in the two flags and FILE_DOWNLOAD_SAVE_BUTTON.
        /// </summary>
        public void SetOsControlForVista()
        {
            bOsIsXp = false;
            bOsIsVista = true;

            COMBO_BOX_CLASS = "ComboBoxEx32";
            BUTTON_CLASS = "Button";
          
            BUTTON_CANCEL = 2;
            BUTTON_CLOSE = 2;

            FILE_DOWNLOAD_SAVE_BUTTON = 4427;
            SAVE_AS_SAVE_BUTTON = 1;
        }
    }
}
