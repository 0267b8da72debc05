/*
 * Validates that input text parses as a whole number within an inclusive range, by default [0, 1].
 */
using System.Globalization;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.Preference.Validator {
  class NumberRangeValidationRule : ValidationRule {
    private int _maximumNumber;
    public int MinimumNumber { get; set; }
    /// <summary>
    /// Reads never fall below MinimumNumber: with minimum 5 and maximum set to 3, the range becomes
    /// [5, 5].
    /// </summary>
    public int MaximumNumber {
      get { return _maximumNumber < MinimumNumber ? MinimumNumber : _maximumNumber; }
      set { _maximumNumber = value; }
    }

    public NumberRangeValidationRule() {
      MinimumNumber = 0;
      MaximumNumber = 1;
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
      int targetVal;
      // Non-string values become null through the as cast and fail parsing, giving the same
      // message as an out-of-range number.
      if (!int.TryParse( value as string, out targetVal )) {
        return new ValidationResult( false, "Value must only number of [" + MinimumNumber + ", " + MaximumNumber + "]" );
      } else {
        if (targetVal < MinimumNumber || MaximumNumber < targetVal) {
          return new ValidationResult( false, "Value must only number of [" + MinimumNumber + ", " + MaximumNumber + "]" );
        }
      }

      return new ValidationResult( true, null );
    }
  }
}
