/*
 * Evaluation takes one of two paths: a value that is not a string is read directly as a number,
 * and a string goes to a recursive-descent Parser whose methods share one read position. sum calls
 * product, product calls unary and unary calls atom, so each level binds tighter than the one
 * above it. The double result is then converted by cast into the type the caller asked for.
 */
using System;
using System.Globalization;

// Function strings, as type tables and settings hold them (a cost's amount, time_func, dps, ...):
// an arithmetic expression in x, the level it is run at, e.g. "100*1.15^(x-1)" or "3600+60*x".
// Numbers (1.5, 2e12), x, + - * / ^ (power, right to left, above unary -), ( ).
// A plain number such as "1500" is not a function string: it is read as it is.
namespace Ralnorex.Paradigm {
    /// <summary>
    /// Runs function strings at a level.
    /// </summary>
    public static class Functions {
        public static float run(object func, float x) {
            return (float)eval(func, x);
        }

        public static T run<T>(object func, float x) {
            return cast<T>(eval(func, x));
        }

        // args[0] is x.
        public static T runNumeric<T>(object func, object[] args) {
            return cast<T>(eval(func, Convert.ToDouble(args[0], CultureInfo.InvariantCulture)));
        }

        public static bool isFuncString(string s) {
            double d;
            // "1500" and "2e12" parse as numbers and give false, "3600+60*x" gives true, and null
            // or empty gives false.
            return !string.IsNullOrEmpty(s) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private static T cast<T>(double v) {
            if (typeof(IClipNumeric).IsAssignableFrom(typeof(T)))
                return (T)Activator.CreateInstance(typeof(T), (object)v);
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        private static double eval(object func, double x) {
            string s = func as string;
            if (s == null)
                return Convert.ToDouble(func, CultureInfo.InvariantCulture);
            Parser p = new Parser { s = s, x = x };
            double v = p.sum();
            // Text left after the whole sum, such as "2)" or "2 3", is rejected here rather than
            // ignored.
            if (p.more())
                throw new FormatException("Bad function string: " + s);
            return v;
        }

        private class Parser {
            public string s;
            public double x;
            private int i;

            public bool more() {
                // Because every eat starts here, spaces between any two tokens are skipped.
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                return i < s.Length;
            }

            private bool eat(char c) {
                if (more() && s[i] == c) {
                    i++;
                    return true;
                }
                return false;
            }

            private void expect(char c) {
                if (!eat(c))
                    throw new FormatException("Expected '" + c + "' at " + i + " in function string: " + s);
            }

            public double sum() {
                double v = product();
                while (true) {
                    // Left to right: "10-2-3" gives 5.
                    if (eat('+')) v += product();
                    else if (eat('-')) v -= product();
                    else return v;
                }
            }

            private double product() {
                double v = unary();
                while (true) {
                    if (eat('*')) v *= unary();
                    else if (eat('/')) v /= unary();
                    else return v;
                }
            }

            private double unary() {
                // A leading minus binds looser than ^, so "-2^2" gives -4; the exponent is itself
                // a unary, so "2^3^2" gives 512 and "2^-1" gives 0.5.
                if (eat('-'))
                    return -unary();
                double v = atom();
                return eat('^') ? Math.Pow(v, unary()) : v;
            }

            private double atom() {
                if (eat('(')) {
                    double v = sum();
                    expect(')');
                    return v;
                }
                // Skips spaces so that start marks the first character of the number or name.
                more();
                int start = i;
                if (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) {
                    // The scan keeps going through e or E only when a digit or a sign follows it,
                    // and through a sign only right after e, so "2e12" is one number while "2-x"
                    // stops at the minus.
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'
                        || (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')
                        || (s[i] == '-' || s[i] == '+') && (s[i - 1] == 'e' || s[i - 1] == 'E')))
                        i++;
                    return double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                // A character that is neither a digit nor a letter, as in "2*)", leaves the name
                // empty and is reported as an unknown name.
                while (i < s.Length && char.IsLetter(s[i]))
                    i++;
                // Lowercasing makes "X" read the same as x.
                string name = s.Substring(start, i - start).ToLowerInvariant();
                if (name == "x")
                    return x;
                throw new FormatException("Unknown name '" + name + "' at " + start + " in function string: " + s);
            }
        }
    }
}
