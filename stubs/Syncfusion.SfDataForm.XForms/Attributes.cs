// Stands in for the Syncfusion.XForms.DataForm attributes: display options and the validation rules the data form checks.
using System;
using System.Globalization;
using System.Reflection;

namespace Syncfusion.XForms.DataForm
{
    public enum DataType
    {
        Text,
        MultilineText,
        PhoneNumber,
        Date,
        Time
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayAttribute : Attribute
    {
        public bool AutoGenerateField { get; set; } = true;
        public string Prompt { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataTypeAttribute : Attribute
    {
        public DataTypeAttribute(DataType dataType) => DataType = dataType;
        public DataType DataType { get; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class ValidationAttribute : Attribute
    {
        public string ErrorMessage { get; set; }
        public string ErrorMessageResourceName { get; set; }
        public Type ErrorMessageResourceType { get; set; }

        public abstract bool IsValid(object value);

        public string FormatErrorMessage(string name)
        {
            if (ErrorMessageResourceType != null && ErrorMessageResourceName != null)
                return (string)ErrorMessageResourceType.GetProperty(ErrorMessageResourceName,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            // Messages come back exactly as written. System.ComponentModel.DataAnnotations passes
            // them through string.Format with the field name, so a {0} placeholder stays literal
            // here. DataAnnotations also uses a different default message.
            return ErrorMessage ?? name + " is not valid";
        }
    }

    public class RequiredAttribute : ValidationAttribute
    {
        public bool AllowEmptyStrings { get; set; }

        public override bool IsValid(object value) =>
            value != null && (AllowEmptyStrings || !(value is string text) || text.Trim().Length > 0);
    }

    public class StringLengthAttribute : ValidationAttribute
    {
        public StringLengthAttribute(int maximumLength) => MaximumLength = maximumLength;
        public int MaximumLength { get; }

        public override bool IsValid(object value) => value == null || value.ToString().Length <= MaximumLength;
    }

    public class RangeAttribute : ValidationAttribute
    {
        public RangeAttribute(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }
        public double Maximum { get; }

        public override bool IsValid(object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text)) return true;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number >= Minimum && number <= Maximum;
        }
    }

    public class DateRangeAttribute : ValidationAttribute
    {
        public int MinYear { get; set; }
        public int MaxYear { get; set; }

        public override bool IsValid(object value) => !(value is DateTime date) || (date.Year >= MinYear && date.Year <= MaxYear);
    }
}
