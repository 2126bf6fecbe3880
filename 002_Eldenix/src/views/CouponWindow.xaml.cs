/*
 * Collects a coupon code typed or pasted into five boxes of five characters each, sends it through
 * App.api, and shows either the resulting coupons or a localized error. Focus moves between the
 * boxes automatically as they fill or empty, and with the arrow keys at a box's edges. tryActivate
 * checks the joined code, blocks the window and calls rActivateCoupon; the window is unblocked
 * when App.api raises eCoupon or eError. lastErr remembers the error being shown so that a
 * language change can render it again.
 */
using Eldenix.Utils;
using Eldenix.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Eldenix.Views {
  public partial class CouponWindow : BaseWindow {
    /// <summary>
    /// Local code for an incomplete entry, kept separate from the server error codes that showErr
    /// also matches.
    /// </summary>
    public const int BAD_CODE = 100;

    /// <summary>
    /// Zero means no error is shown; hideErr resets it to zero, and ApplyLang shows any nonzero
    /// code again in the new language.
    /// </summary>
    private int lastErr = 0;

    List<Coupon> resultList;

    public CouponWindow() {
      InitializeComponent();

      // A paste into any box goes to OnPaste, so one whole code can fill all five boxes at once.
      DataObject.AddPastingHandler(txt_code1, OnPaste);
      DataObject.AddPastingHandler(txt_code2, OnPaste);
      DataObject.AddPastingHandler(txt_code3, OnPaste);
      DataObject.AddPastingHandler(txt_code4, OnPaste);
      DataObject.AddPastingHandler(txt_code5, OnPaste);

      App.api.eCoupon += api_eCoupon;
      App.api.eError += api_eError;
    }

    private void api_eCoupon(List<Coupon> _list) {
      unblockWin();

      resultList = _list;

      // Cleared first so that a second activation replaces the previous results instead of adding
      // to them.
      lb_res.Items.Clear();
      grb_result.Visibility = Visibility.Visible;

      foreach (Coupon item in _list)
        lb_res.Items.Add(new CouponResultView(item));
    }

    private void api_eError(int _value) {
      // Receives every error App.api raises while this window is subscribed; showErr also unblocks
      // the window.
      showErr(_value);
    }

    /// <summary>Следим за вводом кода</summary>
    private void txt_code_TextChanged(object sender, TextChangedEventArgs e) {
      hideErr();

      TextBox txt = sender as TextBox;

      if (e.Changes == null || e.Changes.Count == 0)
        return;

      // Text.Length is the box's length after all the changes. For example, typing the fifth
      // character into txt_code2 moves focus to txt_code3, where GotFocus selects the existing
      // text so it can be overwritten.
      foreach (TextChange change in e.Changes) {
        //если ввели символ и длинна поля 5 - переходим на следующее поле
        if (change.AddedLength > 0 && txt.Text.Length == 5)
          focusNext(txt);

        //если стёрли символ и длинна поля 0 - переходим на предыдущее поле
        else if (change.RemovedLength > 0 && txt.Text.Length == 0)
          focusPrev(txt);
      }
    }

    /// <summary>Не даём вводить пробелы в поля, следим за стрелочками</summary>
    private void txt_code_PreviewKeyDown(object sender, KeyEventArgs e) {
      TextBox txt = sender as TextBox;

      //запрещаем пробелы
      if (e.Key == System.Windows.Input.Key.Space) {
        e.Handled = true;
        return;
      }

      //если нажали стрелку влево - переходим назад
      if (e.Key == System.Windows.Input.Key.Left && txt.CaretIndex == 0) {
        focusPrev(txt);

        e.Handled = true;
      }

      //если нажали стрелку вправо - переходим вперёд
      else if (e.Key == System.Windows.Input.Key.Right && txt.CaretIndex == 5) {
        focusNext(txt);

        e.Handled = true;
      }
    }

    private void txt_code_GotFocus(object sender, RoutedEventArgs e) {
      TextBox txt = sender as TextBox;

      // Selecting everything lets the next keystroke replace the box's content instead of adding
      // to it.
      txt.SelectAll();
    }

    private void OnPaste(object sender, DataObjectPastingEventArgs e) {
      hideErr();

      bool isText = e.SourceDataObject.GetDataPresent(System.Windows.DataFormats.Text, true);

      if (!isText)
        return;

      string txt = e.SourceDataObject.GetData(System.Windows.DataFormats.Text) as string;
      // Trimmed and uppercased before splitting, so surrounding spaces and lowercase letters in
      // the clipboard text do not matter.
      txt = txt.Trim().ToUpper();

      // A 29-character text is read as five groups with separators: starting at 0, 6, 12, 18 and
      // 24 skips whatever sits at 5, 11, 17 and 23. A 25-character text is cut every 5 characters.
      // Other lengths leave the boxes unchanged.
      if (txt.Length == 29) {
        txt_code1.Text = txt.Substring(0, 5);
        txt_code2.Text = txt.Substring(6, 5);
        txt_code3.Text = txt.Substring(12, 5);
        txt_code4.Text = txt.Substring(18, 5);
        txt_code5.Text = txt.Substring(24, 5);
      } else if (txt.Length == 25) {
        txt_code1.Text = txt.Substring(0, 5);
        txt_code2.Text = txt.Substring(5, 5);
        txt_code3.Text = txt.Substring(10, 5);
        txt_code4.Text = txt.Substring(15, 5);
        txt_code5.Text = txt.Substring(20, 5);
      }
    }

    private void btn_activate_Click(object sender, RoutedEventArgs e) {
      tryActivate();
    }

    private void btn_close_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    private void focusNext(TextBox _from) {
      if (_from.Name == "txt_code1")
        txt_code2.Focus();
      else if (_from.Name == "txt_code2")
        txt_code3.Focus();
      else if (_from.Name == "txt_code3")
        txt_code4.Focus();
      else if (_from.Name == "txt_code4")
        txt_code5.Focus();
    }

    private void focusPrev(TextBox _from) {
      if (_from.Name == "txt_code5")
        txt_code4.Focus();
      else if (_from.Name == "txt_code4")
        txt_code3.Focus();
      else if (_from.Name == "txt_code3")
        txt_code2.Focus();
      else if (_from.Name == "txt_code2")
        txt_code1.Focus();
    }

    private string getCode() {
      // Joins the trimmed boxes with hyphens; five full boxes give 25 characters plus 4 hyphens,
      // 29 in all.
      return txt_code1.Text.Trim() + "-" + txt_code2.Text.Trim() + "-" + txt_code3.Text.Trim() + "-" + txt_code4.Text.Trim() + "-" + txt_code5.Text.Trim();
    }

    private void showErr(int _code) {
      unblockWin();

      grb_result.Visibility = Visibility.Collapsed;
      lastErr = _code;

      text_err.Visibility = Visibility.Visible;

      // Codes other than these four still show the error block but leave its previous text in
      // place.
      switch (_code) {
        case BAD_CODE: text_err.Text = l.err_fill_coupon; break;
        case (int)Connection.Err.error017: text_err.Text = l.err_wrong_coupon; break;
        case (int)Connection.Err.error018: text_err.Text = l.err_already_activated; break;
        case (int)Connection.Err.error019: text_err.Text = l.err_activated_denied; break;
      }
    }

    private void hideErr() {
      text_err.Visibility = Visibility.Collapsed;
      lastErr = 0;
    }

    private void tryActivate() {
      string code = getCode();

      // Only the total length is checked, so a box holding fewer than 5 characters after trimming
      // shortens the code; for example, 24 characters give 28.
      if (code.Length != 29) {
        showErr(BAD_CODE);
        return;
      }

      // The window stays blocked until eCoupon or eError arrives; both paths call unblockWin.
      blockWin();
      App.api.rActivateCoupon(code);
    }

    private void blockWin() {
      grd_main.IsEnabled = false;
      btn_activate.IsEnabled = false;
      grd_blocker.Visibility = Visibility.Visible;
    }

    private void unblockWin() {
      grd_main.IsEnabled = true;
      btn_activate.IsEnabled = true;
      grd_blocker.Visibility = Visibility.Collapsed;
    }

    protected override void OnClosed(EventArgs e) {
      isClosed = true;
      // App.api is shared across the app, so these handlers are removed here to stop a closed
      // window from being updated.
      App.api.eCoupon -= api_eCoupon;
      App.api.eError -= api_eError;

      base.OnClosed(e);
    }

    protected override void ApplyLang() {
      Title = l.activate_coupon;
      grb_code.Header = l.enter_coupon_code;

      // Running showErr again replaces the error text with the message in the new language.
      if (lastErr != 0)
        showErr(lastErr);

      grb_result.Header = l.result;
      // Redraws the existing result items so they are rendered again after the language switch.
      lb_res.Items.Refresh();

      btn_activate.Content = l.activate;
      btn_close.Content = l.close;
      txt_blocker.Text = l.checking_coupon;
    }
  } // CouponWin
} // Ns
