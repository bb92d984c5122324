/*
 * WPF validation rules that accept input text only when it parses as an integer inside an
 * inclusive range. All rules except IDFRLValidationRule keep the MainWindow given to their
 * constructor and read its limit properties on every Validate call, so limits changed on the owner
 * apply at the next validation without replacing the rule. The lower and upper IDF rules also
 * write a pass or fail flag back to the owner. The upper rule reads the owner's current
 * IDFValueLower, so its verdict depends on the lower value.
 */
using System;
using System.Globalization;

namespace MDFPatchPrint
{
    public class PaperWidthValidationRule : System.Windows.Controls.ValidationRule
    {
        private MainWindow _owner;
        public PaperWidthValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The as cast gives null both for null and for non-string values such as a boxed int,
            // and both are rejected.
            string inputString = value as string;
            if (inputString == null)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            int inputValue = 0;
            try
            {
                // int.Parse throws for non-numeric text and for values outside the Int32 range,
                // such as 3000000000; the catch turns either into a failed result instead of
                // letting the exception escape.
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            // Both bounds are inclusive: with limits of 100 and 300, 300 passes and 301 fails.
            if ( inputValue < (_owner.PaperWidthMin) || inputValue > (_owner.PaperWidthMax))
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    
    /// <summary>
    /// Same parse-then-range check, against the owner's IDFIntervalMin and IDFIntervalMax.
    /// </summary>
    public class IntervalLimitValidationRule : System.Windows.Controls.ValidationRule
    {
        private MainWindow _owner;
        public IntervalLimitValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;
            if (inputString == null)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            int inputValue = 0;
            try
            {
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            if (inputValue < (_owner.IDFIntervalMin) || inputValue > (_owner.IDFIntervalMax))
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    
    /// <summary>
    /// Same check against IDFValueMin and IDFValueMax, but every exit also records the outcome in
    /// the owner's IsIDFValueLowerTextBoxValidation flag, with true meaning the input failed.
    /// </summary>
    public class LowerLimitValidationRule : System.Windows.Controls.ValidationRule
    {
        private MainWindow _owner;
        public LowerLimitValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;
            if (inputString == null)
            {
                _owner.IsIDFValueLowerTextBoxValidation = true;
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            int inputValue = 0;
            try
            {
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                _owner.IsIDFValueLowerTextBoxValidation = true;
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            if (inputValue < (_owner.IDFValueMin) || inputValue > (_owner.IDFValueMax) )
            {
                _owner.IsIDFValueLowerTextBoxValidation = true;
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            // Cleared only after both parsing and the range check succeed, so the flag always
            // reflects the most recent validation.
            _owner.IsIDFValueLowerTextBoxValidation = false;
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    
    /// <summary>
    /// Parse-then-range check against IDFValueWhiteMetalMin and IDFValueWhiteMetalMax; unlike the
    /// IDF lower and upper rules, it sets no flag on the owner.
    /// </summary>
    public class IDFValueWhiteMetalLimitValidationRule : System.Windows.Controls.ValidationRule
    {
        private MainWindow _owner;
        public IDFValueWhiteMetalLimitValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;
            if (inputString == null)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            int inputValue = 0;
            try
            {
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            if (inputValue < (_owner.IDFValueWhiteMetalMin) || inputValue > (_owner.IDFValueWhiteMetalMax))
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    
    public class IDFValueUpperValidationRule : System.Windows.Controls.ValidationRule
    {
        private MainWindow _owner;
        public IDFValueUpperValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;
            // Unlike the other rules, null or empty text is accepted and clears the flag, so this
            // box may be left blank.
            if ( string.IsNullOrEmpty(inputString) )
            {
                _owner.IsIDFValueUpperTextBoxValidation = false;
                return new System.Windows.Controls.ValidationResult(true, "input value should be a string");
            }

            int inputValue = 0;
            try
            {
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                // Non-numeric text or text outside the Int32 range fails and sets the flag, as
                // does any range failure below.
                _owner.IsIDFValueUpperTextBoxValidation = true;
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }
            // The floor depends on the selected image item: for this chart name it is fixed at 32,
            // and otherwise it is the owner's current IDFValueLower; the ceiling is
            // IDFValueUpperMax in both cases. With a lower value of 40, an upper of 35 fails for
            // other charts but passes for this one, provided 35 does not exceed the ceiling.
            if ( (_owner.cmbImgName.SelectedItem as ParamInfo).Name == "Rough Chart (Serial) Print" )
            {
                if (inputValue < 32 || inputValue > (_owner.IDFValueUpperMax))
                {
                    _owner.IsIDFValueUpperTextBoxValidation = true;
                    return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
                }
            }
            else if (inputValue < (_owner.IDFValueLower) || inputValue > (_owner.IDFValueUpperMax))
            {
                _owner.IsIDFValueUpperTextBoxValidation = true;
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string");
            }

            _owner.IsIDFValueUpperTextBoxValidation = false;

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// The range is fixed and does not read the owner's limits; the messages tell a parse failure
    /// apart from an out-of-range value.
    /// </summary>
    public class IDFRLValidationRule : System.Windows.Controls.ValidationRule
    {
        private const int MinimumValue = 0; // 允许的最小值
        private const int MaximumValue = 100; // 允许的最大值
        private MainWindow _owner;
        public IDFRLValidationRule(MainWindow owner)
        {
            _owner = owner;
        }
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = value as string;

            if (inputString == null)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string that can be converted to an integer.");
            }

            int inputValue = 0;
            try
            {
                inputValue = int.Parse(inputString);
            }
            catch (Exception)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value should be a string that can be converted to an integer.");
            }

            // Inclusive bounds: 0 and 100 pass, while -1 and 101 fail.
            if (inputValue < MinimumValue || inputValue > MaximumValue)
            {
                return new System.Windows.Controls.ValidationResult(false, "input value is out of range.");
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
