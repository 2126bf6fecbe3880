/*
 * Collects a coupon code typed or pasted into five five-character boxes and passes it to the app's
 * payment manager for activation. It then lists the returned coupons or shows a localized error.
 * Clicking activate checks the code's length, then blocks the form until the manager raises
 * CouponActivated or CouponActivationFailed; both handlers unblock it. openSingleInstance keeps
 * one window at a time, and the window's event subscriptions last only while it is open.
 */
using Eldenix.api;
using Eldenix.log;
using Eldenix.Properties;
using Eldenix.utils;
using Eldenix.views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eldenix.payment.views {
	public partial class ActivateCouponWindow : BaseWindow {

		/// <summary>
		/// showError maps ids 1 to 3 when they arrive through CouponActivationFailed; tryToActivate
		/// raises 7 itself when the code is incomplete.
		/// </summary>
		const int ERROR_COUPON_WRONG = 1;
		const int ERROR_COUPON_ALREADY_ACTIVATED = 2;
		const int ERROR_COUPON_ACTIVATION_DENIED = 3;
		const int ERROR_COUPON_CODE_NOT_ENTERED = 7;

		/// <summary>
		/// openSingleInstance reuses this window while it is open; OnClosed sets it back to null.
		/// </summary>
		static ActivateCouponWindow instance = null;

		/// <summary>
		/// Id of the error on screen, with 0 meaning none; OnLocalized uses it to redraw the
		/// message in the new language.
		/// </summary>
		int errorId = 0;

		ActivateCouponWindow() {
			InitializeComponent();

			DataObject.AddPastingHandler(txtCouponCode1, txtCouponCode_OnPaste);
			DataObject.AddPastingHandler(txtCouponCode2, txtCouponCode_OnPaste);
			DataObject.AddPastingHandler(txtCouponCode3, txtCouponCode_OnPaste);
			DataObject.AddPastingHandler(txtCouponCode4, txtCouponCode_OnPaste);
			DataObject.AddPastingHandler(txtCouponCode5, txtCouponCode_OnPaste);

			// The payment manager belongs to the whole app, so these handlers stay attached until
			// OnClosed removes them.
			App.getPaymentManager.CouponActivated += PaymentManager_CouponActivated;
            App.getPaymentManager.CouponActivationFailed += PaymentManager_CouponActivationFailed;

			hideError();
			unblock();

			groupBoxCoupons.Visibility = Visibility.Collapsed;
		}

		protected override void OnClosed (EventArgs e) {
			instance = null;
			App.getPaymentManager.CouponActivated -= PaymentManager_CouponActivated;
            App.getPaymentManager.CouponActivationFailed -= PaymentManager_CouponActivationFailed;
		}

		/// <summary>
		/// Each success clears earlier results before listing the new coupons.
		/// </summary>
		void PaymentManager_CouponActivated (List<models.Coupon> _coupons) {
			unblock();
			listBoxCoupons.Items.Clear();
			groupBoxCoupons.Visibility = Visibility.Visible;
			foreach (models.Coupon coupon in _coupons) {
				listBoxCoupons.Items.Add(new CouponView(coupon));
			}
		}

		void PaymentManager_CouponActivationFailed (int _couponActivationErrorId) {
			showError(_couponActivationErrorId);
		}

		/// <summary>
		/// An insert that fills a box moves focus forward, and a deletion that empties it moves
		/// focus back; typing the fifth character in box 2 focuses box 3. focusNext and focusPrev
		/// do nothing beyond the last or first box.
		/// </summary>
		void txtCouponCode_TextChanged (object sender, TextChangedEventArgs e) {

		    hideError();
			
			TextBox txt = sender as TextBox;

            if (e.Changes == null || e.Changes.Count == 0) {
                return;
            }

            // Поиск добавлений и удалений
			foreach (TextChange change in e.Changes) {
				if (change.AddedLength > 0 && txt.Text.Length == txt.MaxLength) {
					focusNext(txt);
				}
                else if (change.RemovedLength > 0 && txt.Text.Length == 0) {
					focusPrev(txt);
				}
			}
		    
        }

        /// <summary>
        /// Space is swallowed so it never enters a code. Left at the start of a box, or Right after
        /// its fifth character, jumps to the neighbouring box instead of moving the caret.
        /// </summary>
        void txtCouponCode_PreviewKeyDown (object sender, KeyEventArgs e) {
		    
            TextBox textBox = sender as TextBox;

            if (e.Key == Key.Space) {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left && textBox.CaretIndex == 0) {
				focusPrev(textBox);
				e.Handled = true;
				return;
			}
			
            if (e.Key == Key.Right && textBox.CaretIndex == textBox.MaxLength) {
				focusNext(textBox);
				e.Handled = true;
                return;
			}
		}

        /// <summary>
        /// Selecting everything means the next keystroke replaces old content when TextChanged
        /// moves focus into a box that is already filled.
        /// </summary>
        void txtCouponCode_GotFocus (object sender, RoutedEventArgs e) {
			TextBox txt = sender as TextBox;
			txt.SelectAll();
		}

        /// <summary>
        /// A 29-character code is read as five groups starting at 0, 6, 12, 18 and 24, with the
        /// separators skipped. A 25-character code is read as five groups placed back to back. Any
        /// other length leaves the boxes as they are.
        /// </summary>
        void txtCouponCode_OnPaste (object sender, DataObjectPastingEventArgs e) {
		    
            hideError();

            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) {
                return;
            }

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            
            // обрезаем концы и переводим в верхний регистр
            text = text.Trim().ToUpperInvariant();

            // разделить циферки на 5 текстбоксов
		    if (text.Length == 29) {
                txtCouponCode1.Text = text.Substring(0, 5);
                txtCouponCode2.Text = text.Substring(6, 5);
                txtCouponCode3.Text = text.Substring(12, 5);
                txtCouponCode4.Text = text.Substring(18, 5);
                txtCouponCode5.Text = text.Substring(24, 5);
            }
            else if (text.Length == 25) {
                txtCouponCode1.Text = text.Substring(0, 5);
                txtCouponCode2.Text = text.Substring(5, 5);
                txtCouponCode3.Text = text.Substring(10, 5);
                txtCouponCode4.Text = text.Substring(15, 5);
                txtCouponCode5.Text = text.Substring(20, 5);
            }
		    
        }

        void buttonActivateCoupon_Click (object sender, RoutedEventArgs e) {
			tryToActivate();
		}

		void buttonCancel_Click (object sender, RoutedEventArgs e) {
			this.Close();
		}

		public static void openSingleInstance () {
			if (instance == null) {
				instance = new ActivateCouponWindow();
			}
			instance.Show();
			instance.Activate();
		}

		void focusNext (TextBox _from) {
			if (_from.Name == "txtCouponCode1") {
				txtCouponCode2.Focus();
			}
			else if (_from.Name == "txtCouponCode2") {
				txtCouponCode3.Focus();
			}
			else if (_from.Name == "txtCouponCode3") {
				txtCouponCode4.Focus();
			}
			else if (_from.Name == "txtCouponCode4") {
				txtCouponCode5.Focus();
			}
		}

		void focusPrev (TextBox _from) {
			if (_from.Name == "txtCouponCode5") {
				txtCouponCode4.Focus();
			}
			else if (_from.Name == "txtCouponCode4") {
				txtCouponCode3.Focus();
			}
			else if (_from.Name == "txtCouponCode3") {
				txtCouponCode2.Focus();
			}
			else if (_from.Name == "txtCouponCode2") {
				txtCouponCode1.Focus();
			}
		}

		/// <summary>
		/// Each box holds at most five characters, so the joined result is 29 long only when every
		/// box is full.
		/// </summary>
		string getCode () {
			return txtCouponCode1.Text.Trim() + "-"
				+ txtCouponCode2.Text.Trim() + "-"
				+ txtCouponCode3.Text.Trim() + "-"
				+ txtCouponCode4.Text.Trim() + "-"
				+ txtCouponCode5.Text.Trim();
		}

		/// <summary>
		/// Also unblocks the form and hides earlier results. An id outside the four cases shows the
		/// message with whatever text it held before.
		/// </summary>
		void showError (int _errorId) {
			unblock();
			groupBoxCoupons.Visibility = Visibility.Collapsed;
			errorId = _errorId;
			textErrorMessage.Visibility = Visibility.Visible;
			switch (errorId) {
                case ERROR_COUPON_CODE_NOT_ENTERED:
                    textErrorMessage.Text = Lang.current.enter_correct_code;
                    break;
                case ERROR_COUPON_WRONG:
                    textErrorMessage.Text = Lang.current.entered_coupon_is_not_valid;
                    break;
                case ERROR_COUPON_ALREADY_ACTIVATED:
                    textErrorMessage.Text = Lang.current.entered_coupon_is_already_activated;
                    break;
                case ERROR_COUPON_ACTIVATION_DENIED:
                    textErrorMessage.Text = Lang.current.coupon_activation_denied;
                    break;
            }
		}

		void hideError () {
			errorId = 0;
			textErrorMessage.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Only a full 29-character code reaches the manager, and the form then stays blocked until
		/// one of the manager's events answers.
		/// </summary>
		void tryToActivate () {
			string code = getCode();
			if (code.Length != 29) {
				showError(ERROR_COUPON_CODE_NOT_ENTERED);
				return;
			}
			block();
			App.getPaymentManager.activateCoupon(code);
		}

		/// <summary>
		/// Hidden, unlike Collapsed, keeps the content's layout space while the blocker overlay is
		/// shown.
		/// </summary>
		void block () {
			hideError();
			gridContent.Visibility = Visibility.Hidden;
			blocker.Visibility = Visibility.Visible;
			buttonActivateCoupon.IsEnabled = false;
		}
		void unblock () {
			gridContent.Visibility = Visibility.Visible;
			blocker.Visibility = Visibility.Collapsed;
			buttonActivateCoupon.IsEnabled = true;
		}

		/// <summary>
		/// Bound texts are set again here. The error is redrawn only if one is showing, and Refresh
		/// re-renders the existing coupon entries.
		/// </summary>
		protected override void OnLocalized () {
			Title = Lang.current.coupon_activation;
			groupBoxCouponCode.Header = Lang.current.enter_coupon_code;
			if (errorId != 0) {
				showError(errorId);
			}
			groupBoxCoupons.Header = Lang.current.result;
			listBoxCoupons.Items.Refresh();
			buttonActivateCoupon.Content = Lang.current.activate;
			buttonCancel.Content = Lang.current.cancel;
			textBlocker.Text = Lang.current.coupon_validation;
		}

	}
}
