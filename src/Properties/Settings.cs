using System.Security.Cryptography;
using System.Text;

namespace PelraLix.Properties {

    /// <summary>
    /// The password is kept in the user's settings file encrypted for this Windows user (DPAPI);
    /// in memory it stays as typed, for the connections that sign in with it.
    /// </summary>
    internal sealed partial class Settings {

        public Settings() {
            // Runs after every load, so Password in memory holds the decrypted text.
            this.SettingsLoaded += (sender, e) => this.Password = Unprotect(this.Password);
        }

        public override void Save() {
            // Encrypted only for the write and restored afterwards, so callers never see the
            // Base64 form.
            var password = this.Password;
            // Null or empty is written unchanged, and Unprotect passes it back as is.
            this.Password = string.IsNullOrEmpty(password) ? password : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
            base.Save();
            this.Password = password;
        }

        private static string Unprotect(string password) {
            if (string.IsNullOrEmpty(password)) {
                return password;
            }

            try {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException) {
                // saved in plain text by an earlier version: encrypted at the next save
                return password;
            }
        }
    }
}
