/*
 * Describes one payment method by its code, name, url and tpl strings, and decodes its base64
 * image into a BitmapImage once, at construction, through Fun.base64ToImage.
 */
using Eldenix.Utils;
using System.Windows.Media.Imaging;

namespace Eldenix.Models
{
  /// <summary>Платёжные системы</summary>
  public class Paysys
  {
    public readonly string code;
    public readonly string name;

    public readonly string url;
    public readonly string tpl;

    public readonly BitmapImage ico;

    public Paysys(string _code, string _name, string _url, string _tpl, string _img)
    {
      code = _code;
      name = _name;

      url = _url;
      tpl = _tpl;

      ico = Fun.base64ToImage(_img);
    }
  }
}
