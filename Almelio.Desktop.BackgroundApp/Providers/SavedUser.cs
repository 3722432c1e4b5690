/*
 * Holds a login and password and converts them to and from one encoded string of the form
 * Login:...;Secret:..., using EncodeTo64 and DecodeFrom64.
 */
using System.Text.RegularExpressions;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    public class SavedUser
    {
        public string Login { get; set; }
        public string Password { get; set; }

        public SavedUser(string encodedUser)
        {
            // Neither part may contain whitespace, and if the text does not match, both become
            // empty. For example, Login:bob;Secret:pw yields bob and pw.
            var regex = new Regex(@"Login:(\S+);Secret:(\S+)");
            var match = regex.Match(encodedUser.DecodeFrom64());
            if (match.Success)
            {
                Login = match.Groups[1].Captures[0].ToString();
                Password = match.Groups[2].Captures[0].ToString();
            }
            else
            {
                Login = Password = string.Empty;
            }
        }

        public SavedUser(string login, string password)
        {
            Login = login;
            Password = password;
        }

        public override string ToString()
        {
            return string.Format("Login:{0};Secret:{1}", Login, Password).EncodeTo64();
        }
    }
}
