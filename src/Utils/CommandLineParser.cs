/*
 * Turns the process arguments into static launch settings that other code reads after one call to
 * ParseCommandLine. It accepts two shapes. The first is a custom-protocol URL whose text after '?'
 * holds '&'-separated key=value pairs. The second is plain switches such as /p, /serialnumber,
 * /register and /unregister. The method writes the static properties as it parses and returns
 * whether the launch may proceed, so callers must check the result before relying on them.
 * Properties the input does not name keep whatever value they held before the call.
 */
using HP.SupportFramework.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BelnoBex.Utils
{
    /// <summary>
    /// Static Class for parsing command line.
    /// 
    /// "/p" is used to pass which Launch UI will be set.
    /// 
    /// Typical incoming command line would be
    /// BelnoBex.exe URL_protocol://launch?LaunchPoint=10&SessionId={20C34629-1603-11E1-A40D-4A5137DFE989}&SilentMode=False&Context=HPSA&Source=product
    /// or
    /// BelnoBex.exe /p 10
    /// 
    /// The URL_prefix is added in front of the argment string and treated it as protocol.
    /// The following parameters are recognized after the '?':
    ///     LaunchPoint = // numeric launch point
    ///     SessionId = // {20C34629-1603-11E1-A40D-4A5137DFE989}
    ///     SilentMode = // False
    ///     VerboseMode = // False
    ///     EnableStateData = // False
    ///     Context = //HPSA
    ///     Source = //product
    ///     SerialNumber = // printer serial number
    /// </summary>
    class CommandLineParser
    {
        /// <summary>
        /// Lower-cased application name plus "://"; it is only compared with the lower-cased
        /// command line, so the scheme match ignores case.
        /// </summary>
        private static string launcherprotocol = CommonUtils.AppName.ToLower() + "://";
        public static string AllArgs = string.Empty;
        /// <summary>
        /// Keeps the application name's original case; CustomProtocolManager passes it as the
        /// scheme when registering or removing the URL protocol.
        /// </summary>
        public static string AppProtocolPrefix = CommonUtils.AppName;
        /// <summary>
        /// Set only on the switch path; if both switches are present, parsing fails.
        /// </summary>
        public static bool Register { get; set; } = false;
        public static bool Unregister { get; set; } = false;
        /// <summary>
        /// Holds the launch point as text, and only after Int32.TryParse accepts it, for example
        /// "10". The bare protocol path leaves it unset, and the switch path defaults it to "0".
        /// </summary>
        public static string LaunchPoint { get; set; }
        public static string SessionId { get; set; }
        public static bool IsSilentMode { get; set; }
        public static bool IsStateDataEnabled { get; set; }
        public static bool IsVerboseMode { get; set; } = false;
        public static string Context { get; set; }
        public static string Source { get; set; }
        public static string PrinterSerialNumber { get; set; }

        /// <summary>
        /// Do command line parsing
        /// </summary>
        /// <param name="args"></param>
        public static bool ParseCommandLine(string[] args)
        {
            char[] _splitArgs = new char[] { '&' };
            char[] _splitValue = new char[] { '=' };

            string cmdLine = string.Empty;
            string input = string.Empty;
            bool argsValid = false;


            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("args.length=" + args.Length.ToString() + "\r\nargs: " + string.Join(" ", args));

            // an empty argument makes the command line invalid
            argsValid = true;
            // A null or empty argument anywhere rejects the whole command line, and the method
            // falls through to return false.
            for (int currentIndex = 0; currentIndex < args.Length; currentIndex++)
            {
                if (string.IsNullOrEmpty(args[currentIndex]))
                    argsValid = false;

            }
            if (argsValid)
            {

                // When args comes from Environment.GetCommandLineArgs, as in
                // CustomProtocolManager, index 0 is the executable path. With two or more
                // arguments that entry is skipped and the rest are joined with spaces. A single
                // argument is kept, so a lone executable path reaches the name check further down.
                for (int currentIndex = ((args.Length > 1) ? 1 : 0); currentIndex < args.Length; currentIndex++)
                {
                    cmdLine += args[currentIndex] + " ";
                }

                cmdLine = cmdLine.Trim();

                //Work around for callers that add a '/' after the protocol
                if (cmdLine.EndsWith("/"))
                    cmdLine = cmdLine.Substring(0, cmdLine.Length - 1);
                    

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("InputParameters = " + cmdLine.Trim());

                // This lowered copy is used only for matching; cmdLine keeps the original case, so
                // values such as SessionId are stored as typed.
                input = cmdLine.ToLower();
                if (input.Equals(launcherprotocol))
                {
                    // since the argument is just protocol://
                    return true;
                }

                else if (input.StartsWith(launcherprotocol))
                {
                    int inputLength = input.Length;
                    int keyWordLength = launcherprotocol.Length;
                    if (inputLength > keyWordLength)
                    {
                        /* update argument string */
                        input = cmdLine.Substring(keyWordLength, inputLength - keyWordLength);

                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("Input = " + input);
                    }

                    // the focus of following code is, check if input (argument string) is valid for
                    // the protocol "URL_PREFIX://"
                    int indexOfQuestionMark = input.IndexOf("?");

                    // Text between the scheme and the first '?' is never checked; only the
                    // presence of '?' matters, and everything after it is parsed as pairs.
                    if (indexOfQuestionMark < 0)
                    {
                        /* refused unsupported string */
                        return false;
                    }
                    else
                    {
                        /* update argument string */
                        input = input.Substring(indexOfQuestionMark + 1);
                    }

                    // A trailing '?' with no pairs succeeds without setting LaunchPoint, whereas
                    // the pair path below requires it.
                    if (string.IsNullOrEmpty(input))
                    {
                        return true;
                    }

                    foreach (string assignParam in input.Split(_splitArgs))
                    {
                        // The split stops at two parts, so "Context=a=b" gives key "Context" and
                        // value "a=b". A key with no '=' gets an empty value, and when a key
                        // repeats, the last occurrence wins.
                        string[] parseArg = assignParam.Split(_splitValue, 2);
                        int count = parseArg.Length;

                        //Save the first Substring as the "value" variable
                        string option = parseArg[0];
                        //Check for the argument and check that there is more after it," "
                        //save the second string as the command to find
                        string optionArgument = ((count == 1) ? "" : parseArg[1]);

                        // Keys match regardless of case; unknown keys are only logged and never
                        // reject the command line.
                        switch (option.ToLower())
                        {
                            case "launchpoint":
                                int intLaunchPoint;
                                // The original text is stored rather than the parsed number, so
                                // "010" stays "010"; a value that does not parse leaves
                                // LaunchPoint unchanged.
                                if (Int32.TryParse(optionArgument, out intLaunchPoint))
                                {
                                    LaunchPoint = optionArgument;
                                }
                                break;
                            case "sessionid":
                                SessionId = optionArgument;
                                break;
                            case "silentmode":
                                // Only a case-insensitive "true" sets these flags; any other
                                // value, including an empty one, sets them to false.
                                IsSilentMode = (optionArgument.ToLower() == "true");
                                break;
                            case "verbosemode":
                                IsVerboseMode = (optionArgument.ToLower() == "true");
                                break;
                            case "enablestatedata":
                                IsStateDataEnabled = (optionArgument.ToLower() == "true");
                                break;
                            case "context":
                                Context = optionArgument;
                                break;
                            case "source":
                                Source = optionArgument;
                                break;
                            case "serialnumber":
                                // Serial numbers from the URL are upper-cased, while the
                                // /serialnumber switch further down stores its value as given.
                                PrinterSerialNumber = optionArgument.ToUpper();
                                break;
                            default:
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("Unsupported parameter: " + option);
                                break;
                        }
                    }

                    bool retVal = true;
                    // LaunchPoint is always required; when EnableStateData is true, SessionId,
                    // Source and Context must also be non-empty. Because the properties are static
                    // and not reset, a value left from an earlier call also satisfies this check.
                    if (string.IsNullOrEmpty(CommandLineParser.LaunchPoint) ||
                       (CommandLineParser.IsStateDataEnabled &&
                        (string.IsNullOrEmpty(CommandLineParser.SessionId) ||
                        string.IsNullOrEmpty(CommandLineParser.Source) ||
                        string.IsNullOrEmpty(CommandLineParser.Context))))
                    {
                        retVal = false;
                    }

                    return retVal;
                }
                else
                {
                    // Reached when the input lacks the scheme. A single argument matching the
                    // executable's full path, its assembly name, or that name plus ".exe"
                    // (ignoring case) counts as a plain launch with LaunchPoint "0".
                    if (args.Length == 1 && (args[0].ToLower() == Assembly.GetExecutingAssembly().Location.ToLower() || args[0].ToLower() == Assembly.GetExecutingAssembly().GetName().Name.ToLower() || args[0].ToLower() == (Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe")))
                    {
                        LaunchPoint = "0";
                        return true;
                    }

                    // BelnoBex.exe /p 10 will go in here
                    // CommandLine Switches should go in here
                    if (args.Length > 1)
                    {
                        // Switches are read from Environment.GetCommandLineArgs rather than the
                        // args parameter, so index 0 is the executable path and the loop below
                        // starts at 1.
                        List<string> cmdLineList = new List<string>(Environment.GetCommandLineArgs());
                        // Both registration switches are matched anywhere in the list, ignoring
                        // case.
                        Register = (cmdLineList.Exists(obj => obj.ToLower() == "/register"));
                        Unregister = (cmdLineList.Exists(obj => obj.ToLower() == "/unregister"));

                        if (Register && Unregister)
                        {
                            if (DebugLog.IsDebug)
                                DebugLog.LogDebugMessage("Parameters /Register and /Unregister cannot be used together.");
                            return false;
                        }
                        else if (Register || Unregister)
                        {
                            // Either registration switch ends parsing here, so /p and
                            // /serialnumber given with it are ignored.
                            return true;
                        }

                        // This is the default when /p is absent or bad: "/p abc" or a trailing
                        // "/p" leaves "0", while "/p 10" gives "10".
                        LaunchPoint = "0";
                        // The value token after a switch is visited again by this loop, but it
                        // falls to the default case unless it is itself a switch.
                        for (int index = 1; index < cmdLineList.Count; index++)
                        {
                            bool noValidValue = true;
                            switch (cmdLineList[index].ToLower())
                            {
                                case "/p":
                                    LaunchPoint = "0";
                                    if (cmdLineList.Count > (index + 1))
                                    {
                                        int validCheck = 0;
                                        string newLaunchPoint = cmdLineList[index + 1];
                                        if (Int32.TryParse(newLaunchPoint, out validCheck))
                                        {
                                            LaunchPoint = newLaunchPoint;
                                            noValidValue = false;
                                        }
                                    }
                                    if (noValidValue && DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Missed or invalid LaunchPoint (/p) value. Using 0 as default.");
                                    break;
                                case "/serialnumber":
                                    // A repeated switch clears the earlier value first; a
                                    // following token that starts with '/' is treated as another
                                    // switch, not as a serial number.
                                    PrinterSerialNumber = null;
                                    if (cmdLineList.Count > (index + 1))
                                    {
                                        if (!cmdLineList[index + 1].StartsWith("/"))
                                        {
                                            PrinterSerialNumber = cmdLineList[index + 1];
                                            noValidValue = false;
                                        }
                                    }
                                    if (noValidValue && DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage("Missed or invalid SerialNumber value. Parameter is ignored.");
                                    break;
                                default:
                                    /* do nothing */
                                    break;
                            }
                        }
                        // Unrecognized tokens never fail this path; it succeeds whenever there are
                        // two or more arguments and not both registration switches.
                        return true;
                    }
                }
            }

            // Reached for an empty argument, for a single argument without the scheme that is not
            // the executable, or for no arguments.
            return false;
        }
    }
}
