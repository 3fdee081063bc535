/*
 * Copies an embedded icon resource into the user's Pictures folder, writes a desktop internet
 * shortcut to a fixed URL that uses that icon, and then sends change notifications so the desktop
 * shows it. Main runs these steps in order inside one try block and sets progState before each
 * step. The single catch reads progState to pick the matching entry from errTexts and, for some
 * steps, the path involved, so the error dialog names the step that failed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace MaxNetLink
{
    class Program
    {
        // Flag: Debug-Modus aktiv (also Ausgabe detaillierter Debug-Informationen vom Programm)?
        static bool dbg = false;

        [DllImport("User32.dll")]
        public static extern int SendMessageTimeout(
             IntPtr hWnd,
             uint uMsg,
             uint wParam,
             string lParam,
             uint fuFlags,
             uint uTimeout,
             IntPtr lpdwResult);

        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Each value doubles as an index into errTexts in Main, so the enum order must match that
        /// array. GET_CMD_LINE shares 0 with FIRST_ONE, and LAST_PLUS_ONE (6) selects the final,
        /// general message.
        /// </summary>
        enum ProgState
        {
            FIRST_ONE = 0, GET_CMD_LINE = 0, PICDIR_READ, ICON_EXTRACT, ICON_WRITE, URL_WRITE, NOTIFY, LAST_PLUS_ONE
        }


        const string maxnetUrlName = "MAX.NET.url";
        const string maxnetUrl = "https://portal.example/";
        const string icoName = "Square44x44Logo.targetsize-256.ico";
        const string progIdent = "Webverknüpfung MAX.NET";
        const string progName = "Installation Webverknüpfung MAX.NET";


        static void Main(string[] args)
        {
            // Fehlermeldungen zur Ausgabe, falls ein Fehler auftritt
            string[] errTexts =
            {
                "Kommandozeile konnte nicht ermittelt werden; kann Icon nicht extrahieren.",
                "Verzeichnis für Bilder konnte nicht ermittelt werden.",
                "Icon konnte nicht aus {0} extrahiert werden.",
                "Icon {0} konnte nicht angelegt werden.",
                "Desktop-URL-Shortcut {0} konnte nicht angelegt werden.",
                "Desktop-Refresh konnte nicht ausgelöst werden.",
                "Allgemeiner Fehler; keine Details..."
            };

            // Starts at 0, so an exception before the first step is reported with the command-line
            // message.
            ProgState progState = ProgState.FIRST_ONE;

            string strIcoName = string.Empty;
            string strUrlName = string.Empty;

            // Kept outside the try so the catch can put the program path into the extraction
            // error.
            string[] cmdLineArgs = null;

            try
            {
                string resIdent = "MaxNetLink.Properties.";

                // Die Kommandozeile holen...
                cmdLineArgs = Environment.GetCommandLineArgs();

                // Erstes Argument (Nummer 0) in der Kommandozeile enthält nur den Programmpfad...
                if (cmdLineArgs != null && string.IsNullOrEmpty(cmdLineArgs[0]) == false)
                {

                    progState = ProgState.ICON_EXTRACT;      // Hier wird das Icon aus den Ressourcen gelesen...

                    // The resource name is the namespace prefix plus icoName. The whole stream is
                    // read into memory and written out unchanged.
                    using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resIdent + icoName))
                    {
                        byte[] iconData = new byte[iconStream.Length];
                        iconStream.Read(iconData, 0, iconData.Length);

                        progState = ProgState.PICDIR_READ;      // Hier wird das Verzeichnis für Bilder ermittelt...
                        // The icon is saved as MAX.NET.ico rather than under icoName, so every run
                        // overwrites the same file.
                        strIcoName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "MAX.NET.ico");

                        progState = ProgState.ICON_WRITE;      // Hier wird das Icon geschrieben...

                        File.WriteAllBytes(strIcoName, iconData);

                    }    // Tatsächlich werden die Ressourcen hier geschlossen...

                    progState = ProgState.URL_WRITE;      // Hier wird der Desktop-URL-Shortcut geschrieben...


                    strUrlName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), maxnetUrlName);

                    // A failed delete does not stop installation, because the StreamWriter below
                    // creates or overwrites the file anyway.
                    try
                    {
                        File.Delete(strUrlName);
                    }
                    catch (Exception exc)
                    {
                        if (dbg)
                        {
                            MessageBox.Show("Löschen des Desktop-URL-Links fehlgeschlagen; " + exc.Message, progName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }

                    // IconFile holds the absolute path of the icon written above, and IconIndex=0
                    // selects the first image in that file.
                    using (StreamWriter writer = new StreamWriter(strUrlName))
                    {
                        writer.WriteLine("[InternetShortcut]");
                        writer.WriteLine("URL=" + maxnetUrl);
                        writer.WriteLine("IconIndex=0");
                        writer.WriteLine("IconFile=" + strIcoName);
                        writer.Close();
                    }


                    // https://stackoverflow.com/questions/7791444/change-icon-after-file-has-been-created
                    // https://stackoverflow.com/questions/27274338/how-can-i-refresh-the-desktop-non-recursively-in-c/27283318#27283318
                    progState = ProgState.NOTIFY;      // Hier wird der Desktop-Refresh ausgelöst...

                    // The return values of both notification calls are ignored, so a refused or
                    // timed-out broadcast raises nothing. Only an exception from the call itself
                    // reaches the NOTIFY message.
                    SendMessageTimeout(new IntPtr(0xFFFF), 0x1A, 0, "Environment", 0x2 | 0x8 | 0x20, 500, IntPtr.Zero);

                    SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);

                    // Shown only after every step has finished without an exception.
                    MessageBox.Show("...Verknüpfung auf dem Desktop installiert.", progName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                }

            }
            catch (Exception exc)
            {
                // For example, a failure while writing the shortcut leaves progState at URL_WRITE
                // (4), so errTexts[4] is formatted with strUrlName.
                int idx = (int)progState;
                string errInfo = string.Empty;

                // Steps not listed leave errInfo empty, and their messages contain no placeholder.
                switch (progState)
                {
                    case ProgState.ICON_EXTRACT:
                        {
                            errInfo = cmdLineArgs[0];
                        }
                        break;
                    case ProgState.ICON_WRITE:
                        {
                            errInfo = strIcoName;
                        }
                        break;
                    case ProgState.URL_WRITE:
                        {
                            errInfo = strUrlName;
                        }
                        break;
                }

                // Keeps the array index in range. Values 0 to 5 map to their own text, and
                // anything else maps to index 6, the general message.
                if (idx < (int)ProgState.FIRST_ONE || idx >= (int)ProgState.LAST_PLUS_ONE)
                {
                    idx = (int)ProgState.LAST_PLUS_ONE;     // Das ist der letzte Index.
                }

                // The step text comes first, and the exception's own message is appended after it.
                MessageBox.Show(string.Format(errTexts[idx], errInfo) + " " + exc.Message, progName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

    }   // class Program


}  // namespace MaxNetLink
