/*
 * Displays one FAQ question with its answer hidden until FaqWindow calls expand or collapse as the
 * list selection changes.
 */
using Eldenix.RPC.Models;
using Eldenix.Utils;
using System.Windows.Controls;

namespace Eldenix.Techsupport.Views
{
    public partial class FaqItemView : BaseUserControl
    {
        public FaqItemView(FaqItem _model)
        {
            this.InitializeComponent();
            this.text_question.Text = _model.content;
            this.text_answer.Text = _model.answer;
            // Hidden rather than Collapsed keeps the answer's layout space reserved, so expanding
            // does not change the item's size.
            this.text_answer.Visibility = System.Windows.Visibility.Hidden;
        }

        public void expand() { this.text_answer.Visibility = System.Windows.Visibility.Visible; }
        public void collapse() { this.text_answer.Visibility = System.Windows.Visibility.Hidden; }
    }
}
