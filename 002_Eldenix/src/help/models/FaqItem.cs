/*
 * Immutable FAQ entry. The first constructor argument is stored as question and the second as
 * answer.
 */
namespace Eldenix.help.models
{
    public class FaqItem
    {
        public readonly string question;
        public readonly string answer;

        public FaqItem(string _question, string _answer)
        {
            question = _question;
            answer = _answer;
        }
    }
}
