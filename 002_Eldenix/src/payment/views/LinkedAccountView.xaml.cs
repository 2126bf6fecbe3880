/*
 * Shows one linked account's username in a row. The account is kept as a public read-only field,
 * so code holding the view can tell which account the row stands for.
 */
using System.Windows;
using System.Windows.Controls;
using Eldenix.payment.models;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.payment.views
{
    /// <summary>
    /// Interaction logic for LinkedAccountView.xaml
    /// </summary>
    public partial class LinkedAccountView : BaseUserControl
    {
        public readonly LinkedAccount linkedAccount;
        
        public LinkedAccountView(LinkedAccount _linkedAccount) {
            InitializeComponent();
            linkedAccount = _linkedAccount;
            textUsername.Text = linkedAccount.username;
        }
    }
}
