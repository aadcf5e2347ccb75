/*
 * Shows the sign-in window when no token is saved. Otherwise it fetches the subscription with the
 * saved token into the shared GlobalViewModel, then opens the main window whether or not that
 * request succeeded.
 */
using PelraLix.Core;
using PelraLix.MVVM.View;
using PelraLix.MVVM.ViewModel;
using PelraLix.Properties;
using System;
using System.Windows;

namespace PelraLix
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (string.IsNullOrEmpty(Settings.Default.Token))
            {
                new AuthWindow().Show();
                // Returning here keeps the main window closed; after sign-in, LoginViewModel opens
                // it.
                return;
            }

            try
            {
                GlobalViewModel.Instance.VerifySubscriptionModel = await new HttpRequest(true).VerifySubscription();
            }
            catch (Exception)
            {
                // a token the API no longer accepts sends the server list back to sign-in
            }

            new MainWindow().Show();
        }
    }
}
