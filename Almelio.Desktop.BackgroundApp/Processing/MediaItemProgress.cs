/*
 * Holds two percentage values for one media item, which MediaSession averages into the session's
 * progress; nothing here limits them to the range 0 to 100.
 */
namespace Almelio.Desktop.BackgroundApp.Processing
{
    public class MediaItemProgress
    {
        public double PreparationProgress
        {
            get;
            set;
        }

        public double UploadProgress
        {
            get;
            set;
        }

        public void SetPreparationCompleted()
        {
            PreparationProgress = 100.0;
        }

        public void SetUploadCompleted()
        {
            UploadProgress = 100.0;
        }

        /// <summary>
        /// Unweighted mean of the two stages, e.g. preparation 100 and upload 40 give 70.
        /// </summary>
        public double Overall()
        {
            return (PreparationProgress + UploadProgress) / 2;
        }
    }
}
