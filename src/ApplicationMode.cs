/*
 * Start modes; tests see their names handed to the page as appMode.
 */
namespace OutputManagerWinForms
{
    public enum ApplicationMode
    {
        Printing,
        SetPassword,
        Reset,
        Error,
        ListOnly
    }
}
