/*
 * Shows one FAQ entry as a question with its answer hidden. The view starts collapsed, and a
 * mouse-down anywhere on the control toggles the answer between visible and collapsed; expand and
 * collapse can also be called from outside.
 */
using Eldenix.views;
using System.Windows.Input;
using Eldenix.help.models;

namespace Eldenix.help.views
{
    public partial class FaqItemView : BaseUserControl
    {
        public FaqItemView(FaqItem _faqItem)
        {
            InitializeComponent();
            textQuestion.Text = _faqItem.question;
            textAnswer.Text = _faqItem.answer;
            collapse();
        }

        public void expand()
        {
            textAnswer.Visibility = System.Windows.Visibility.Visible;
        }

        public void collapse()
        {
            textAnswer.Visibility = System.Windows.Visibility.Collapsed;
        }

        void FaqItemView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Visibility is the only state kept, so any value other than Visible counts as
            // collapsed and leads to expand.
            if (textAnswer.Visibility == System.Windows.Visibility.Visible)
            {
                collapse();
            }
            else
            {
                expand();
            }
        }

    }
}
