/*
 * Registers this device's FCM push token with the server, paired with the signed-in user's email
 * when stored user_info exists, otherwise with an empty email. Errors are swallowed and the POST
 * result is ignored.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace zero
{
    public class tokenSync
    {
        public tokenSync()
        {

        }
        /// <summary>
        /// async void cannot be awaited, so callers do not know when or whether the token was sent.
        /// </summary>
        public async void sendToken()
        {
            try
            {
                string  email = string.Empty;
                var FCMToken = DependencyService.Get<INativeData>().GetFCMToken();

                if (Application.Current.Properties.ContainsKey("user_info"))
                {
                    email = JsonConvert.DeserializeObject<User>((Application.Current.Properties["user_info"]) as string).Email;
                }

                regId regObj = new regId();
                regObj.Email = email;
                regObj.Token = FCMToken;
                RemoteData remD = new RemoteData();
                await remD.SendData(regObj,Constants.rid_url);
            }
            catch (Exception)
            { }

        }
    }

    /// <summary>
    /// The body posted to Constants.rid_url, serialized as JSON with Token and Email.
    /// </summary>
    public class regId
    {
        public regId()
        {
        }

        public regId( string email,string token)
        {
            Token = token;
            Email =email;
        }
        public string  Token { get; set; }

        public string Email { get; set; }
    }
}
