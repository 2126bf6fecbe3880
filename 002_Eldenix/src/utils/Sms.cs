/*
 * Holds a tree of SMS payment options: one Sms holds countries, each country holds providers, and
 * each provider holds payments. The lists start empty and are filled through the Add methods in
 * insertion order, and GetCountry finds a country by its code. The ToString overrides supply the
 * display text for lists, using App.lang for the all-providers entry and the VAT note.
 */
using System.Collections.Generic;

namespace Eldenix.Utils {
  public class Sms {
    public readonly string transit;
    public readonly string smsid;

    public List<SmsCountry> countries = new List<SmsCountry>();

    public Sms(string _transit, string _smsid) {
      transit = _transit;
      smsid = _smsid;
    }

    public void Add(SmsCountry _country) {
      countries.Add(_country);
    }

    /// <summary>
    /// Linear scan that returns the first country with a matching code, or null when none matches,
    /// including when the list is empty.
    /// </summary>
    public SmsCountry GetCountry(string _code) {
      foreach (SmsCountry country in countries)
        if (country.code == _code)
          return country;

      return null;
    }
  } // Sms

  public class SmsCountry {
    public readonly string code;

    public List<Provider> providers;

    public SmsCountry(string _code) {
      code = _code;
      providers = new List<Provider>();
    }

    public void Add(Provider _provider) {
      providers.Add(_provider);
    }

    public override string ToString() {
      return Fun.getCountryName(code);
    }
  } // SmsCountry

  public class Provider {
    public readonly string code;
    public readonly string name;

    public List<Payment> payments;

    public Provider(string _code, string _name) {
      code = _code;
      name = _name;
      payments = new List<Payment>();
    }

    public void Add(Payment _payment) {
      payments.Add(_payment);
    }

    /// <summary>
    /// Flips the payment order in place, so calling it twice restores the insertion order.
    /// </summary>
    public void Reverse() {
      payments.Reverse();
    }

    public override string ToString() {
      // The code "all" marks a catch-all entry, which shows the localized all-providers label
      // instead of its name.
      return (code != "all") ? name : App.lang.all_providers;
    }
  } // Provider

  public class Payment {
    public readonly string prefix;
    public readonly string number;
    public readonly string price;
    public readonly string usd;
    public readonly string currency;
    public readonly string special;
    public readonly bool vat;

    public Payment(string _prefix, string _number, string _price, string _usd, string _currency, string _vat, string _special) {
      prefix = _prefix;
      number = _number;
      price = _price;
      usd = _usd;
      currency = _currency;
      special = _special;

      // Only the exact string "1" means VAT is included; "0", empty, null or any other value
      // counts as without VAT.
      vat = _vat == "1";
    }

    public override string ToString() {
      // Example: usd "5", price "450" and currency "EUR" give "$5 (450 EUR, " followed by the
      // with-VAT or without-VAT label and then ")".
      return (!vat) ? ("$" + usd + " (" + price + " " + currency + ", " + App.lang.without_vat + ")") : ("$" + usd + " (" + price + " " + currency + ", " + App.lang.with_vat + ")");
    }
  } // Payment
} // Ns
