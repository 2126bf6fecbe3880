/*
 * Immutable pair of FAQ question text and its answer, shown by FaqItemView.
 */
namespace Eldenix.RPC.Models
{
    public class FaqItem
    {
        public readonly string content;
        public readonly string answer;

        public FaqItem(string _content, string _answer)
        {
            content = _content;
            answer = _answer;
        }
    }
}
