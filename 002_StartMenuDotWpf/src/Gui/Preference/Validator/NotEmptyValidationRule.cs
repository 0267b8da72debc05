/*
 * WPF validation rule that rejects empty text input.
 */
using System.Globalization;
using System.Windows.Controls;

namespace StartMenuDotWPF.Gui.Preference.Validator
{
    /// <summary>
    /// 空文字チェックのバリデーションルールクラス
    /// </summary>
    public class NotEmptyValidationRule : ValidationRule
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public NotEmptyValidationRule()
        {
        }

        /// <summary>
        /// バリデーションルール
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any value that is not a string, such as null or a number, fails like an empty
            // string. Whitespace such as " " passes, since only the length is checked.
            string str = value as string;
            if (str == null || str.Length == 0)
            {
                return new ValidationResult(false, "must not EMPTY.");
            }

            return new ValidationResult(true, null);
        }
    }
}
