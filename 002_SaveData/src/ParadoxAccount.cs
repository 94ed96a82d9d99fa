/*
 * Holds account details as a protobuf-net contract: an identity, an email, a password hash, a
 * token and two flags, each stored under its own tag.
 */
using ProtoBuf;

namespace SaveData
{
    [ProtoContract()]
    public class ParadoxAccount
    {
        string _id;
        string _email;
        string _passwordHash;

        string _token;
        bool _optOut;
        bool _accountSet;

        /// <summary>
        /// A new account starts opted out, and OptOut becomes false only when a caller sets it.
        /// </summary>
        public ParadoxAccount()
        {
            OptOut = true;
        }

        [ProtoMember(1)]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [ProtoMember(2)]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        [ProtoMember(3)]
        public string PasswordHash
        {
            get { return _passwordHash; }
            set { _passwordHash = value; }
        }

        [ProtoMember(4)]
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        [ProtoMember(5)]
        public bool OptOut
        {
            get { return _optOut; }
            set { _optOut = value; }
        }

        /// <summary>
        /// This flag is kept apart from the other fields; nothing here ties it to whether Id or
        /// Token are filled.
        /// </summary>
        [ProtoMember(6)]
        public bool AccountSet
        {
            get { return _accountSet; }
            set { _accountSet = value; }
        }
    }
}
