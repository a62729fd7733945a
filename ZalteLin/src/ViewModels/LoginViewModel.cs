using Plugin.Fingerprint.Abstractions;
using ZalteLin.Interfaces;
using ZalteLin.Utility;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace ZalteLin.ViewModels
{
    /// <summary>
    ///  Login ViewModel
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        private bool _isLoadingShow;
        private bool _isRefreshButtonShow;
        private string _message;
        private Color _messageColor;
        private string _apiProxyResponseMessage;
        private bool _isUpdateButtonShow;

        private LoginResource _labels;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel" /> class.
        /// </summary>
        public LoginViewModel()
        {
            // The screen opens in the loading state, with the spinner on and the refresh button
            // off, so nothing can be retried before the first check reports back.
            IsLoadingShow = true;
            IsRefreshButtonShow = false;
            // Red is the default message color. Only NeedToUpdate changes it, and neither Loading
            // nor ReadyToRefresh sets it back, so later messages keep the update color.
            MessageColor = Color.Red;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is loading animation should show.
        /// </summary>
        public bool IsLoadingShow
        {
            get => _isLoadingShow;
            set
            {
                if (_isLoadingShow != value)
                {
                    _isLoadingShow = value;
                    OnPropertyChanged(nameof(IsLoadingShow));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is refresh button should show.
        /// </summary>
        public bool IsRefreshButtonShow
        {
            get => _isRefreshButtonShow;
            set
            {
                if (_isRefreshButtonShow != value)
                {
                    _isRefreshButtonShow = value;
                    OnPropertyChanged(nameof(IsRefreshButtonShow));
                }
            }
        }

        /// <summary>
        /// Gets or sets message
        /// </summary>
        public string Message

        {
            get => _message;
            set
            {
                // String inequality compares text, so assigning equal text raises no event.
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        /// <summary>
        /// Gets or sets message color.
        /// </summary>
        public Color MessageColor
        {
            get => _messageColor;
            set
            {
                if (_messageColor != value)
                {
                    _messageColor = value;
                    OnPropertyChanged(nameof(MessageColor));
                }
            }
        }

        /// <summary>
        /// Gets or sets api proxy message
        /// </summary>
        public string ApiProxyResponseMessage
        {
            get => _apiProxyResponseMessage;
            set
            {
                if (_apiProxyResponseMessage != value)
                {
                    _apiProxyResponseMessage = value;
                    OnPropertyChanged(nameof(ApiProxyResponseMessage));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is update button should show.
        /// </summary>
        public bool IsUpdateButtonShow
        {
            get => _isUpdateButtonShow;
            set
            {
                if (_isUpdateButtonShow != value)
                {
                    _isUpdateButtonShow = value;
                    OnPropertyChanged(nameof(IsUpdateButtonShow));
                }
            }
        }

        /// <summary>
        /// Gets or sets label
        /// </summary>
        public LoginResource Labels
        {
            get
            {
                // Texts are resolved once and cached. Setting Labels to null raises a change, and
                // the next read rebuilds them from the current culture.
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
        /// The property cganged after field change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Properties the changed.
        /// </summary>
        /// <param name="name">Name</param>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Gets the labels.
        /// </summary>
        /// <returns>Lables</returns>
        private LoginResource GetLabels()
        {
            return new LoginResource()
            {
                Username = CultureResource.GetString("Username"),
                Password = CultureResource.GetString("Password"),
                RememberMe = CultureResource.GetString("RememberMe"),
                Login = CultureResource.GetString("Login"),
                Refresh = CultureResource.GetString("Refresh"),
                ForgotPassword = CultureResource.GetString("ForgotPassword"),
                NotYetAMember = CultureResource.GetString("NotYetAMember"),
                JoinNow = CultureResource.GetString("JoinNow"),
                Update = CultureResource.GetString("Update"),
            };
        }

        /// <summary>
        /// Login loading
        /// </summary>
        /// <param name="message">Message</param>
        public void Loading(string message = "")
        {
            // The spinner and refresh button are kept mutually exclusive. The message is
            // HTML-encoded before display and always replaces the earlier one.
            IsLoadingShow = true;
            IsRefreshButtonShow = false;
            Message = ReplaceHtmlTag(message);
        }

        /// <summary>
        /// Ready to Api proxy veritfy again by refresh button
        /// </summary>
        /// <param name="message">Message</param>
        public void ReadyToRefresh(string message = "")
        {
            // This is the reverse of Loading: the spinner stops and the refresh button lets the
            // user run the server check again.
            IsLoadingShow = false;
            IsRefreshButtonShow = true;
            Message = ReplaceHtmlTag(message);
        }

        /// <summary>
        /// New version detected.
        /// </summary>
        public void NeedToUpdate()
        {
            // The spinner and refresh button are both hidden, so the update button is the only
            // action left. This message comes straight from resources and skips ReplaceHtmlTag.
            IsLoadingShow = false;
            IsRefreshButtonShow = false;
            Message = CultureResource.GetString("msg_NewUpdate");
            // None of these methods hides the update button again once it is shown.
            IsUpdateButtonShow = true;
            MessageColor = Color.FromHex("#b6b6b6");
        }

        /// <summary>
        /// Replaces the html tag.
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Replaced message</returns>
        private string ReplaceHtmlTag(string message)
        {
            // The platform tool is looked up on every call, so each platform project must register
            // an IPlatformTool with DependencyService before any status message is set.
            return DependencyService.Get<IPlatformTool>().HtmlEncoding(message);
        }
    }
}
