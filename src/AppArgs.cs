/*
 * Describes the command-line options that the CommandLine parser fills in, and turns the free-text
 * mode option into an ApplicationMode value. The option attributes give each value a short or long
 * flag and a default, and AppMode reads Mode each time it is called.
 */
using CommandLine;

namespace OutputManagerWinForms
{
    public class AppArgs
    {
        [Option('m', "mode", Required = false, HelpText = "Modus [print,reset,error]")]
        public string Mode { get; set; }

        [Option('u', "url", HelpText = "URL der API", Required = false)]
        public string Url { get; set; }

        /// <summary>
        /// If --job is left out, the parser sets -1 so callers can tell that no job id was passed.
        /// </summary>
        [Option('j', "job", Default = -1, HelpText = "JobID", Required = false)]
        public int PrintJobId { get; set; }

        [Option('e', "error_msg", Default = "", HelpText = "Fehlertext", Required = false)]
        public string ErrorMessage { get; set; }

        [Option('i', "error_id", Default = 0, HelpText = "Fehler ID", Required = false)]
        public int ErrorId { get; set; }

        [Option("error_function", Default = "", HelpText = "Fehler Funktion", Required = false)]
        public string ErrorFunction { get; set; }

        /// <summary>
        /// A default of -1 means that no restart id was given.
        /// </summary>
        [Option("restart", Default = -1, HelpText = "Restart ID", Required = false)]
        public int RestartId { get; set; }

        public ApplicationMode AppMode
        {
            get
            {
                // Matching is exact and case-sensitive, so a null Mode (no -m given) or a value
                // like "Print" falls through to ListOnly.
                switch (Mode)
                {
                    case "print":
                        return ApplicationMode.Printing;
                    case "pw":
                        return ApplicationMode.SetPassword;
                    case "reset":
                        return ApplicationMode.Reset;
                    case "error":
                        return ApplicationMode.Error;
                    default:
                        return ApplicationMode.ListOnly;
                }
            }
        }
    }
}
