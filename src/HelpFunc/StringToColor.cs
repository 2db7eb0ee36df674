/*
 * Implements a WPF IValueConverter that turns a theme name such as "Green", "Blue", "Orange" or
 * "Red" into either a brush or an image pack URI string, with the converter parameter choosing
 * which. With no parameter it returns a SolidColorBrush; with a parameter it returns a pack URI
 * string for the matching image set, so the binding target must accept or convert a string.
 * Conversion is one way: ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace TaltaLin.HelpFunc
{
  /// <summary>
  /// Convert String To Color 
  /// </summary>
  public class StringToColor : IValueConverter
  {
    /// <summary>
    /// Convert String To Color 
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null bound value short-circuits before any cast, so no brush or URI is produced and the
      // target gets null.
      if (value == null)
      {
        return null;
      }

      // The parameter must be null or a string. Any other type throws here.
      string source = (string)parameter;
      // A null parameter selects brush output; every other parameter selects a URI string branch.
      if (source == null)
      {
        // The value is cast to string, so a bound value of any other non-null type throws an
        // InvalidCastException here and in every branch below.
        switch ((string)value)
        {
          case "Green":
            return new SolidColorBrush(Color.FromArgb(255, 0, 200, 0));
          case "Blue":
            return new SolidColorBrush(Color.FromArgb(255, 0, 110, 255));
          case "Orange":
            return new SolidColorBrush(Color.FromArgb(255, 255, 100, 0));
          case "Red":
            return new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
          // "0" and "1" map to opaque black and white, separate from the four theme names.
          case "0":
            return new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
          case "1":
            return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
          // Any unmatched value gets the same brush as "Blue" (0, 110, 255), so an unknown theme
          // name still shows the blue colour.
          default:
            return new SolidColorBrush(Color.FromArgb(255, 0, 110, 255));
        }
      }
      else if(source.Equals("INFOPAGE"))
      {
        // Each keyword branch below follows the same pattern: the four theme names pick a
        // colour-suffixed file, and anything else falls back to the blue file. For example,
        // parameter "TOOL" with value "Red" yields ".../Img/TOOLR.png", and value "Purple" yields
        // ".../Img/TOOLB.png".
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Img/INFBG_G.jpg";
          case "Blue":
            return "pack://application:,,,/Img/INFBG_B.jpg";
          case "Orange":
            return "pack://application:,,,/Img/INFBG_O.jpg";
          case "Red":
            return "pack://application:,,,/Img/INFBG_R.jpg";
          default:
            return "pack://application:,,,/Img/INFBG_B.jpg";
        }
      }
      else if (source.Equals("GO"))
      {
        // The parameter is compared with string.Equals, which is ordinal and case-sensitive, so
        // "go" does not match here and ends up in the final else branch.
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/GO_NG.png";
          case "Blue":
            return "pack://application:,,,/Image/GO_NB.png";
          case "Orange":
            return "pack://application:,,,/Image/GO_NO.png";
          case "Red":
            return "pack://application:,,,/Image/GO_NR.png";
          default:
            return "pack://application:,,,/Image/GO_NB.png";
        }
      }
      else if (source.Equals("REGO"))
      {
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/RE_NG.png";
          case "Blue":
            return "pack://application:,,,/Image/RE_NB.png";
          case "Orange":
            return "pack://application:,,,/Image/RE_NO.png";
          case "Red":
            return "pack://application:,,,/Image/RE_NR.png";
          default:
            return "pack://application:,,,/Image/RE_NB.png";
        }
      }
      else if (source.Equals("TOOL"))
      {
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Img/TOOLG.png";
          case "Blue":
            return "pack://application:,,,/Img/TOOLB.png";
          case "Orange":
            return "pack://application:,,,/Img/TOOLO.png";
          case "Red":
            return "pack://application:,,,/Img/TOOLR.png";
          default:
            return "pack://application:,,,/Img/TOOLB.png";
        }
      }
      else if (source.Equals("INFO"))
      {
        // "INFO" maps to the GO_ images under /Image/, while "GO" above maps to the GO_N images in
        // the same folder.
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/GO_G.png";
          case "Blue":
            return "pack://application:,,,/Image/GO_B.png";
          case "Orange":
            return "pack://application:,,,/Image/GO_O.png";
          case "Red":
            return "pack://application:,,,/Image/GO_R.png";
          default:
            return "pack://application:,,,/Image/GO_B.png";
        }
      }
      else if (source.Equals("REINFO"))
      {
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/RE_G.png";
          case "Blue":
            return "pack://application:,,,/Image/RE_B.png";
          case "Orange":
            return "pack://application:,,,/Image/RE_O.png";
          case "Red":
            return "pack://application:,,,/Image/RE_R.png";
          default:
            return "pack://application:,,,/Image/RE_B.png";
        }
      }
      else if (source.Equals("BAR"))
      {
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/NBar_G.jpg";
          case "Blue":
            return "pack://application:,,,/Image/NBar_B.jpg";
          case "Orange":
            return "pack://application:,,,/Image/NBar_O.jpg";
          case "Red":
            return "pack://application:,,,/Image/NBar_R.jpg";
          default:
            return "pack://application:,,,/Image/NBar_B.jpg";
        }
      }
      else if (source.Equals("GAMEBAR"))
      {
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/top_G.png";
          case "Blue":
            return "pack://application:,,,/Image/top_B.png";
          case "Orange":
            return "pack://application:,,,/Image/top_O.png";
          case "Red":
            return "pack://application:,,,/Image/top_R.png";
          default:
            return "pack://application:,,,/Image/top_B.png";
        }
      }
      else if (source.Equals("CHK"))
      {
        // Checkbox images follow the same colour-suffix scheme under /Image/.
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/Image/CheckBoxG.png";
          case "Blue":
            return "pack://application:,,,/Image/CheckBoxB.png";
          case "Orange":
            return "pack://application:,,,/Image/CheckBoxO.png";
          case "Red":
            return "pack://application:,,,/Image/CheckBoxR.png";
          default:
            return "pack://application:,,,/Image/CheckBoxB.png";
        }
      }
     
      else if (source.Equals("SEL1"))
      {
        // This branch ignores theme names: "1" selects the minus image, while "0" and every other
        // value select the add image.
        switch ((string)value)
        {
          case "1":
            return "pack://application:,,,/Img/minus_n.png";
          case "0":
            return "pack://application:,,,/Img/add_N.png";
          default:
            return "pack://application:,,,/Img/add_N.png";
        }  
      }
      else if (source.Equals("PRONAME"))
      {
        // The value here is a button name rather than a theme name.
        switch ((string)value)
        {
          case "ImportBtn":
            return "pack://application:,,,/Img/pimport_N.png";
          case "ExportBtn":
            return "pack://application:,,,/Img/pexport_N.png";
          default:
            // An unknown button name returns an empty string instead of a pack URI, unlike the
            // other branches, which always fall back to a real image path.
            return "";
        }
      }
      else 
      {
        // Any parameter string not matched above lands here, including misspelled or differently
        // cased keywords, and gets the point images from /ImgV2/.
        switch ((string)value)
        {
          case "Green":
            return "pack://application:,,,/ImgV2/point_g.png";
          case "Blue":
            return "pack://application:,,,/ImgV2/point_b.png";
          case "Orange":
            return "pack://application:,,,/ImgV2/point_o.png";
          case "Red":
            return "pack://application:,,,/ImgV2/point_r.png";
          default:
            return "pack://application:,,,/ImgV2/point_b.png";
        }       
      }
    }

    /// <summary>
    /// Only one-way bindings are supported; a two-way binding that pushes a change back through
    /// this converter throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
