/*
 * Shows one linked account: the constructor loads the XAML, keeps the model and displays its
 * username.
 */
using Eldenix.RPC.Models;
using Eldenix.Utils;
using System.Windows.Controls;

namespace Eldenix.RPC.Views
{
    public partial class LinkedAccountView : BaseUserControl
    {
        public readonly LinkedAccount model;
        
        public LinkedAccountView(LinkedAccount _model)
        {
            this.InitializeComponent();

            this.model = _model;

            this.text_username.Text = this.model.username;
        }
    }
}
