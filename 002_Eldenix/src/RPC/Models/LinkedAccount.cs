/*
 * Linked account. ToString returns the username so list controls show it, while the id is what
 * unlinking sends to the server.
 */
namespace Eldenix.RPC.Models {
    public class LinkedAccount {
        public readonly string username;
        public readonly string id;

        public LinkedAccount(string _username, string _id) {
            this.username = _username;
            this.id = _id;
        }

        public override string ToString() {
            return username;
        }
    }
}
