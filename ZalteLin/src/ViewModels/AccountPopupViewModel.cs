using ZalteLin.Utility;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

namespace ZalteLin.ViewModels
{
    /// <summary>
    /// Account popup viewmodel
    /// </summary>
    public class AccountPopupViewModel : INotifyPropertyChanged
    {
        private bool _isConfirmButtonShow;
        private AccountPopupResource _labels;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountPopupViewModel" /> class.
        /// </summary>
        public AccountPopupViewModel()
        {
            // The field already defaults to false, so this raises no PropertyChanged. It sets the
            // starting state: the confirm button stays hidden until input has been checked.
            IsConfirmButtonShow = false;
        }

        /// <summary>
        /// Gets or sets label
        /// </summary>
        public AccountPopupResource Labels
        {
            get
            {
                // Texts are looked up once, on first read, and then cached. Assigning null to
                // Labels raises a change, and the next read rebuilds them from the current
                // culture.
                if (_labels == null)
                {
                    _labels = GetLabels();
                }

                return _labels;
            }
            set
            {
                if (_labels != value)
                {
                    _labels = value;
                    OnPropertyChanged(nameof(Labels));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is confirm button should show.
        /// </summary>
        public bool IsConfirmButtonShow
        {
            get => _isConfirmButtonShow;
            set
            {
                if (_isConfirmButtonShow != value)
                {
                    _isConfirmButtonShow = value;
                    OnPropertyChanged(nameof(IsConfirmButtonShow));
                }
            }
        }

        /// <summary>
        /// The property cganged after field change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Properties the changed.
        /// </summary>
        /// <param name="name">Name</param>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Having no subscribers is allowed; in that case nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        /// <returns>Lables</returns>
        private AccountPopupResource GetLabels()
        {
            return new AccountPopupResource()
            {
                Account = CultureResource.GetString("lbl_UserName"),
                Password = CultureResource.GetString("lbl_Password"),
                Confirm = CultureResource.GetString("lbl_Confirm"),
                Cancel = CultureResource.GetString("lbl_Cancel"),
                EnterPassword = CultureResource.GetString("lbl_EnterPassword"),
            };
        }

        /// <summary>
        /// Changes the confirm button's visibility
        /// </summary>
        /// <param name="checkResult"> Is input conditions match</param>
        public void ChangeConfirmButton(bool checkResult)
        {
            // Reporting the same result twice raises no event, because the setter ignores
            // unchanged values.
            IsConfirmButtonShow = checkResult;
        }
    }
}
