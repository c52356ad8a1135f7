namespace Ixvatro.Vivid
{
    /// <summary>
    /// For updating the progress bar.
    /// </summary>
    /// <returns>Whether a change was made to the progress bar.</returns>
    public delegate int PollingMethod();
}
