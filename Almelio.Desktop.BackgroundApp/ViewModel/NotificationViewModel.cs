/*
 * View model for a notification window that offers a premium upgrade. Construction sends a "shown"
 * report for the given purchase flow and stores the title, message and header texts. It also turns
 * each optional update string into an UpdateItemViewModel in SelectedItems. The GoPremium command
 * sends a "pressed" report when a purchase flow was given, then asks the main view model to run
 * its go-premium command. CloseNotify closes each open UpgradeAccountWindow.
 */
using System.Collections.ObjectModel;
using Almelio.Desktop.BackgroundApp.Controls.UpdateItem;
using Almelio.Desktop.ReportingSystem;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using Almelio.Desktop.BackgroundApp.View;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    internal class NotificationViewModel : ViewModelBase
    {
        #region Private Members

        private ObservableCollection<UpdateItemViewModel> _selectedItems;
        private string _title;
        private string _message;
        private string _header;
        #endregion

        #region Public Members

        public ObservableCollection<UpdateItemViewModel> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }

        public RelayCommand GoPremium { get; set; }

        private string purchaseFlow { get; set; }

        #endregion

        #region Constructors

        public NotificationViewModel(string title, string message, string header, string purchaseFlow = null, string[] updateStrings = null)
        {
            // The shown report is sent even when purchaseFlow is null, while the pressed report in
            // GoPremium is skipped in that case.
            Reporter.Instance.GoPremiumShownOrPressReport(GoPremiumOperation.Shown, purchaseFlow);

            Title = title;
            Message = message;
            Header = header;

            this.purchaseFlow = purchaseFlow;

            GoPremium = new RelayCommand(() =>
            {
                // Without a purchase flow no pressed report is sent, but the upgrade is still
                // started.
                if (this.purchaseFlow != null)
                {
                    Reporter.Instance.GoPremiumShownOrPressReport(GoPremiumOperation.Pressed, this.purchaseFlow);
                }

                ViewModelLocator.Main.ExecuteGoPremiumCommand(true);
            });

            // Setting the field directly raises no SelectedItems change notification during
            // construction, and the collection stays empty when updateStrings is null.
            _selectedItems = new ObservableCollection<UpdateItemViewModel>();

            if (updateStrings != null)
            {
                foreach (var item in updateStrings)
                {
                    _selectedItems.Add(new UpdateItemViewModel(item));
                }
            }
        }

        #endregion

        /// <summary>
        /// close our notification window
        /// </summary>
        void CloseNotify()
        {
            foreach (var win in Application.Current.Windows)
            {
                if (win is UpgradeAccountWindow)
                    (win as UpgradeAccountWindow).Close();
            }
        }
    }
}
