// Stand-in for Google.Apis.Gmail.v1 (not served here): the members the campus app calls. The
// service rides on Google.Apis' real BaseClientService, so a send is a real HTTP POST of the
// message to BaseUri + "gmail/v1/users/{userId}/messages/send".
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1
{
    public class GmailService : BaseClientService
    {
        public GmailService(Initializer initializer) : base(initializer)
        {
            Users = new UsersResource(this);
        }

        public override string Name => "gmail";
        public override string BaseUri => BaseUriOverride ?? "https://gmail.googleapis.com/";
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        public virtual UsersResource Users { get; }

        /// <summary>
        /// Only three scopes are defined in this stub; the public GmailService.Scope also carries
        /// others, such as read-only and full mail access.
        /// </summary>
        public class Scope
        {
            public static string GmailLabels = "https://www.googleapis.com/auth/gmail.labels";
            public static string GmailModify = "https://www.googleapis.com/auth/gmail.modify";
            public static string GmailSend = "https://www.googleapis.com/auth/gmail.send";
        }
    }

    /// <summary>
    /// The public UsersResource also exposes drafts, labels, threads and other resources; this stub
    /// gives only Messages.
    /// </summary>
    public class UsersResource
    {
        public UsersResource(IClientService service)
        {
            Messages = new MessagesResource(service);
        }

        public virtual MessagesResource Messages { get; }

        public class MessagesResource
        {
            private readonly IClientService service;

            public MessagesResource(IClientService service)
            {
                this.service = service;
            }

            public virtual SendRequest Send(Data.Message body, string userId)
            {
                return new SendRequest(service, body, userId);
            }

            public class SendRequest : ClientServiceRequest<Data.Message>
            {
                private readonly Data.Message body;

                public SendRequest(IClientService service, Data.Message body, string userId) : base(service)
                {
                    this.body = body;
                    UserId = userId;
                    InitParameters();
                }

                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                public override string MethodName => "send";
                public override string HttpMethod => "POST";
                public override string RestPath => "gmail/v1/users/{userId}/messages/send";

                protected override object GetBody() => body;

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                    });
                }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>
    /// The public Message also carries thread, label, payload and snippet fields; this stub maps
    /// only id and raw.
    /// </summary>
    public class Message : Google.Apis.Requests.IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public virtual string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("raw")]
        public virtual string Raw { get; set; }

        public virtual string ETag { get; set; }
    }
}
