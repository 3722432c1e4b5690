namespace Almelio.Desktop.BackgroundApp.Providers
{
    public interface IMovieService
    {
        void ChangePollingInterval(long newTimeout = 600000);
    }

    /// <summary>
    /// What ConfigService.UpdateJsonConfig does with a folder.
    /// </summary>
    public enum UpdateFilter
    {
        add,
        remove
    }
}
