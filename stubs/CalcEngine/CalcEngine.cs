// Stand-in for the CalcEngine library (CalcEngine.CalcEngine: Evaluate(string), Parse(string).Evaluate()).
// Only what CalculationHelper and Printing hand it: + - * / and parentheses, = <> < > <= >=,
// IF, AND, OR, 'strings', True/False, #dd.MM.yyyy# dates, invariant-culture numbers.
// The evaluation itself is done by NCalc; numbers come back as double.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CalcEngine
{
    public class CalcEngine
    {
        static readonly Regex DateLiteral = new Regex(@"#(\d{1,2}\.\d{1,2}\.\d{2,4})#");

        public Expression Parse(string expression)
        {
            // NCalc reads #yyyy/MM/dd#; the callers write dates as #dd.MM.yyyy#
            string text = DateLiteral.Replace(expression, m =>
                "#" + DateTime.ParseExact(m.Groups[1].Value, new[] { "d.M.yyyy", "d.M.yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None)
                    .ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "#");
            var e = new NCalc.Expression(text, CultureInfo.InvariantCulture) { Options = NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions | NCalc.ExpressionOptions.LongAsDefault | NCalc.ExpressionOptions.OverflowProtection };
            e.EvaluateFunction += (name, args) =>
            {
                string fn = name.ToUpperInvariant();
                if (fn != "AND" && fn != "OR")
                    return;
                bool result = fn == "AND";
                for (int i = 0; i < args.Parameters.Count; i++)
                {
                    bool b = Convert.ToBoolean(args.Parameters.Evaluate(i), CultureInfo.InvariantCulture);
                    if (fn == "AND" ? !b : b) { result = b; break; }
                }
                args.Result = result;
            };
            return new Expression(e);
        }

        public object Evaluate(string expression)
        {
            return Parse(expression).Evaluate();
        }
    }

    public class Expression
    {
        readonly NCalc.Expression _e;

        internal Expression(NCalc.Expression e) { _e = e; }

        public object Evaluate()
        {
            object value = _e.Evaluate();
            if (value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime) && !(value is char))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
