/*
 * Binding validation rules for color text fields. Both reject empty text with an empty message,
 * then try to parse the text and turn any parse exception's message into the validation error. The
 * first rule parses with System.Drawing's HTML color parser, and the second with WPF's
 * ColorConverter, which also reads alpha forms such as #AARRGGBB.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Yukarinette.Panel
{
    public class ColorValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var text = ((string)value);
            if (text.Length == 0)
            {
                return new ValidationResult(false, "");
            }

            try
            {
                // Only whether parsing throws matters; the parsed color is discarded.
                var ret = System.Drawing.ColorTranslator.FromHtml(((string)value));
                return new ValidationResult(true, null);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }

    public class AlphaColorValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var text = ((string)value);
            if (text.Length == 0)
            {
                return new ValidationResult(false, "");
            }

            try
            {
                // The converted value is unused; success alone marks the text valid.
                var ret2 = System.Windows.Media.ColorConverter.ConvertFromString(((string)value));

                return new ValidationResult(true, null);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }
}
