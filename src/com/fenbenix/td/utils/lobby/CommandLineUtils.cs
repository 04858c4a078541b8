/*
 * Reads launcher settings from the process command line, where each value follows its flag as the
 * next argument, so --snid 12 yields 12. Flags match case-insensitively but must match the whole
 * token, so VERSION matches only the bare token ver. Every lookup re-reads the argument list.
 */
namespace com.fenbenix.td.utils.lobby
{
    using System;

    public static class CommandLineUtils
    {
        public const string SNID = "--snid";
        public const string SNUID = "--snuid";
        public const string SNTOKEN = "--sntoken";
        public const string SNTOKEN2 = "--sntoken2";
        public const string SECRET = "--secret";
        public const string SERVER = "--server";
        public const string SNUSERNAME = "--user";
        public const string VERSION = "ver";
        public const string PWDSERVER = "--pwdserver";
        public const string REPOSITORY = "--repository";
        public const string BUILD_PATH = "--buildpath";
        public const string BRANCH = "--branch";

        /// <summary>
        /// Reports whether a flag is present even with no value after it, unlike the Find methods.
        /// </summary>
        public static bool ArgumentIsExist(string argument)
        {
            string[] commandLine = Environment.GetCommandLineArgs();
            foreach (string arg in commandLine)
                if (arg.ToLower() == argument.ToLower())
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the token after the first match, or null when the flag is absent or is the last
        /// argument; the next token is taken as is, even if it is another flag.
        /// </summary>
        private static string FindArgument(string argument)
        {
            string[] commandLine = Environment.GetCommandLineArgs();

            for (int i = 0; i < commandLine.Length; i++)
                if (commandLine[i].ToLower() == argument.ToLower())
                    return i + 1 < commandLine.Length ? commandLine[i + 1] : null;

            return null;
        }

        public static string FindSnId()
        {
            return FindArgument(SNID);
        }
        public static string FindSnUserid()
        {
            return FindArgument(SNUID);
        }
        public static string FindSnToken()
        {
            return FindArgument(SNTOKEN);
        }
        public static string FindSnToken2()
        {
            return FindArgument(SNTOKEN2);
        }
        public static string FindSecret()
        {
            return FindArgument(SECRET);
        }
        public static string FindServer()
        {
            return FindArgument(SERVER);
        }
        public static string FindUsername()
        {
            return FindArgument(SNUSERNAME);
        }
        public static string FindVersion()
        {
            return FindArgument(VERSION);
        }
        public static string FindPWDServer()
        {
            return FindArgument(PWDSERVER);
        }
        public static string FindRepository()
        {
            return FindArgument(REPOSITORY);
        }
        
        public static string FindBranch()
        {
            return FindArgument(BRANCH);
        }

        public static string FindBuildPath()
        {
            return FindArgument(BUILD_PATH);
        }

        /// <summary>
        /// True only when both the user id and the token are non-empty; the log prints the user id
        /// but shows any token as ***.
        /// </summary>
        public static bool IsLauncherLoad()
        {
            Logger.LogInfo("IsLauncherLoad: " + FindSnUserid() + " : " + (string.IsNullOrEmpty(FindSnToken()) ? "<none>" : "***"));
            return !string.IsNullOrEmpty(FindSnUserid()) && !string.IsNullOrEmpty(FindSnToken());
        }
    }
}
