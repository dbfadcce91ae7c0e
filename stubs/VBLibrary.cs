// Stand-in for VBLibrary, the VB6 support library: the VB6 functions that CRAudit77 calls,
// handed on to Microsoft.VisualBasic where that already does the work.
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace VBLibrary {
    public static class VB6Methods {
        public static bool IsDate6(object Expression) => Information.IsDate(Expression);

        // VB6's Format: mm is the month unless it follows hh, and hh counts 24 hours.
        public static string Format6(object Expression, string Format, int FirstDayOfWeek, int FirstWeekOfYear) {
            if (Expression is string && Information.IsDate(Expression)) {
                Expression = Conversions.ToDate(Expression);
            }
            return Strings.Format(Expression, Regex.Replace(Format, @"(?<!h\W*)mm", "MM").Replace("hh", "HH"));
        }
    }

    public static class VB6VariantMethods {
        private const string ValorAusente = "(Missing Value)\v\f";

        public static object DateAdd6(string Interval, double Number, object DateValue) => DateAndTime.DateAdd(Interval, Number, DateValue);

        public static void FixOptionalParameter6(ref object Param1, ref object Param2) {
            Param1 = ValorAusente.Equals(Param1) ? Missing.Value : Param1;
            Param2 = ValorAusente.Equals(Param2) ? Missing.Value : Param2;
        }
    }

    public static class VisualBasic6_Support {
        // The VB6 runtime needs no set-up under .NET.
        public static void EnsureVB6LibraryInitialization() {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VB6ObjectAttribute : Attribute {
        public VB6ObjectAttribute(string ProgId) {
        }
    }
}
