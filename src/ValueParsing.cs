/*
 * Converts between text and numeric setting values using the invariant culture. TryParseNumber
 * picks a parser by target type and boxes the result through Wrap. InRange compares the boxed
 * values against their bounds, and the slider helpers snap and format values for display.
 */
using System;
using System.Globalization;

namespace ModSettings
{
    internal static class ValueParsing
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Numbers parse with the invariant culture. Floats reject NaN/Infinity since
        // the config file then can't be read back.
        public static bool TryParseNumber(string text, Type type, out object value)
        {
            value = null;
            // Blank text fails for every type; surrounding whitespace is trimmed before parsing.
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();

            // Integer style allows a sign and whitespace but no separators or decimals, so "1.5"
            // fails for int. Overflow, such as "300" for byte, also fails.
            if (type == typeof(int))     return Wrap(int.TryParse(text, NumberStyles.Integer, Inv, out var i), i, out value);
            if (type == typeof(long))    return Wrap(long.TryParse(text, NumberStyles.Integer, Inv, out var l), l, out value);
            if (type == typeof(short))   return Wrap(short.TryParse(text, NumberStyles.Integer, Inv, out var s16), s16, out value);
            if (type == typeof(byte))    return Wrap(byte.TryParse(text, NumberStyles.Integer, Inv, out var b), b, out value);
            if (type == typeof(sbyte))   return Wrap(sbyte.TryParse(text, NumberStyles.Integer, Inv, out var sb), sb, out value);
            if (type == typeof(uint))    return Wrap(uint.TryParse(text, NumberStyles.Integer, Inv, out var u), u, out value);
            if (type == typeof(ushort))  return Wrap(ushort.TryParse(text, NumberStyles.Integer, Inv, out var ush), ush, out value);
            if (type == typeof(ulong))   return Wrap(ulong.TryParse(text, NumberStyles.Integer, Inv, out var ul), ul, out value);
            if (type == typeof(float))   return Wrap(float.TryParse(text, NumberStyles.Float, Inv, out var f) && !float.IsNaN(f) && !float.IsInfinity(f), f, out value);
            if (type == typeof(double))  return Wrap(double.TryParse(text, NumberStyles.Float, Inv, out var d) && !double.IsNaN(d) && !double.IsInfinity(d), d, out value);
            // Decimal also accepts group separators and a trailing sign, such as "1,000" or "5-".
            if (type == typeof(decimal)) return Wrap(decimal.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowTrailingSign, Inv, out var m), m, out value);
            // Any other type, such as an enum or string, returns false with a null value.
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive. The value and bounds must share one boxed type, since a
        /// primitive's CompareTo(object) throws on a mismatched type.
        /// </summary>
        public static bool InRange(object value, object min, object max) =>
            ((IComparable)value).CompareTo(min) >= 0 && ((IComparable)value).CompareTo(max) <= 0;

        /// <summary>
        /// Halves round away from zero: 2.5 gives 3 and -2.5 gives -3, rather than rounding to
        /// even.
        /// </summary>
        public static double SnapInteger(double value) => Math.Round(value, MidpointRounding.AwayFromZero);

        public static float RoundToStep(float value, float low, float high)
        {
            // The step is a power of ten two orders below the range's magnitude: a range of 0 to
            // 50 gives floor(log10 50) = 1 and a step of 0.1, and 0 to 1 gives 0.01. The 1e-6
            // floor keeps Log10 finite when high equals low.
            var step = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(high - low, 1e-6))) - 2);
            var snapped = Math.Round(value / step) * step;
            // Rounding can push past an end, so the snapped value is clamped back into [low,
            // high].
            return (float)Math.Min(high, Math.Max(low, snapped));
        }

        /// <summary>
        /// IFormattable values use the invariant format, so floats are written with a dot; null
        /// gives an empty string.
        /// </summary>
        public static string Format(object value) => value is IFormattable f ? f.ToString(null, Inv) : value?.ToString() ?? "";

        /// <summary>
        /// Integer sliders show no decimals; others show up to two and drop trailing zeros, so 0.50
        /// shows as "0.5".
        /// </summary>
        public static string FormatSlider(float value, bool integer) => value.ToString(integer ? "0" : "0.##", Inv);

        /// <summary>
        /// A failed parse leaves value null rather than the parser's zero.
        /// </summary>
        private static bool Wrap<T>(bool ok, T parsed, out object value) { value = ok ? parsed : null; return ok; }
    }
}
