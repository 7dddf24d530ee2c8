/*
 * Contract for user-facing messages: toasts, error toasts, yes/no questions, the rate-me prompt,
 * about and lost-authorization texts, contact mail, the Facebook page, and back-key handling.
 */
using System;
using System.Threading.Tasks;

namespace TELVERIX.Services
{
    public interface IMessageService
    {
        Task OpenContactMeMailAsync();
        Task DisplayToastAsync(string text);
        Task DisplayErrorToastAsync(Exception e = null, string message = "");
        Task<bool> AskQuestionAsync(string title, string content);
        bool HandleBackKey();
        void DisplayRateMe(bool displayLaterBton, Action onLike, Action onDislike);
        void OpenFacebookPage();
        Task DisplayLostAuthorizationTextAsync();
        Task DisplayAboutAsync();
    }
}
