/*
 * Carries a ResponseCode and an optional redirect URI alongside the message, so callers can react
 * to server-reported failures by code.
 */
using System;

namespace Brivono.RCPlus.UI
{
    public class RequestException : Exception
    {
        public ResponseCode Code { get; private set; }
        public string RedirectUri { get; private set; }

        public RequestException(ResponseCode code, string message, string redirectUri = null) : base(message)
        {
            this.Code = code;
            this.RedirectUri = redirectUri;
        }
    }
}
