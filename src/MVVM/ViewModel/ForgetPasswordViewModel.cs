/*
 * Drives the reset-password form. It sends the entered email to the reset-link request, shows the
 * server's message on success or an error message on failure, and switches the shared auth screen
 * back to login on request. The AuthViewModel passed in owns the current view, so navigation works
 * by replacing its CurrentView.
 */
using PelraLix.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel
{
    public class ForgetPasswordViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent whose CurrentView is replaced to navigate.
        /// </summary>
        private readonly AuthViewModel authViewModel;
        public ApiResponse<List<string>> ApiResponse { get; set; }

        public ForgetPasswordViewModel(AuthViewModel authViewModel)
        {
            this.authViewModel = authViewModel;
        }

        private string _email;
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Default label, restored after each finished attempt.
        /// </summary>
        private string _buttonText = "Send Reset Password Link";
        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }

        private bool? _showError = false;
        public bool? ShowError
        {
            get => _showError;
            set
            {
                _showError = value;
                OnPropertyChanged("ShowError");
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        private bool? _showSuccess = false;
        public bool? ShowSuccess
        {
            get => _showSuccess;
            set
            {
                _showSuccess = value;
                OnPropertyChanged("ShowSuccess");
            }
        }

        private string _successMessage;
        public string SuccessMessage
        {
            get => _successMessage;
            set
            {
                _successMessage = value;
                OnPropertyChanged("SuccessMessage");
            }
        }

        private RelayCommand loginLinkCommand;
        public ICommand LoginLinkCommand
        {
            get
            {
                return loginLinkCommand ?? (loginLinkCommand = new RelayCommand(LoginLinkCommandExecute));
            }
        }

        private RelayCommand forgetPasswordCommand;
        public ICommand ForgetPasswordCommand
        {
            get
            {
                return forgetPasswordCommand ?? (forgetPasswordCommand = new RelayCommand(ForgetPasswordCommandExecute));
            }
        }

        /// <summary>
        /// Ignores an empty email. The button label shows progress while the request runs. The
        /// success panel is shown only when the response's Error is 0, which also clears any
        /// earlier error.
        /// </summary>
        private async void ForgetPasswordCommandExecute(object obj)
        {
            if (string.IsNullOrEmpty(Email))
            {
                return;
            }

            var api = new HttpRequest(false);

            try
            {
                ButtonText = "Sending Email...";
                var response = await api.SendResetPasswordLink(Email);

                ApiResponse = new ApiResponse<List<string>>();
                if (response?.Error == 0)
                {
                    ApiResponse = response;
                    ShowSuccess = true;
                    SuccessMessage = response.Message;
                    ShowError = false;
                    ErrorMessage = string.Empty;
                    ButtonText = "Send Reset Password Link";
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // An exception message that starts with { or [ is read as a JSON ApiResponse
                    // and its Data is shown; any other message is shown as it is. JSON that fails
                    // to parse falls back to the generic text.
                    if (!string.IsNullOrWhiteSpace(ex.Message) && (ex.Message.TrimStart().StartsWith("{") || ex.Message.TrimStart().StartsWith("[")))
                    {
                        var error = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse<string>>(ex.Message);
                        ErrorMessage = error?.Data ?? "An error occurred while sending the reset password link.";
                    }
                    else
                    {
                        ErrorMessage = ex.Message ?? "An error occurred while sending the reset password link.";
                    }
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    ErrorMessage = "An error occurred while sending the reset password link.";
                }
                
                // The error and success panels are set as a pair, so only the error one stays
                // visible.
                ShowError = true;
                ShowSuccess = false;
                SuccessMessage = string.Empty;
                ButtonText = "Send Reset Password Link";
            }
        }

        /// <summary>
        /// Navigates back by giving the parent a new LoginViewModel that shares the same
        /// AuthViewModel.
        /// </summary>
        private void LoginLinkCommandExecute(object obj)
        {
            authViewModel.CurrentView = new LoginViewModel(authViewModel);
        }
    }
}
