// Stand-in for the Firebase Cloud Messaging plugin (Firebase.Messaging).
// Adding a TokenReceived handler hands it this device's made token at once; MessageReceived is raised
// when the host calls FirebaseMessaging.HostSend(from).
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        static readonly string token = Guid.NewGuid().ToString("N");
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                value(null, new TokenReceivedEventArgs(token));
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Host side: a push message from the sender "from" reaches the app.</summary>
        public static void HostSend(string from)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(new FirebaseMessage(from)));
        }

        /// <summary>Host side: forget the handlers, for a fresh start.</summary>
        public static void HostReset()
        {
            tokenReceived = null;
            MessageReceived = null;
        }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public class FirebaseMessage
    {
        public string From { get; private set; }

        public FirebaseMessage(string from)
        {
            From = from;
        }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }

        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }
    }
}
