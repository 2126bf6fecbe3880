/*
 * Lets the user type a coupon code into five boxes, sends it over Rpc and shows the returned
 * coupons or a localized error. The constructor subscribes to Rpc's coupon and error events and
 * OnClosed detaches them. tryActivate hides the form behind a blocker until one of those events
 * restores it. Typing, arrow keys and paste move focus between boxes or split text across them.
 * lastErr keeps the shown error so Localize can redraw it in the new language.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Eldenix;
using Eldenix.Windows;

using Eldenix.RPC;
using Eldenix.RPC.Models;
using Eldenix.RPC.Views;
using Eldenix.Utils;

namespace Eldenix.Windows {
	public partial class CouponWindow : BaseWindow {
		public CouponWindow() {
			InitializeComponent();
			DataObject.AddPastingHandler(txt_code1, OnPaste);
			DataObject.AddPastingHandler(txt_code2, OnPaste);
			DataObject.AddPastingHandler(txt_code3, OnPaste);
			DataObject.AddPastingHandler(txt_code4, OnPaste);
			DataObject.AddPastingHandler(txt_code5, OnPaste);

			Rpc.eActivateCoupon += new RpcActivateCouponHandler(api_eCoupon);
			Rpc.eError += new RpcErrorHandler(api_eError);
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);
			// A new delegate for the same method and instance compares equal, so this removes the
			// handler added in the constructor.
			Rpc.eActivateCoupon -= new RpcActivateCouponHandler(api_eCoupon);
			Rpc.eError -= new RpcErrorHandler(api_eError);
		}

		void api_eCoupon(List<Eldenix.RPC.Models.Coupon> _list) {
			unblockWin();

			resultList = _list;
			lb_res.Items.Clear();
			grb_result.Visibility = Visibility.Visible;

			foreach (Eldenix.RPC.Models.Coupon coup in _list) {
				lb_res.Items.Add(new CouponView(coup));
			}
		}

		void api_eError(int _value) {
			showErr(_value);
		}

		private void txt_code_TextChanged(object sender, TextChangedEventArgs e) {
			hideErr();

			TextBox tb = sender as TextBox;

			if (e.Changes == null || e.Changes.Count == 0) return;

			// An insertion that fills a box to five characters moves focus forward; a deletion
			// that empties a box moves it back.
			foreach (TextChange change in e.Changes) {
				if (change.AddedLength > 0 && tb.Text.Length == 5) {
					focusNext(tb);
				} else {
					if (change.RemovedLength > 0 && tb.Text.Length == 0) {
						focusPrev(tb);
					}
				}
			}
		}

		private void txt_code_PreviewKeyDown(object sender, KeyEventArgs e) {
			TextBox tb = sender as TextBox;

			// Swallowing space keeps it out of every box.
			if (e.Key == Key.Space) {
				e.Handled = true;
				return;
			}

			if (e.Key == Key.Left && tb.CaretIndex == 0) {
				focusPrev(tb);
				e.Handled = true;
				return;
			}

			// Caret index 5 is the end of a full box, so Right there steps into the next box.
			if (e.Key == Key.Right && tb.CaretIndex == 5) {
				focusNext(tb);
				e.Handled = true;
				return;
			}
		}

		private void txt_code_GotFocus(object sender, RoutedEventArgs e) {
			(sender as TextBox).SelectAll();
		}

		private void OnPaste(object sender, DataObjectPastingEventArgs e) {
			hideErr();

			bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
			if (!isText) return;

			string txt = e.SourceDataObject.GetData(DataFormats.Text) as string;
			txt = txt.Trim().ToUpper();
			// A 29-character paste is read as five groups with one separator between them: groups
			// start at 0, 6, 12, 18 and 24, skipping whatever sits at 5, 11, 17 and 23.
			if (txt.Length == 29) {
				txt_code1.Text = txt.Substring(0, 5);
				txt_code2.Text = txt.Substring(6, 5);
				txt_code3.Text = txt.Substring(12, 5);
				txt_code4.Text = txt.Substring(18, 5);
				txt_code5.Text = txt.Substring(24, 5);
				return;
			}

			// Without separators, 25 characters split at every fifth position.
			if (txt.Length == 25) {
				txt_code1.Text = txt.Substring(0, 5);
				txt_code2.Text = txt.Substring(5, 5);
				txt_code3.Text = txt.Substring(10, 5);
				txt_code4.Text = txt.Substring(15, 5);
				txt_code5.Text = txt.Substring(20, 5);
				return;
			}
		}

		private void btn_activate_Click(object sender, RoutedEventArgs e) {
			tryActivate();
		}

		private void btn_cancel_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		#region ####### Service #######
		private void focusNext(TextBox _from) {
			if (_from.Name == "txt_code1") {
				txt_code2.Focus();
			} else if (_from.Name == "txt_code2") {
				txt_code3.Focus();
			} else if (_from.Name == "txt_code3") {
				txt_code4.Focus();
			} else if (_from.Name == "txt_code4") {
				txt_code5.Focus();
			}
		}

		private void focusPrev(TextBox _from) {
			if (_from.Name == "txt_code5") {
				txt_code4.Focus();
			} else if (_from.Name == "txt_code4") {
				txt_code3.Focus();
			} else if (_from.Name == "txt_code3") {
				txt_code2.Focus();
			} else if (_from.Name == "txt_code2") {
				txt_code1.Focus();
			}
		}

		private string getCode() {
			return txt_code1.Text.Trim() + "-" + txt_code2.Text.Trim() + "-" + txt_code3.Text.Trim() + "-" + txt_code4.Text.Trim() + "-" + txt_code5.Text.Trim();
		}

		/// <summary>
		/// Also restores the form, so a failed request or a bad local code leaves the user able to
		/// edit and retry.
		/// </summary>
		private void showErr(int _code) {
			unblockWin();

			grb_result.Visibility = Visibility.Collapsed;

			lastErr = _code;
			text_err.Visibility = Visibility.Visible;

			// Values 1, 2, 3 and 100 arrive from Rpc's error event and BAD_CODE from the local
			// length check; any other value is shown with its number.
			switch (_code) {
					
				case BAD_CODE:
					text_err.Text = Lang.current.enter_correct_code;
					break;
					
				case 1:
					text_err.Text = Lang.current.entered_coupon_is_not_valid;
					break;

				case 2:
					text_err.Text = Lang.current.entered_coupon_is_already_activated;
					break;

				case 3:
					text_err.Text = Lang.current.coupon_activation_denied;
					break;

				case 100:
					text_err.Text = Lang.current.internal_server_error;
					break;

				default:
					text_err.Text = "NOT SPECIFIED " + _code;
					break;
			}
		}

		private void hideErr() {
			text_err.Visibility = Visibility.Collapsed;
			// Zero means no error is shown, so Localize skips redrawing one.
			lastErr = 0;
		}

		private void tryActivate() {
			string code = getCode();
			// getCode joins the trimmed boxes with four dashes, so the length is 29 only when the
			// boxes hold 25 characters in total; for example, one empty box gives at most 24.
			if (code.Length != 29) {
				showErr(BAD_CODE);
				return;
			}

			blockWin();
			Rpc.rActivateCoupon(code);
		}

		/// <summary>
		/// Disabling and hiding the form and button keeps a second request from being sent while
		/// one is pending.
		/// </summary>
		private void blockWin() {
			grd_main.IsEnabled = false;
			grd_main.Visibility = Visibility.Hidden;
			btn_activate.IsEnabled = false;
			grd_blocker.Visibility = Visibility.Visible;
		}

		private void unblockWin() {
			grd_main.IsEnabled = true;
			grd_main.Visibility = Visibility.Visible;
			btn_activate.IsEnabled = true;
			grd_blocker.Visibility = Visibility.Collapsed;
		}
		#endregion

		protected override void Localize() {
			Title = Lang.current.coupon_activation;
			grb_code.Header = Lang.current.enter_coupon_code;
			if (lastErr != 0) showErr(lastErr);
			grb_result.Header = Lang.current.result;
			lb_res.Items.Refresh();
			btn_activate.Content = Lang.current.activate;
			btn_cancel.Content = Lang.current.cancel;
			txt_blocker.Text = Lang.current.coupon_validation;
		}

		/// <summary>
		/// Kept apart from the 1, 2, 3 and 100 values that showErr handles for Rpc errors.
		/// </summary>
		public const int BAD_CODE = 200;
		private int lastErr = 0;
		private List<Coupon> resultList;

	}
}
