/*
 * Four WPF validation rules: each starts from a valid result and replaces it with an invalid one
 * carrying ErrorMessage when its check fails. The string-based rules turn a null value into an
 * empty string before checking.
 */
using System;
using System.Windows.Controls;

namespace WPFValidators
{
    public class StringRangeValidationRule : ValidationRule
    {
        string _errorMessage;
        public int MinimumLength
        {
            get
            {
                return this._minimumLength;
            }
            set
            {
                this._minimumLength = value;
            }
        }

        public int MaximumLength
        {
            get
            {
                return this._maximumLength;
            }
            set
            {
                this._maximumLength = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
            }
        }

        /// <summary>
        /// -1 leaves a limit unset: every length is at least -1, and the maximum is only checked
        /// when it is above zero.
        /// </summary>
        private int _minimumLength = -1;
        private int _maximumLength = -1;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);

            string inputString = (value ?? string.Empty).ToString();

            // With MinimumLength 3 and MaximumLength 10, "ab" fails at length 2 and an
            // 11-character string fails; with MaximumLength 0 or -1, any string of length 3 or
            // more passes.
            if ((inputString.Length < this.MinimumLength) ||
                    ((this.MaximumLength > 0) && (inputString.Length > this.MaximumLength)))
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }

            return validationResult;
        }
    }

    public class StringNumberValidationRule : ValidationRule
    {
        string _errorMessage;

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
            }
        }

        /// <summary>
        /// Accepts only ASCII 0 to 9, so signs, separators, spaces and digits from other scripts
        /// fail, while the empty string passes because the loop never runs.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);

            string inputString = (value ?? string.Empty).ToString();

            // A null or empty input counts as digits only and is therefore valid here.
            if (!this.IsDigitsOnly(inputString))
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }

            return validationResult;
        }
    }

    public class ValidDateValidationRule : ValidationRule
    {
        string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
            }
        }

        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);

            // The value must be a boxed DateTime. A cleared date (null) or any other type fails.
            if (!(value is DateTime inputDateTime)) return new ValidationResult(false, ErrorMessage);

            // Any time on the current UTC calendar day fails, so a value at midnight of today is
            // rejected even though it is earlier than now.
            if(inputDateTime.Year == DateTime.UtcNow.Year && inputDateTime.Month == DateTime.UtcNow.Month && inputDateTime.Day == DateTime.UtcNow.Day)
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }

            // Any moment from now onward fails too; together the two tests let only dates before
            // today's UTC date pass.
            if(inputDateTime >= DateTime.UtcNow)
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }

            return validationResult;
        }
    }

    public class RequiredFiedValidationRule : ValidationRule
    {
        string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
            }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);

            // Only null and an empty ToString() fail; whitespace such as a single space counts as
            // filled.
            if (value == null || value.ToString().Length == 0)
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }

            return validationResult;
        }
    }
}
