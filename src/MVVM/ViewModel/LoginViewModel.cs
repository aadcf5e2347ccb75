/*
 * Backs the sign-in form. LoginCommand signs in without a token, saves the returned token and the
 * credentials to Settings, then fetches the subscription with that token. It then opens MainWindow
 * and closes the auth window through the parent AuthViewModel's CloseAction. On failure it shows
 * the server's message and resets the button. ForgetPasswordLinkCommand switches the parent's
 * CurrentView to the reset screen.
 */
using Newtonsoft.Json;
using PelraLix.Core;
using PelraLix.MVVM.View;
using PelraLix.Properties;
using System;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly AuthViewModel authViewModel;
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;

        public LoginViewModel(AuthViewModel authViewModel)
        {
            this.authViewModel = authViewModel;
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        private string _buttonText = "Sign In";
        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }

        /// <summary>
        /// Nullable because of how it is bound. It starts false and only a failed attempt sets it
        /// to true.
        /// </summary>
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

        private RelayCommand _loginCommand;
        public ICommand LoginCommand => _loginCommand ??= new RelayCommand(LoginCommandExecute);

        private RelayCommand _forgetPasswordLinkCommand;
        public ICommand ForgetPasswordLinkCommand => _forgetPasswordLinkCommand ??= new RelayCommand(ForgetPasswordLinkCommandExecute);

        private async void LoginCommandExecute(object obj)
        {
            // An empty email or password does nothing: no request is sent and no message is shown.
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                return;
            }

            try
            {
                // Shows progress. Only the catch restores it, because success closes this window.
                ButtonText = "Signing In...";
                var response = await new HttpRequest(false).Login(Email, Password);

                // A reply without Data throws NullReferenceException here, which the catch shows
                // as the error.
                Settings.Default.Token = response.Data.Token;
                Settings.Default.Email = Email;
                Settings.Default.Password = Password;
                // Persisting the token lets App.OnStartup skip sign-in on the next start.
                Settings.Default.Save();

                // Raised around the subscription call. The catch also clears it, because
                // VerifySubscription can throw.
                authViewModel.IsVerifyingSubscription = true;
                // Uses the token just saved. If this throws, the token stays in Settings.
                Global.VerifySubscriptionModel = await new HttpRequest(true).VerifySubscription();
                authViewModel.IsVerifyingSubscription = false;

                OpenMainWindow();
            }
            catch (Exception ex)
            {
                // Starts from the raw exception text, which for HTTP failures is the reply body.
                ErrorMessage = ex.Message;
                try
                {
                    // When that body is an ApiResponse whose Data is a string, Data replaces it;
                    // for example, a body with "data":"Wrong password" shows Wrong password. A
                    // null Data keeps the raw text, and non-JSON text throws JsonException, which
                    // is ignored below.
                    ErrorMessage = JsonConvert.DeserializeObject<ApiResponse<string>>(ex.Message)?.Data ?? ErrorMessage;
                }
                catch (JsonException)
                {
                }

                authViewModel.IsVerifyingSubscription = false;
                ShowError = true;
                ButtonText = "Sign In";
            }
        }

        private void OpenMainWindow()
        {
            new MainWindow().Show();
            // MainWindow opens first, so under WPF's default shutdown mode the app does not end
            // when the auth window, then its last window, closes.
            authViewModel.CloseAction?.Invoke();
        }

        private void ForgetPasswordLinkCommandExecute(object obj)
        {
            // A new reset view model each time, given the same parent AuthViewModel.
            authViewModel.CurrentView = new ForgetPasswordViewModel(authViewModel);
        }
    }
}
