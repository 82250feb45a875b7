namespace JamManClassicLib
{
    // Reports progress of a long running call: a message and the fraction done (0 to 1).
    public delegate void ShowStatus(string message, double percentComplete);
}
