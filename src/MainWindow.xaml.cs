/*
 * Sets the localization culture, then checks whether the USB driver whose INF contains the text
 * cdc_NTXPVista_7_8_10 is in the Windows driver store, and installs it if not. The constructor
 * runs pnputil /e and hands its output to ParsePnpUtilEnumerateResult, which splits it into
 * blank-line-separated blocks and captures each block's published INF name through the state
 * machine in GetDriverPropAndUpdateParsingState. Each name goes to FindInf, which reads that file
 * from %SystemRoot%\INF and searches its text. When no file matches, the INF shipped beside the
 * executable is installed with InfDefaultInstall. Failures end in a message box rather than
 * stopping the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using CoCheckApp.ViewModel;

using MahApps.Metro.Controls;

namespace CoCheckApp
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            //Initializes localization
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
            // The culture is fixed to en-GB rather than taken from the system settings.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = new System.Globalization.CultureInfo("en-GB");

            InitializeComponent();
            // View model cleanup runs as soon as the window starts closing.
            Closing += (s, e) => ViewModelLocator.Cleanup();

            // The whole check and install sits in this try, so a missing tool, a parse error or a
            // failed start ends in the message box below instead of an exception escaping window
            // construction.
            try
            {
                bool usbdriverinstalled = false;

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = "pnputil.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // /e makes pnputil enumerate third-party driver packages; standard output is
                // redirected so the listing can be read here with no console window.
                processStartInfo.Arguments = "/e";

                using (Process process = Process.Start(processStartInfo))
                using (StreamReader reader = process.StandardOutput)
                {
                    // ReadToEnd returns only once pnputil closes its output, so the complete
                    // listing is parsed.
                    string result = reader.ReadToEnd();

                    var driverStoreEntries = ParsePnpUtilEnumerateResult(result);
                    for (int i = 0; i < driverStoreEntries.Count; i++)
                    {
                        var driverStoreEntry = driverStoreEntries[i];
                        string outContentFromSystemRoot;
                        // The flag is set when any entry matches; the loop still continues through
                        // all entries, logging each one.
                        bool result1 = FindInf(driverStoreEntry.DriverPublishedName, "cdc_NTXPVista_7_8_10", out outContentFromSystemRoot);
                        if (result1)
                        {
                            Console.WriteLine("FOUND INF");
                            usbdriverinstalled = true;
                        }
                        Console.WriteLine(driverStoreEntries[i].DriverInfName);
                    }
                }

                if (!usbdriverinstalled)
                {
                    MessageBox.Show("Usb Driver not installed, installing now.");

                    // The installer runs without a window and is waited for, so the constructor
                    // does not return until installation has finished.
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.FileName = "C:\\Windows\\System32\\InfDefaultInstall.exe";
                    // The path is quoted so spaces in the install folder survive, and it relies on
                    // BaseDirectory ending with a path separator.
                    p.StartInfo.Arguments = "\"" + AppDomain.CurrentDomain.BaseDirectory + "cdc_NTXPVista_7_8_10.inf\"";
                    p.Start();
                    p.WaitForExit();
                    p.Dispose();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("ERROR CHECKING/INSTALLING DRIVER: " + e.FullMessage());
            }

        }

        /// <summary>
        /// Reads the named INF from the system INF folder and returns true only when its text
        /// contains cdc_NTXPVista_7_8_10, handing the text back through outContent. A missing file
        /// or denied access gives false with outContent left empty.
        /// </summary>
        public bool FindInf(string infName, string infNameToFind, out string outContent)
        {
            outContent = String.Empty;

            try
            {
                var inContentFromSystemRoot = GetSystemRootInfContent(infName);
                if (inContentFromSystemRoot != null)
                {
                    if (inContentFromSystemRoot.Contains("cdc_NTXPVista_7_8_10"))
                    {
                        outContent = inContentFromSystemRoot;
                        return true;
                    }
                }

                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, which FindInf treats as no match; other read
        /// errors propagate to the caller.
        /// </summary>
        private static string GetSystemRootInfContent(string infName)
        {
            string systemRoot = Environment.ExpandEnvironmentVariables("%SystemRoot%");
            string infPath = Path.Combine(systemRoot, "INF");
            string info = null;

            string fullPath = Path.Combine(infPath, infName);
            if (File.Exists(fullPath))
            {
                info = File.ReadAllText(fullPath);
            }

            return info;
        }

        /// <summary>
        /// Splitting with a count of 2 uses only the first colon, so a value that itself contains
        /// colons stays whole.
        /// </summary>
        private static readonly char[] NameValueDelimiter = ":".ToCharArray();
        private static readonly Regex AddResultRegex = new Regex(".+: +([0-9]+)[\\r\\n].+: +([0-9]+)[\\r\\n ]+", RegexOptions.Compiled | RegexOptions.Singleline);

        public static List<DriverStoreEntry> ParsePnpUtilEnumerateResult(string pnpUtilOutput)
        {
            List<DriverStoreEntry> driverStoreEntries = new List<DriverStoreEntry>();

            using (StringReader reader = new StringReader(pnpUtilOutput))
            {
                DriverStoreEntry driverStoreEntry = new DriverStoreEntry();

                string currentLine;

                bool sawKey = false;

                ParsingState currentState = ParsingState.Header;

                while ((currentLine = reader.ReadLine()) != null)
                {
                    // Every line up to and including the first empty line is header and skipped.
                    if (currentState == ParsingState.Header)
                    {
                        if (currentLine.Length == 0)
                        {
                            currentState = ParsingState.PublishedName;
                        }
                        continue;
                    }

                    // An empty line closes a block: the entry is kept only if it differs from the
                    // type's default value, and parsing restarts at the published name.
                    if (currentLine.Length == 0)
                    {
                        if (!driverStoreEntry.Equals(default(DriverStoreEntry)))
                        {
                            driverStoreEntries.Add(driverStoreEntry);
                            driverStoreEntry = new DriverStoreEntry();
                        }
                        currentState = ParsingState.PublishedName;
                        sawKey = false;
                        continue;
                    }

                    // A line with a colon is a key with its value after the colon, e.g. "Published
                    // Name :  oem12.inf" gives "oem12.inf"; a line without a colon is taken whole
                    // as a value, covering a value wrapped onto its own line.
                    bool hasKeyValueDelimiter = currentLine.IndexOf(':') != -1;

                    string currentValue = null;

                    if (hasKeyValueDelimiter)
                    {
                        var keyAndValue = currentLine.Split(NameValueDelimiter, 2);

                        if (keyAndValue.Length > 1)
                        {
                            currentValue = keyAndValue[1].Trim();
                        }
                    }
                    else
                    {
                        currentValue = currentLine.Trim();
                    }

                    if (currentState == ParsingState.PublishedName)
                    {
                        bool finishProcessCurrentLine;

                        // The return is assigned even when null, and the call can move
                        // currentState to PkgProvider, after which no branch here reads further
                        // lines of the block.
                        driverStoreEntry.DriverPublishedName = GetDriverPropAndUpdateParsingState(currentValue, hasKeyValueDelimiter, 
                        ParsingState.PkgProvider, out finishProcessCurrentLine, ref sawKey, ref currentState);

                        if (finishProcessCurrentLine)
                        {
                            continue;
                        }
                    }
                }

                // The last block is added after the loop, so output that does not end with an
                // empty line still yields its final entry.
                if (!driverStoreEntry.Equals(default(DriverStoreEntry)))
                {
                    driverStoreEntries.Add(driverStoreEntry);
                }
            }

            return driverStoreEntries;
        }

        /// <summary>
        /// Small state machine for one property. A key line with a value returns that value and
        /// advances to nextState. A key line with an empty value sets sawKey so the value is
        /// expected on the next line. After sawKey, a plain line is returned as the value, while
        /// another key line returns null with finishProcessCurrentLine false; both advance the
        /// state. A plain line before any key returns null and leaves the state unchanged.
        /// </summary>
        private static string GetDriverPropAndUpdateParsingState(string value, bool hasKeyValueDelimiter, ParsingState nextState,
        out bool finishProcessCurrentLine, ref bool sawKey, ref ParsingState state)
        {
            string outputValue = null;
            finishProcessCurrentLine = true;
            if (!sawKey)
            {
                if (hasKeyValueDelimiter)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        outputValue = value;
                        state = nextState;
                        sawKey = false;
                    }
                    else
                    {
                        // The key was seen without a value, so the next line is read as its
                        // continuation.
                        sawKey = true;
                    }
                }
                else
                {
                }
            }
            else
            {
                if (hasKeyValueDelimiter)
                {
                    finishProcessCurrentLine = false;
                }
                else
                {
                    outputValue = value;
                }

                state = nextState;
                sawKey = false;
            }

            return outputValue;
        }

        public enum ParsingState
        {
            Header,
            PublishedName,
            PkgProvider,
            Class,
            DriverDateVersion,
            Signer
        }
    }
}
