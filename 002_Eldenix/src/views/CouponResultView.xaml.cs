using System;
using System.Windows.Controls;

using Eldenix.Models;
using Eldenix.Utils;

namespace Eldenix.Views
{
    /// <summary>
    /// Логика взаимодействия для CouponResultView.xaml
    /// </summary>
    public partial class CouponResultView : BaseUserControl
    {
        private Coupon model;
        private Int32 value;

        public CouponResultView(Coupon _model)
        {
            this.InitializeComponent();
            this.model = _model;
            // A value that is not a number leaves value at 0.
            Int32.TryParse(_model.value, out value);
            this.ApplyLang();
        }

        protected override void ApplyLang()
        {
            switch(model.mode)
            {
                case CouponMode.days: this.text.Text = l.added_days + " " + Utils.TimeLocalize.getTime(value, Utils.TimeLocalize.TimeUnits.Day); break;
                // The bonus mode shows the raw string, not the parsed number.
                case CouponMode.bonus: this.text.Text = l.added_lifetime + " " + model.value + " %"; break;
            }
        }
    }
}
