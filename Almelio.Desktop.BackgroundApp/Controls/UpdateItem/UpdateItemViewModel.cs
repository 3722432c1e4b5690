using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.Controls.UpdateItem
{
    /// <summary>
    /// One line of an update's release notes.
    /// </summary>
    public class UpdateItemViewModel : ViewModelBase
    {
        public UpdateItemViewModel(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
