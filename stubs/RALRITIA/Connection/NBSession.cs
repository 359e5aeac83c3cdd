// Stand-in for the vendor's sign-in client (RALRITIA.Connection.NBSession): answers from the local
// service folder (see LocalService) and refuses an empty or unknown access token, as the service would.
using System;

namespace RALRITIA.Connection
{
    public interface INBSession
    {
        GetUserResponse GetUser();

        void Logout();

        void UploadFrameData(UploadFrameDataRequest request);
    }

    /// <summary>The signed-in user's profile.</summary>
    public class User
    {
        public string userId { get; set; }
        public string trueName { get; set; }
        public string userPhoto { get; set; }
        public string userTel { get; set; }
    }

    public class GetUserResponse
    {
        public User user { get; set; }
    }

    public class NBSession : INBSession
    {
        /// <summary>The profile of the user of the current access token; throws when the token is empty or unknown.</summary>
        public GetUserResponse GetUser()
        {
            if (string.IsNullOrEmpty(NBSessionContext.CurrentToken))
            {
                throw new UnauthorizedAccessException("未登录：没有访问凭据");
            }

            User user = LocalService.FindUser(NBSessionContext.CurrentToken);
            if (user == null)
            {
                throw new UnauthorizedAccessException("访问凭据无效或已过期");
            }

            return new GetUserResponse() { user = user };
        }

        /// <summary>Ends the session: the tokens are dropped.</summary>
        public void Logout()
        {
            if (string.IsNullOrEmpty(NBSessionContext.CurrentToken))
            {
                throw new UnauthorizedAccessException("未登录：没有访问凭据");
            }

            NBSessionContext.SetToken(string.Empty, string.Empty);
        }

        /// <summary>Statistics upload: the message is appended to the service's records.</summary>
        public void UploadFrameData(UploadFrameDataRequest request)
        {
            User user = LocalService.FindUser(NBSessionContext.CurrentToken);
            LocalService.Append("FrameData", new { userId = user == null ? null : user.userId, request.message });
        }
    }

    public class UploadFrameDataRequest
    {
        /// <summary>JSON text of an UploadFrameDataMessage.</summary>
        public string message { get; set; }
    }

    public class UploadFrameDataMessage
    {
        public string Name { get; set; }
        public object Data { get; set; }
    }
}
