/*
 * Event tile built from a normal tile; after base construction its constructor only sets the
 * gallery image amount to one.
 */
namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class SessionStartedPreparationEventTileViewModel : BaseEventTileViewModel
    {

        public SessionStartedPreparationEventTileViewModel(NormalEventTileViewModel baseObj)
            : base(baseObj)
        {
            CURRENT_GALLERY_IMAGE_AMOUNT = 1;
        }


    }
}
