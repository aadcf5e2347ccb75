using PelraLix.Core.Services.Dialog;
using PelraLix.MVVM.ViewModel;
using PelraLix.MVVM.ViewModel.Dialog;
using PelraLix.Core;
using PelraLix.Properties;
using System.Globalization;

namespace PelraLix.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// ShowDialog returns whatever DialogResult the view model set, so the test can read the
        /// answer without a real window.
        /// </summary>
        private class DialogWindowDouble : IDialogWindow
        {
            public bool? DialogResult { get; set; }
            public object DataContext { get; set; }
            public bool? ShowDialog() => DialogResult;
        }

        [Fact]
        public void ConfirmDialogClosesWithTheAnswer()
        {
            var window = new DialogWindowDouble();
            var confirm = new ConfirmDialogViewModel(GlobalViewModel.ApplicationName, "New update available, do you want to download and update it?");

            // The window is passed as the command parameter. Yes is expected to set both the view
            // model's result and the window's DialogResult.
            confirm.YesCommand.Execute(window);

            Assert.Equal(DialogResultsEnum.Yes, confirm.DialogResult);
            Assert.True(window.DialogResult);
        }

        [Fact]
        public async Task ForgetPasswordShowsTheApiAnswer()
        {
            TestApi.Use();
            var forgetPassword = new ForgetPasswordViewModel(new AuthViewModel()) { Email = TestApi.Email };

            forgetPassword.ForgetPasswordCommand.Execute(null);
            // The command returns before the API answers, so the test waits for the success flag.
            await TestApi.Until(() => forgetPassword.ShowSuccess == true);
            Assert.Equal($"We have emailed your password reset link to {TestApi.Email}.", forgetPassword.SuccessMessage);

            forgetPassword.Email = "nobody@pelralix.test";
            forgetPassword.ForgetPasswordCommand.Execute(null);
            await TestApi.Until(() => forgetPassword.ShowError == true);
            Assert.Equal("We can't find a user with that email address.", forgetPassword.ErrorMessage);
            // After the failure, the success flag is expected to be cleared and the button to show
            // its idle text again.
            Assert.False(forgetPassword.ShowSuccess);
            Assert.Equal("Send Reset Password Link", forgetPassword.ButtonText);
        }

        [Fact]
        public void ForgetPasswordWithoutEmailSendsNothing()
        {
            // Nothing listens on this port, so no request sent here could reach an API.
            Settings.Default.ApiUrl = TestApi.FreeLoopbackUrl();
            var forgetPassword = new ForgetPasswordViewModel(new AuthViewModel());

            // With no email entered, the command is expected to leave the button and the error
            // flag untouched.
            forgetPassword.ForgetPasswordCommand.Execute(null);

            Assert.Equal("Send Reset Password Link", forgetPassword.ButtonText);
            Assert.False(forgetPassword.ShowError);
        }

        [Fact]
        public void SliderStaysWithinItsSlides()
        {
            var auth = new AuthViewModel();

            // Left on the first slide keeps the index at 0.
            auth.ChangeSliderButtonCommand.Execute("Left");
            Assert.Equal(0, auth.SliderIndex);

            // One more Right than there are steps, to check that the index stops at MaxSlider.
            for (var i = 0; i <= auth.MaxSlider; i++)
                auth.ChangeSliderButtonCommand.Execute("Right");
            Assert.Equal(auth.MaxSlider, auth.SliderIndex);
            Assert.Equal("2_LEFT", auth.ButtonLeftArrow);
            Assert.Equal("2_RIGHT", auth.ButtonRightArrow);
        }

        [Fact]
        public async Task SignInWithWrongCredentialsShowsTheApiMessage()
        {
            TestApi.Use();
            Settings.Default.Token = string.Empty;
            var auth = new AuthViewModel();
            // A new AuthViewModel is expected to open on the login screen.
            var login = (LoginViewModel)auth.CurrentView;
            login.Email = TestApi.Email;
            login.Password = "wrong";

            login.LoginCommand.Execute(null);

            await TestApi.Until(() => login.ShowError == true);
            Assert.Equal("Invalid email or password.", login.ErrorMessage);
            // A failed sign-in must leave the stored token empty.
            Assert.Equal(string.Empty, Settings.Default.Token);
        }

        [Fact]
        public async Task AccountShowsWhenTheSubscriptionEnds()
        {
            // Invariant culture makes the month name come out as "January" on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            await TestApi.SignIn();

            await TestApi.SetSubscription("Lifetime", null, null);
            // The subscription is fetched and stored on the shared view model before each new
            // AccountViewModel is made.
            GlobalViewModel.Instance.VerifySubscriptionModel = await new HttpRequest(true).VerifySubscription();
            Assert.Equal("Lifetime", new AccountViewModel().ExpiresAt);

            await TestApi.SetSubscription("Yearly", "2027-03-01T00:00:00", "2027-01-15T00:00:00");
            GlobalViewModel.Instance.VerifySubscriptionModel = await new HttpRequest(true).VerifySubscription();
            // With both dates set, the test expects the trial end date, 15 January, not endsAt, 1
            // March.
            Assert.Equal("Valid until: 15 January, 2027", new AccountViewModel().ExpiresAt);
        }
    }
}
