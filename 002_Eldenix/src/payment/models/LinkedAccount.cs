
/*
 * Pairs an account id with a username; anything showing the object as text shows only the
 * username.
 */
namespace Eldenix.payment.models
{
    public class LinkedAccount
    {
        public readonly string id;
        public readonly string username;

        public LinkedAccount(string _id, string _username)
        {
            id = _id;
            username = _username;
        }

        public override string ToString()
        {
            return username;
        }
    }
}
