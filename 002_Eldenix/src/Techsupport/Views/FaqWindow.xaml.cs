/*
 * Runs the technical-support window, which switches between three panels: a blocker with status
 * text, the FAQ list and a ticket form. Static TechsupportController events and Rpc.eSendTicket
 * drive it; the window subscribes in its constructor and unsubscribes on close. The FAQ list
 * appears only once both the questions and the operator state are known. From the FAQ the user
 * either opens a live chat, when an operator is available, or writes a ticket whose send result
 * arrives through Rpc_eSendTicket.
 */
using Eldenix.Preferences;
using Eldenix.RPC;
using Eldenix.RPC.Models;
using Eldenix.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Eldenix.Techsupport.Views
{
    public partial class FaqWindow : BaseWindow
    {
        /// <summary>
        /// True once the ticket form was opened; Localize uses it to choose "sending" over
        /// "loading" for the blocker text.
        /// </summary>
        bool isTicketContentVisible = false;

        public FaqWindow()
        {
            this.InitializeComponent();

            TechsupportController.QuestionsUpdated += this.update;
            TechsupportController.OperatorStateChanged += this.update;

            Rpc.eSendTicket += this.Rpc_eSendTicket;

            // Questions are fetched again when none are cached or when they were loaded for a
            // language other than the current preference; otherwise the cached list is shown.
            if (TechsupportController.Questions == null || Pref.lang != TechsupportController.FaqLang) TechsupportController.updateQuestions();
            else this.update();
            TechsupportController.updateOperatorState();

            // Leaves the blocker visible while either the questions or the operator state is still
            // missing.
            this.update();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The events are static, so without removing these handlers the closed window would
            // stay referenced and keep receiving updates.
            TechsupportController.QuestionsUpdated -= update;
            TechsupportController.OperatorStateChanged -= update;
            Rpc.eSendTicket -= this.Rpc_eSendTicket;
        }

        /// <summary>
        /// Result of rSendTicket: hides the progress indicator but leaves the blocker visible with
        /// the outcome text and the close button.
        /// </summary>
        private void Rpc_eSendTicket(bool _success)
        {
            this.lpb_block.Visibility = Visibility.Hidden;
            this.txt_blocker.Text = _success ? Lang.current.message_sent : Lang.current.failed_to_send_ticket;
        }

        private void btn_techsupport_Click(object sender, RoutedEventArgs e)
        {
            // With an operator available the chat replaces this window; otherwise the ticket form
            // replaces the FAQ list.
            if (TechsupportController.OperatorState.Value)
            {
                TechsupportController.openChatWindow();
                this.Close();
            }
            else
            {
                isTicketContentVisible = true;
                this.grd_faq_content.Visibility = Visibility.Hidden;
                this.grd_ticket_content.Visibility = Visibility.Visible;
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            isTicketContentVisible = false;
            this.grd_faq_content.Visibility = Visibility.Visible;
            this.grd_ticket_content.Visibility = Visibility.Hidden;
        }

        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            // All content is hidden and only the blocker and close button remain until
            // Rpc_eSendTicket reports the result.
            this.grd_blocker.Visibility = Visibility.Visible;
            this.txt_blocker.Text = Lang.current.sending;

            this.grd_faq_content.Visibility = Visibility.Hidden;
            this.grd_ticket_content.Visibility = Visibility.Hidden;
            this.btn_close.Visibility = Visibility.Visible;

            string email = this.txt_your_email.Text.Trim(),
                   message = this.txt_message.Text.Trim();

            Rpc.rSendTicket(email, message);
        }

        private void txt_ticket_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sending is enabled only when both fields have text after trimming, so
            // whitespace-only input keeps the button disabled.
            this.btn_send.IsEnabled = string.IsNullOrEmpty(this.txt_your_email.Text.Trim()) == false &&
                                      string.IsNullOrEmpty(this.txt_message.Text.Trim()) == false;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void lb_faq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list holds FaqItemView instances directly, so the selected item is expanded and
            // every other item is collapsed.
            foreach (FaqItemView item in this.lb_faq.Items)
            {
                if (item == this.lb_faq.SelectedItem) item.expand();
                else item.collapse();
            }
        }

        private void update()
        {
            if (TechsupportController.Questions == null || TechsupportController.OperatorState.HasValue == false)
            {
                this.grd_blocker.Visibility = Visibility.Visible;
                this.grd_faq_content.Visibility = Visibility.Hidden;
                this.grd_ticket_content.Visibility = Visibility.Hidden;
            }
            else
            {
                this.grd_blocker.Visibility = Visibility.Hidden;
                this.grd_faq_content.Visibility = Visibility.Visible;
                this.grd_ticket_content.Visibility = Visibility.Hidden;

                // Clears the views built by any earlier call before rebuilding them, so repeated
                // updates do not duplicate questions.
                this.lb_faq.Items.Clear();
                foreach (FaqItem fmodel in TechsupportController.Questions)
                {
                    FaqItemView fview = new FaqItemView(fmodel);
                    this.lb_faq.Items.Add(fview);
                }
            }
        }

        protected override void Localize()
        {
            this.txt_blocker.Text = isTicketContentVisible ? Lang.current.sending : Lang.current.loading;

            this.Title = Lang.current.technical_support;

            this.text_popular_questions.Text = Lang.current.popular_questions;
            this.chk_answer_not_found.Content = Lang.current.answer_not_found;
            this.btn_techsupport.Content = Lang.current.technical_support;

            this.text_leave_a_message.Text = Lang.current.leave_a_message;
            this.text_excuse.Text = Lang.current.ticket_excuse;
            this.text_your_email.Text = Lang.current.your_email;
            this.text_message.Text = Lang.current.message;
            this.btn_back.Content = Lang.current.back;
            this.btn_send.Content = Lang.current.send;

            this.btn_close.Content = Lang.current.close;

            // After a language change the FAQ is requested again in the new language.
            if (Pref.lang != TechsupportController.FaqLang)
            {
                TechsupportController.updateQuestions();
                this.update();
            }
        }
    }
}
