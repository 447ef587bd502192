/*
 * Turns a collection of FontFamily objects into a new list of their Japanese family names for
 * display. Any family with no name registered under ja-JP is skipped, so the list can be shorter
 * than the input. Converting back is not supported and throws.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Yukarinette.Panel
{
    public class FontFamilyToNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var language = XmlLanguage.GetLanguage(CultureInfo.GetCultureInfo("ja-jp").Name);
            var Names = new List<string>();
            foreach (var e in (ICollection<FontFamily>)value)
            {
                // When no key matches, FirstOrDefault yields a default pair whose Value is null,
                // which the check below filters out.
                var ret = e.FamilyNames.FirstOrDefault(o => o.Key.Equals(language)).Value;
                if (ret != null)
                {
                    Names.Add(ret);
                }
            }
            return Names;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
