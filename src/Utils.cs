/*
 * Returns the build number from the running assembly's version as text.
 */
namespace OutputManagerWinForms
{
    public class Utils
    {
        public string __getContainerBuild()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
        }
    }
}
