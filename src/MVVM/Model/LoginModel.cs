/*
 * Data of a login answer: the token that later requests send.
 */
namespace PelraLix.MVVM.Model
{
    public class LoginModel
    {
        public string Token { get; set; }
    }
}
